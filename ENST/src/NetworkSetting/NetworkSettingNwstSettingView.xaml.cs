using ENST.NwstSetting;

namespace ENST.NetworkSetting;

/// <summary>
/// The network profile of the set being edited: the set's own profiles that the profile list does
/// not hold, then that list; the chosen one can be edited on the profile page.
/// </summary>
public partial class NetworkSettingNwstSettingView : ContentView
{
    private IDataStore<NwstBox> nwstBoxDataStore = DataManager.Instance.NwstBoxDataStore;
    private List<NwstBox> ownItems;

    public NetworkSettingNwstSettingView()
    {
        InitializeComponent();

        List<NwstBox> nwst = DataManager.Instance.EditingNset.NwstBox;
        ownItems = nwst.Where(box => Find(nwstBoxDataStore.DataList, box) == null).ToList();
        LoadItems(nwst.FirstOrDefault());
    }

    /// <summary>
    /// Reloads the profiles, keeping the chosen one (an edited one is found by its Id).
    /// </summary>
    public void UpdatePrimaryNwstList()
    {
        LoadItems(NwstPicker.SelectedItem as NwstBox);
    }

    private void LoadItems(NwstBox inSelect)
    {
        List<NwstBox> items = ownItems.Where(box => Find(nwstBoxDataStore.DataList, box) == null).ToList();
        items.AddRange(nwstBoxDataStore.DataList);
        NwstPicker.ItemsSource = items;
        NwstPicker.SelectedItem = Find(items, inSelect) ?? items.FirstOrDefault();
    }

    private static NwstBox Find(IEnumerable<NwstBox> inItems, NwstBox inBox)
    {
        if (inBox == null)
        {
            return null;
        }
        return inItems.FirstOrDefault(box => box.Id == inBox.Id) ?? inItems.FirstOrDefault(box => NwstBox.IsMatchBox(box, inBox));
    }

    private void OnSelectNwst(object sender, EventArgs e)
    {
        EditNwst_Button.IsEnabled = NwstPicker.SelectedItem != null;
    }

    /// <summary>
    /// Opens the profile page on the chosen profile (a set's own profile is added to the list as a
    /// new entry, which cancelling the profile page removes again).
    /// </summary>
    private void OnEditNwst(object sender, EventArgs e)
    {
        if (NwstPicker.SelectedItem is NwstBox box && nwstBoxDataStore.SelectNewData(box))
        {
            PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NWST;
            PageManager.Instance.ParentPage = PageManager.PAGE_TYPE.PAGE_NETWORK;
            PageManager.Instance.IsNwstSettingNew = false;
            NwstSettingMainPage page = new NwstSettingMainPage();
            page.Disappearing += NextPage_Disappearing;
            Navigation.PushAsync(page);
        }
    }

    /// <summary>
    /// Back on the network page: reloads the profiles and, when the profile page was left (sender
    /// set), lets the transfer-setting view refresh too; a null sender comes from that view.
    /// </summary>
    public void NextPage_Disappearing(object sender, EventArgs e)
    {
        if (PageManager.Instance.NextPage == PageManager.PAGE_TYPE.PAGE_NETWORK)
        {
            PageManager.Instance.CurrentPage = PageManager.PAGE_TYPE.PAGE_NETWORK;
            UpdatePrimaryNwstList();
            if (sender != null)
            {
                this.Parent.FindByName<NetworkSettingActsSettingView>("NetworkSettingActsSettingView").NextPage_Disappearing(null, null);
            }
        }
    }

    /// <summary>
    /// The set being edited gets the chosen profile.
    /// </summary>
    public void Save()
    {
        DataManager.Instance.EditingNset.SetNwst(NwstPicker.SelectedItem as NwstBox);
    }
}
