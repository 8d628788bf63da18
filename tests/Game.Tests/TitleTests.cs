/*
 * Tests the title scene through `Boot`, which restarts the host (wiping saves unless `keepSaves`
 * is true), loads `scTitle` and runs five seconds before returning its `TitleMgr`. The tests cover
 * save loading, the first-run touch path, the three cloud sync choices and the exit popup.
 * `DataMgr`, `PluginMgr` and `CloudServices` carry state across a second `Boot(true)` in the same
 * test, so what one boot saves is what the next loads.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

// Title: boot and loading, touch to start, cloud sync, exit.
public class TitleTests
{
    static TitleMgr Boot(bool keepSaves = false)
    {
        // With the default `false` each test starts from an empty save folder, which is what the
        // first test relies on when it expects all four files to be created.
        GameHost.Restart(keepSaves);
        Engine.LoadScene("scTitle");
        // Five seconds gives the loading phase time to finish before any assertion reads the
        // loaded data.
        Engine.RunSeconds(5.0f);
        return GameHost.Find<TitleMgr>();
    }

    [Fact]
    public void BootOnAnEmptySaveFolderLoadsSavesAndShowsTheTouchScreen()
    {
        TitleMgr title = Boot();
        Assert.True(DataMgr.Instance.IsLoaded());
        foreach (string file in new[] { "GD.dat", "EGD.dat", "NOD.dat", "PD.dat" })
        {
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, file)), file);
        }
        Assert.Equal(100, PluginMgr.Instance.GetGoldSum());
        Assert.Equal(0, PluginMgr.Instance.GetTodayRewardIdx());
        Assert.Equal(100, title._loadingNumber.GetComponent<MyNumber>().GetNumber());
        Assert.True(title._touchScreen.activeSelf);

        // a hard-mode file cut short loses only its own records: the easy ones loaded before it stay
        DataMgr.Instance.SetClearLevelData(0, 3, 20.0f, 0);
        DataMgr.Instance.SaveAllGameData();
        string hard = Path.Combine(Application.persistentDataPath, "GD.dat");
        // Only the first 24 bytes of `GD.dat` are kept, so reading it runs out partway through.
        File.WriteAllBytes(hard, File.ReadAllBytes(hard).Take(24).ToArray());
        // `keepSaves` is true here so the reload reads the cut file instead of fresh defaults.
        Boot(true);
        Assert.Equal(3, DataMgr.Instance.GetStageStarCount(0, 0));
        Assert.Equal(0, DataMgr.Instance.GetLastClearLevel());
    }

    [Fact]
    public void TouchStartsTheComicOnAFirstRunAndTheMainMenuAfter()
    {
        TitleMgr title = Boot();
        GameHost.Click("OnTouchScreen");
        Assert.True(title._selectBloodEffectPopup.activeSelf);
        GameHost.Click("OnClickBloodEffectBlack");
        GameHost.Click("OnClickBloodEffectClose");
        Engine.RunSeconds(3.0f);
        Assert.Equal("scCartoon", Engine.currentScene);

        // The saves from the first run are kept, so the blood effect choice is already stored and
        // touch goes straight to the main menu.
        Boot(true);
        // `OnClickBloodEffectBlack` stored the flag as false, and it survived the reboot.
        Assert.False(DataMgr.Instance.GetBloodEffectFlag());
        GameHost.Click("OnTouchScreen");
        Engine.RunSeconds(3.0f);
        Assert.Equal("scMainMenu", Engine.currentScene);
    }

    // another device's record in the cloud: level 1 cleared on easy, 900 gold
    static void CloudHoldsAnotherDevice()
    {
        CloudServices.SetString("gold", "900");
        CloudServices.SetString("lastLevel", "1");
        CloudServices.SetString("starCount", "3");
        CloudServices.SetString("survivalBest", "0");
        CloudServices.SetString("level_0_0", "2;10");
        CloudServices.SetString("level_0_1", "3;20");
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void CloudSyncMergesUploadsOrStopsUsingTheCloud(int choice)
    {
        GameHost.Restart();
        // The cloud record is written before the scene loads, so the sync check during boot finds
        // it and opens the popup.
        CloudHoldsAnotherDevice();
        Engine.LoadScene("scTitle");
        Engine.RunSeconds(5.0f);
        TitleMgr title = GameHost.Find<TitleMgr>();
        Assert.True(title._cloudSyncPopup.activeSelf);
        Assert.Equal(900, PluginMgr.Instance.GetCurrentCloudDataInfo().gold);

        // `choice` 0, 1 and 2 are matched by the switch below: merge with the cloud, upload the
        // local record, or stop using the cloud.
        GameHost.Click("OnClickDataType", choice);
        GameHost.Click("OnClickCloudSyncPopupComplete");
        Engine.RunSeconds(2.0f);
        switch (choice)
        {
            case 0:
                Assert.Equal(900, PluginMgr.Instance.GetGoldSum());
                Assert.Equal(1, DataMgr.Instance.GetLastClearLevel());
                Assert.Equal(FileSaveData.CloudSyncType.Use, DataMgr.Instance.GetCloudSyncType());
                // the popup shows the merged record until the player closes it; then the touch screen shows
                GameHost.Click("OnClickCloudSyncPopupClose");
                Engine.RunSeconds(1.0f);
                Assert.True(title._touchScreen.activeSelf);
                break;
            case 1:
                // Uploading keeps the local default of 100 gold and overwrites the cloud's 900
                // with it.
                Assert.Equal(100, PluginMgr.Instance.GetGoldSum());
                Assert.Equal("100", CloudServices.GetString("gold"));
                Assert.Equal("-1", CloudServices.GetString("lastLevel"));
                // the other device's cleared levels are gone: a later merge brings none back
                Assert.Equal("", CloudServices.GetString("level_0_1"));
                // Merging again after the upload finds no cleared level, so the last clear level
                // stays at -1.
                PluginMgr.Instance.MergeNPCloudData();
                Assert.Equal(-1, DataMgr.Instance.GetLastClearLevel());
                break;
            case 2:
                Assert.Equal(FileSaveData.CloudSyncType.NoUse, DataMgr.Instance.GetCloudSyncType());
                // With `NoUse` the cloud record is left as the other device wrote it.
                Assert.Equal("900", CloudServices.GetString("gold"));
                break;
        }
    }

    [Fact]
    public void EscapeOpensTheExitPopupThatQuitsOrCloses()
    {
        TitleMgr title = Boot();
        // The key is set and then one frame is run, so the title sees the release during its
        // update.
        Input.SetKeyUp(KeyCode.Escape);
        Engine.RunFrame();
        Assert.True(title._exitPopup.activeSelf);
        GameHost.Click("OnClickExitCancel");
        Engine.RunSeconds(1.0f);
        Assert.False(title._exitPopup.activeSelf);
        // Cancel closed the popup, so this second press opens it again for the OK path.
        Input.SetKeyUp(KeyCode.Escape);
        Engine.RunFrame();
        GameHost.Click("OnClickExitOK");
        Assert.True(Application.quitRequested);
    }
}
