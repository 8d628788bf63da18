using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Main menu: the start-up view, the story levels, the difficulty.
public class MainMenuTests
{
    static MainMenuMgr Menu()
    {
        return GameHost.Find<MainMenuMgr>();
    }

    static int Number(GameObject g)
    {
        return g.GetComponent<MyNumber>().GetNumber();
    }

    [Fact]
    public void TheStartUpViewShowsGoldStarsMedalsTheDefenceLockVersionUserAndTheDailyReward()
    {
        GameHost.StartToMainMenu();
        MainMenuMgr menu = Menu();
        Engine.RunSeconds(1.0f);
        Assert.Equal(100, menu._goldCoinBar.GetComponent<GoldCointUICtrl>()._goldNumber.GetComponent<MyNumber>().GetNumber());
        Assert.Equal(0, Number(menu._storyModeStarNumber));
        Assert.Equal(15, menu._storyModeStarNumber.GetComponent<MyNumber>().GetMultiplyNumber());
        Assert.Equal(0, Number(menu._storyModeTotalScore));
        Assert.True(menu._defenceModeLock.activeSelf);
        Assert.Equal(GameVersion._sVersion, menu._gameVersion.GetComponent<Text>().text);
        Assert.Equal(PluginMgr.Instance.GetUserID(), menu._userIDTextObject.GetComponent<Text>().text);
        Assert.NotEmpty(PluginMgr.Instance.GetUserID());
        Assert.True(menu._dailyRewardPopup.activeSelf);
        GameHost.NoErrors();
    }

    static MainMenuLevelButton LevelButton(int level)
    {
        return Engine.FindAll<MainMenuLevelButton>().First(b => b.GetLevelNumber() == level);
    }

    // a tap focuses the level, a second tap plays it
    static void TapTwice(int level)
    {
        LevelButton(level).OnClickButton();
        Engine.RunSeconds(1.0f);
        LevelButton(level).OnClickButton();
        Engine.RunSeconds(2.0f);
    }

    [Fact]
    public void EveryLevelHasAButtonAndTheOpenOnesPlayTheirScene()
    {
        GameHost.StartToMainMenu();
        GameHost.Click("OpenStoryModeLevelList");
        Engine.RunSeconds(1.0f);
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Engine.FindAll<MainMenuLevelButton>().Select(b => b.GetLevelNumber()).OrderBy(l => l));
        Assert.True(LevelButton(1)._lockIcon.activeSelf);

        TapTwice(1);
        Assert.Equal("scMainMenu", Engine.currentScene);
        TapTwice(0);
        Assert.Equal("scStage_1", Engine.currentScene);
        Assert.Equal(0, DataMgr.Instance.GetCurrentLevel());
    }

    [Fact]
    public void ChangingTheDifficultyIsSavedAndTheListShowsItsRecords()
    {
        GameHost.StartToMainMenu();
        DataMgr.Instance.SetClearLevelData(0, 2, 10.0f, 1);
        DataMgr.Instance.SaveAllGameData();
        GameHost.Click("OnClickChangeDifficulty");
        Engine.RunSeconds(1.0f);
        Assert.Equal((int)DataMgr.DifficultyType.Hard, DataMgr.Instance.GetCurrentDifficulty());
        Assert.True(Menu()._difficultyHardText.activeSelf);

        GameHost.StartToMainMenu(true);
        Assert.Equal((int)DataMgr.DifficultyType.Hard, DataMgr.Instance.GetCurrentDifficulty());
        GameHost.Click("OpenStoryModeLevelList");
        Engine.RunSeconds(1.0f);
        Assert.Equal(3, DataMgr.Instance.GetStageStarCount(0, -1));
        Assert.True(LevelButton(0)._starArr[2].activeSelf);
        Assert.False(LevelButton(1)._starArr[0].activeSelf);
        Assert.Equal(0, DataMgr.Instance.GetLastClearLevel());
        Assert.False(LevelButton(1)._lockIcon.activeSelf);
        GameHost.NoErrors();
    }
}
