/*
 * Tests how the app starts and stops, through AppSession. A first session fills the setting,
 * network and transfer stores, and a later session on the same directory must restore them from
 * SettingData.bin, NwstData.bin and ActsData.bin. Other tests write the settings file by hand in
 * an AES-only format, with a higher version number, with a flipped byte, or as XML of the wrong
 * shape. They then check what loads, what is shown and what stays on disk.
 */
using System.Security.Cryptography;
using System.Xml.Serialization;
using DotnetEdsNIFParse;
using ENST;
using ENST.Top;
using Stubs;

namespace ENST.Tests;

/// <summary>
/// The start and the stop: the three data files restored at start and written encrypted at stop.
/// </summary>
[Collection("App")]
public class StartTests
{
    /// <summary>
    /// Each call gives a new empty directory, so the test starts with no data files.
    /// </summary>
    private static string NewDir() => Directory.CreateTempSubdirectory("enst-test-").FullName;

    /// <summary>
    /// Serializes the settings with XmlSerializer and returns the UTF-8 text, which the tests
    /// encrypt themselves to get a file in a chosen format.
    /// </summary>
    private static string Xml(SettingData[] inData)
    {
        var stream = new MemoryStream();
        new XmlSerializer(typeof(SettingData[])).Serialize(stream, inData);
        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }

    [Fact]
    public async Task DataSavedAtStopIsRestoredByTheNextStart()
    {
        string dir;
        using (var first = AppSession.Start())
        {
            // The directory is kept so the second session starts on the files the first one wrote.
            dir = first.DataDir;
            Assert.Equal(typeof(TopMainPage), (await AppSession.Run(() => AppSession.CurrentPage)).GetType());
            Assert.Equal(11, Host.MenuBuilder.RemovedMenus.Count);
            // The test host shares its process name ("dotnet") with other processes.
            Assert.Contains(HostDialogs.Open, d => d.Kind == HostDialogKind.AlertView && d.Message == ENST.Resources.COMMON_Msg_ENST_Already_Running);
            await AppSession.Run(() =>
            {
                // The restored setting later has its first Acts entry named "site"; that name
                // comes from the setting AppSession.Setting builds.
                DataManager.Instance.SettingDataStore.Select(AppSession.Setting("KEPT"));
                DataManager.Instance.NwstBoxDataStore.Select(new NwstBox { Nmme = "net" });
                // An entry created and never saved is dropped at stop.
                DataManager.Instance.ActsBoxDataStore.SelectNewData(new ActsBox { Anme = "unsaved" });
            });
        }
        // Leaving the using block stops the app, and all three files it wrote must be V2
        // containers.
        foreach (string file in new[] { "SettingData.bin", "NwstData.bin", "ActsData.bin" })
        {
            Assert.True(Security.BinEncryption.IsV2Container(File.ReadAllBytes(Path.Combine(dir, file))));
        }

        using (AppSession.Start(dir))
        {
            // Store contents are read inside AppSession.Run, on the app's side.
            var restored = await AppSession.Run(() => DataManager.Instance.SettingDataStore.DataList.ToList());
            Assert.Equal("KEPT", Assert.Single(restored).Name);
            Assert.Equal("site", restored[0].NifData.Data.Nset.ActsBox[0].Anme);
            Assert.Equal("net", Assert.Single(await AppSession.Run(() => DataManager.Instance.NwstBoxDataStore.DataList.ToList())).Nmme);
            Assert.Empty(await AppSession.Run(() => DataManager.Instance.ActsBoxDataStore.DataList.ToList()));
        }
    }

    [Fact]
    public async Task AV1FileIsReadAndRewrittenAsV2()
    {
        string dir = NewDir();
        NIFParseWrap.EdsCfpInitialize();
        // Initialize runs first; the file is then encrypted with plain AES over the XML (default
        // CBC mode and PKCS7 padding), with no V2 container around it.
        NIFParseWrap.GetAESKey(out byte[] key, out byte[] iv);
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            aes.IV = iv;
            byte[] plain = System.Text.Encoding.UTF8.GetBytes(Xml(new[] { AppSession.Setting("OLD") }));
            File.WriteAllBytes(Path.Combine(dir, "SettingData.bin"), aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
        }

        using (AppSession.Start(dir))
        {
            // This check runs inside the session, so the old file is rewritten as V2 at start, not
            // only at stop.
            Assert.True(Security.BinEncryption.IsV2Container(File.ReadAllBytes(Path.Combine(dir, "SettingData.bin"))));
            Assert.Equal("OLD", Assert.Single(await AppSession.Run(() => DataManager.Instance.SettingDataStore.DataList.ToList())).Name);
        }
    }

    [Fact]
    public async Task ANewerVersionShowsTheNoticeAndIsNotWrittenBack()
    {
        string dir = NewDir();
        // Raising Version to 99 makes the file read as newer than the program.
        string xml = Xml(new[] { AppSession.Setting("NEW") }).Replace("<Version>1</Version>", "<Version>99</Version>");
        string path = Path.Combine(dir, "SettingData.bin");
        byte[] file;
        // The first session is needed only to run EncryptAsync; the file is written after it
        // stops, so the stop does not replace it.
        using (AppSession.Start(dir))
        {
            file = await Security.BinEncryption.EncryptAsync(Security.BinFileKind.SettingData, System.Text.Encoding.UTF8.GetBytes(xml));
        }
        File.WriteAllBytes(path, file);
        using (AppSession.Start(dir))
        {
            HostDialog notice = await AppSession.Dialog();
            Assert.Contains(ENST.Resources.App_Msg_NewFormatDataFound, notice.Texts);
            notice.Press(ENST.Resources.COMMON_Button_OK);
        }
        // After the second session the newer file is still byte-for-byte what was written.
        Assert.Equal(file, File.ReadAllBytes(path));
    }

    [Fact]
    public async Task ADamagedFileLeavesTheStoreEmptyAndStaysAsItWas()
    {
        string dir = NewDir();
        using (AppSession.Start(dir))
        {
            await AppSession.Run(() => DataManager.Instance.SettingDataStore.Select(AppSession.Setting("X")));
            await AppSession.Run(() => DataManager.Instance.NwstBoxDataStore.Select(new NwstBox { Nmme = "net" }));
        }
        string path = Path.Combine(dir, "SettingData.bin");
        byte[] bytes = File.ReadAllBytes(path);
        // Flipping the last byte damages the encrypted data so that the file no longer reads back.
        bytes[^1] ^= 0xFF;
        File.WriteAllBytes(path, bytes);

        using (AppSession.Start(dir))
        {
            Assert.Empty(await AppSession.Run(() => DataManager.Instance.SettingDataStore.DataList.ToList()));
        }
        // The damaged file is not overwritten when the session stops.
        Assert.Equal(bytes, File.ReadAllBytes(path));

        // A file that decrypts but does not deserialize does not keep the next files from loading.
        using (AppSession.Start(dir))
        {
            // This is valid encryption around XML whose root is not a settings list.
            File.WriteAllBytes(path, await Security.BinEncryption.EncryptAsync(Security.BinFileKind.SettingData, System.Text.Encoding.UTF8.GetBytes("<not-settings/>")));
        }
        using (AppSession.Start(dir))
        {
            Assert.Empty(await AppSession.Run(() => DataManager.Instance.SettingDataStore.DataList.ToList()));
            // The network file still loads even though the settings file failed to deserialize.
            Assert.Equal("net", Assert.Single(await AppSession.Run(() => DataManager.Instance.NwstBoxDataStore.DataList.ToList())).Nmme);
        }
    }
}
