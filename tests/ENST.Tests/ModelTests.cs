/*
 * Tests the setting model without any screens. A SettingData built in code is turned into its
 * Binary bytes and read back. The IDataStore rules for select, new, cancel, save and remove are
 * traced step by step. NsetBox's copy constructor is shown to leave its source untouched. The
 * class is not in the App collection and starts no AppSession; the store test replaces
 * DataManager.Instance with a fresh instance of its own.
 */
using static DotnetEdsNIFParse.NIFParseWrap;

namespace ENST.Tests;

/// <summary>
/// The data model: a setting through its bytes and back, and the store rules the screens rest on.
/// </summary>
public class ModelTests
{
    /// <summary>
    /// The static constructor calls EdsCfpInitialize once, before any test in the class uses the
    /// parse wrapper.
    /// </summary>
    static ModelTests()
    {
        EdsCfpInitialize();
    }

    private static SettingData Setting(string inName, string inServer)
    {
        var nwst = new NwstBox { Nmme = "Studio", Nmtd = NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_BUILT_IN_WIRELESS, V6us = true };
        nwst.Wset.SSID = "studio-ap";
        nwst.Wset.Wnau = NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_WPA2_PSK;
        nwst.Wset.Wnab.Crtp = NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_AES;
        nwst.Wset.Wnab.Ekey = "passphrase1";
        nwst.Ipv4.Ipat = NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_MANUAL;
        nwst.Ipv4.Ipad = new byte[] { 127, 0, 0, 2 };
        nwst.Ipv6.V6ad = "::1";
        var acts = new ActsBox { Anme = "Upload" };
        FtfsBox ftp = acts.CurrentActsModeContainer.Ftfs;
        ftp.Ftsn = inServer;
        ftp.Ftun = "camera";
        ftp.Ftsp = "2121";
        ftp.Ftfp = "/photos";
        var data = new SettingData { Name = inName };
        data.NifData.Data.Nset.SetNwst(nwst);
        data.NifData.Data.Nset.SetActs(acts);
        return data;
    }

    [Fact]
    public void ASettingComesBackFromItsBytes()
    {
        SettingData data = Setting("OFFICE", "127.0.0.1");
        // Reads the bytes back through the constructor that also takes a file path.
        var back = new SettingData(data.Binary, "/tmp/office.nif");

        Assert.True(back.isValidData);
        Assert.Equal("OFFICE", back.Name);
        NsetBox nset = back.NifData.Data.Nset;
        NwstBox nwst = Assert.Single(nset.NwstBox);
        // The IPv4 address is compared as the dotted string that NetworkCommonUtil makes from its
        // four bytes.
        Assert.Equal(("Studio", "studio-ap", "passphrase1", "127.0.0.2", "::1", true),
            (nwst.Nmme, nwst.Wset.SSID, nwst.Wset.Wnab.Ekey, NetworkCommonUtil.ConvertIPv4ByteToStr(nwst.Ipv4.Ipad), nwst.Ipv6.V6ad, nwst.V6us));
        Assert.Equal(NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_WPA2_PSK, nwst.Wset.Wnau);
        // After the round trip, the setting's own transfer method matches the method of the
        // profile that was set.
        Assert.Equal(NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_BUILT_IN_WIRELESS, nset.Smtd);
        ActsBox acts = Assert.Single(nset.ActsBox);
        FtfsBox ftp = acts.CurrentActsModeContainer.Ftfs;
        Assert.Equal(("Upload", "127.0.0.1", "camera", "2121", "/photos"), (acts.Anme, ftp.Ftsn, ftp.Ftun, ftp.Ftsp, ftp.Ftfp));
        Assert.Equal(data.NifData.Description, back.NifData.Description);
        Assert.Equal(data.NifData.DescriptionData, back.NifData.DescriptionData);
        Assert.False(back.isNotFtpData);

        // A setting without profiles or sites has its bytes too.
        Assert.Equal("EMPTY", new SettingData(new SettingData { Name = "EMPTY" }.Binary, "/tmp/empty.nif").Name);

        // Arbitrary bytes do not throw; they give a setting marked as invalid.
        var notSetting = new SettingData(System.Text.Encoding.ASCII.GetBytes("not a setting file"), "/tmp/x.nif");
        Assert.False(notSetting.isValidData);
    }

    [Fact]
    public void TheStoreRefusesDuplicatesAndKeepsItsSelection()
    {
        // A fresh DataManager, made through its non-public constructor, so the store starts empty.
        DataManager.Instance = (DataManager)Activator.CreateInstance(typeof(DataManager), nonPublic: true);
        IDataStore<SettingData> store = DataManager.Instance.SettingDataStore;
        SettingData first = Setting("A", "127.0.0.1");
        // Selecting data the store does not hold adds it and returns true.
        Assert.True(store.Select(first));
        // Same content under another Id is a duplicate: it selects the stored one.
        store.Select(new SettingData(first.Binary));
        Assert.Single(store.DataList);

        SettingData unsaved = Setting("B", "127.0.0.3");
        // SelectNewData adds the entry at once, and Cancel removes it again.
        store.SelectNewData(unsaved);
        Assert.Equal(2, store.DataList.Count);
        store.Cancel();
        Assert.Equal(new[] { first }, store.DataList);
        // Cancel removes no stored entry: not one a new entry duplicates, nor one selected after it.
        store.SelectNewData(new SettingData(first.Binary));
        store.Cancel();
        store.SelectNewData(unsaved);
        store.Select(first);
        store.Cancel();
        Assert.Equal(new[] { unsaved, first }, store.DataList);
        // Removing unsaved leaves first as the only entry.
        store.Select(unsaved);
        store.Remove();

        store.Select(first);
        SettingData replacement = Setting("C", "127.0.0.4");
        // Save replaces the selected entry in place with the given data.
        Assert.True(store.Save(replacement));
        Assert.Equal(new[] { replacement }, store.DataList);

        // After Remove, nothing is selected, so Save has nothing to replace and returns false.
        Assert.True(store.Remove());
        Assert.Null(store.SelectedData);
        Assert.False(store.Save(first));
    }

    [Fact]
    public void ACopyDoesNotChangeItsSource()
    {
        // The copy is changed at every depth, including a byte of the IPv4 array. The source keeps
        // every value, so nested boxes and arrays are not shared. The copy keeps the sites' Ids,
        // yet IsMatchBox sees the changed content as different.
        NsetBox source = Setting("A", "127.0.0.1").NifData.Data.Nset;
        var copy = new NsetBox(source);
        copy.Snme = "B";
        copy.NwstBox[0].Wset.SSID = "other";
        copy.ActsBox[0].CurrentActsModeContainer.Ftfs.Ftsn = "127.0.0.9";
        copy.NwstBox[0].Ipv4.Ipad[3] = 9;

        Assert.Equal("A", source.Snme);
        Assert.Equal("studio-ap", source.NwstBox[0].Wset.SSID);
        Assert.Equal("127.0.0.1", source.ActsBox[0].CurrentActsModeContainer.Ftfs.Ftsn);
        Assert.Equal(2, source.NwstBox[0].Ipv4.Ipad[3]);
        Assert.Equal(source.ActsBox[0].Id, copy.ActsBox[0].Id);
        Assert.False(NsetBox.IsMatchBox(source, copy));
    }
}
