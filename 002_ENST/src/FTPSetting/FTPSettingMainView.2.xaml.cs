namespace ENST.FTPSetting;

/// <summary>
/// FTP設定View
/// </summary>
/// <summary class="ja">
/// FTP設定View
/// </summary>
public partial class FTPSettingMainView : ContentView {

    /// <summary>
    /// Shared Unfocused handler for every settings Entry: it picks the view-model check for the
    /// field that lost focus by comparing StyleId values, so each Entry needs a distinct StyleId.
    /// </summary>
    private void Entry_Unfocused(object sender, FocusEventArgs e)
    {
        // Anything other than an Entry is ignored, so wiring this handler to another control does
        // nothing.
        Entry ? entry = sender as Entry;
        if (entry == null)
        {
            return;
        }
        // Only the first matching StyleId runs, and an unknown StyleId stores nothing.
        if (entry.StyleId.Equals(SFTPUserName_Entry.StyleId)) {
            vm.CheckAndSetSFTPUserName();
        } else if(entry.StyleId.Equals(SFTPUserPass_Entry.StyleId)) {
            vm.CheckAndSetSFTPUserPass();
        } else if (entry.StyleId.Equals(FTPServerName_Entry.StyleId))
        {
            vm.CheckAndSetFTPServerName();
        }
        else if (entry.StyleId.Equals(FTPServerPort_Entry.StyleId))
        {
            vm.CheckAndSetFTPServerPort();
        }
        else if (entry.StyleId.Equals(FTPFolderPath_Entry.StyleId))
        {
            vm.CheckAndSetFTPFolderPath();
        }
        else if (entry.StyleId.Equals(FTPUserName_Entry.StyleId))
        {
            vm.CheckAndSetFTPUserName();
        }
        else if (entry.StyleId.Equals(FTPUserPass_Entry.StyleId))
        {
            vm.CheckAndSetFTPUserPass();
        }
        else if (entry.StyleId.Equals(FTPProxyServerName_Entry.StyleId))
        {
            vm.CheckAndSetFTPProxyServerName();
        }
        else if (entry.StyleId.Equals(FTPProxyPortNumber_Entry.StyleId))
        {
            vm.CheckAndSetFTPProxyPortNumber();
        }
    }
}
