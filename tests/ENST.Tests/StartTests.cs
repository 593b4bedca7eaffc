using ENST;
using ENST.Top;
using Stubs;

namespace ENST.Tests;

[Collection("App")]
public class StartTests
{
    [Fact]
    public async Task DataSavedAtStopIsRestoredByTheNextStart()
    {
        string dir;
        using (var first = AppSession.Start())
        {
            dir = first.DataDir;
            Assert.Equal(typeof(TopMainPage), (await AppSession.Run(() => AppSession.CurrentPage)).GetType());
            await AppSession.Run(() =>
            {
                var data = new SettingData { Name = "KEPT" };
                DataManager.Instance.SettingDataStore.Select(data);
            });
        }
        Assert.True(Security.BinEncryption.IsV2Container(File.ReadAllBytes(Path.Combine(dir, "SettingData.bin"))));

        using (AppSession.Start(dir))
        {
            var names = await AppSession.Run(() => DataManager.Instance.SettingDataStore.DataList.Select(d => d.Name).ToList());
            Assert.Equal(new[] { "KEPT" }, names);
        }
    }
}
