/*
 * Checks the main menu after start-up, the story level list and its buttons, difficulty switching,
 * and options persistence. It also covers the rank lists and leaderboards, the cartoon and target
 * range buttons, and the Back key's exit popup. Menu and Number are shorthands for the menu
 * manager and a MyNumber's value. LevelButton finds a level button by its number, and TapTwice
 * presses it twice with pauses between. Scene changes are checked through Engine.currentScene
 * after Engine.RunSeconds. Settings are proved saved by restarting the host and rerunning
 * InitDataMgr.
 */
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
        // A new save starts with 100 gold, shown on the coin bar.
        Assert.Equal(100, menu._goldCoinBar.GetComponent<GoldCointUICtrl>()._goldNumber.GetComponent<MyNumber>().GetNumber());
        Assert.Equal(0, Number(menu._storyModeStarNumber));
        // The star counter shows 0 out of a multiply number of 15, the same total as five levels
        // of three stars.
        Assert.Equal(15, menu._storyModeStarNumber.GetComponent<MyNumber>().GetMultiplyNumber());
        Assert.Equal(0, Number(menu._storyModeTotalScore));
        Assert.True(menu._defenceModeLock.activeSelf);
        Assert.Equal(GameVersion._sVersion, menu._gameVersion.GetComponent<Text>().text);
        Assert.Equal(PluginMgr.Instance.GetUserID(), menu._userIDTextObject.GetComponent<Text>().text);
        Assert.NotEmpty(PluginMgr.Instance.GetUserID());
        // The daily reward popup opens by itself on the first start.
        Assert.True(menu._dailyRewardPopup.activeSelf);
    }

    static MainMenuLevelButton LevelButton(int level)
    {
        // First throws if no level button carries that number.
        return Engine.FindAll<MainMenuLevelButton>().First(b => b.GetLevelNumber() == level);
    }

    // a tap focuses the level, a second tap plays it
    static void TapTwice(int level)
    {
        // One second after the first tap lets the list settle on the level. Two seconds after the
        // second tap cover the scene load.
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
        // Levels are sorted because FindAll order is not relied on; a fresh save lists levels 0 to
        // 4.
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Engine.FindAll<MainMenuLevelButton>().Select(b => b.GetLevelNumber()).OrderBy(l => l));
        // Only level 0 is open on a fresh save, so level 1 shows its lock.
        Assert.True(LevelButton(1)._lockIcon.activeSelf);

        // Tapping a locked level twice leaves the menu scene loaded.
        TapTwice(1);
        Assert.Equal("scMainMenu", Engine.currentScene);
        TapTwice(0);
        // Level 0 plays scStage_1, so a scene number is the level index plus one, as level 3 to
        // scStage_4 also shows.
        Assert.Equal("scStage_1", Engine.currentScene);
        Assert.Equal(0, DataMgr.Instance.GetCurrentLevel());
    }

    [Fact]
    public void AListWhoseStepIsNoExactFloatSettlesOnTheTappedLevelAndPlaysIt()
    {
        GameHost.StartToMainMenu();
        // After GameHost.ClearLevels(2), level 3 can be played, as the scene reached below shows.
        GameHost.ClearLevels(2);
        // buttons 200.7 apart: three steps make 602.1, a hair short of three times 200.7
        GameHost.LoadScene("scMainMenu", () => GameHost.Find<LevelButtonScrollPanel>()._buttonWGap = 0.7f);
        TapTwice(3);
        Assert.Equal("scStage_4", Engine.currentScene);
    }

    [Fact]
    public void ChangingTheDifficultyIsSavedAndTheListShowsItsRecords()
    {
        GameHost.StartToMainMenu();
        // One clear of level 0 with difficulty 1 is saved before the switch, so hard-mode records
        // exist to show after the reload.
        DataMgr.Instance.SetClearLevelData(0, 2, 10.0f, 1);
        DataMgr.Instance.SaveAllGameData();
        MainMenuMgr before = Menu();
        // Three seconds cover the menu reload the change triggers.
        GameHost.Click("OnClickChangeDifficulty");
        Engine.RunSeconds(3.0f);
        Assert.Equal((int)DataMgr.DifficultyType.Hard, DataMgr.Instance.GetCurrentDifficulty());
        // the menu reloads with that difficulty's records
        Assert.NotSame(before, Menu());
        // The reloaded menu shows the hard label.
        Assert.True(Menu()._difficultyHardText.activeSelf);
        GameHost.Click("OpenStoryModeLevelList");
        Engine.RunSeconds(1.0f);
        // Two arrows in ten seconds on hard earn level 0 three stars, which light all three star
        // objects on its button.
        Assert.Equal(3, DataMgr.Instance.GetStageStarCount(0, -1));
        Assert.True(LevelButton(0)._starArr[2].activeSelf);
        Assert.False(LevelButton(1)._starArr[0].activeSelf);
        // Level 1 has no stars yet is unlocked, because level 0 is the last cleared level on hard.
        Assert.Equal(0, DataMgr.Instance.GetLastClearLevel());
        Assert.False(LevelButton(1)._lockIcon.activeSelf);

        // A restart keeps hard, so the difficulty is stored with the save.
        GameHost.StartToMainMenu(true);
        Assert.Equal((int)DataMgr.DifficultyType.Hard, DataMgr.Instance.GetCurrentDifficulty());
    }
}

// Main menu: the options, the replays page, the rank lists and game centre, the other modes.
public class MainMenuOptionTests
{
    [Fact]
    public void OptionsAreSavedToTheOptionFileAndReadBackOnTheNextStart()
    {
        GameHost.StartToMainMenu();
        MainMenuMgr menu = GameHost.Find<MainMenuMgr>();
        // Each option button flips its flag, and one click leaves BGM, effects, shadow and blood
        // off, as read back after the restart.
        GameHost.Click("OnClickMenuButton");
        GameHost.Click("OnClickBGMButton");
        GameHost.Click("OnClickFXButton");
        GameHost.Click("OnClickShadowButton");
        GameHost.Click("OnClickBloodTypeButton");
        // Slider values are set first; the click handlers then read them.
        menu._joystickSensitivityObject.GetComponent<Slider>().value = 1.0f;
        GameHost.Click("OnClickJoystickSensitivity");
        // A size slider at 0 is stored as a joystick scale of 0.5, as the read-back below shows.
        menu._joystickSizeSliderObjet.GetComponent<Slider>().value = 0.0f;
        GameHost.Click("OnClickJoystickSize");
        SkillButtonOptionCtrl buttons = menu._skillOptionPopup.GetComponent<SkillButtonOptionCtrl>();
        // Skill button 0 is placed in slot 12.
        buttons.OnClickSkillButton(0);
        buttons.OnClickSlot(12);
        // Detailed-angle button type 1 reads back as not hold.
        GameHost.Click("OnClickDetaileButtonType", 1);
        // the language popup's second row
        GameHost.Click("SetActiveSelectPopup", true);
        // ClickOn returns whether the click was handled. The row at position 1 selects Korean,
        // shown on the language button.
        Assert.True(Engine.ClickOn(Engine.FindAll<LanguageNameButtonCtrl>().First(l => l.GetButtonPositionIdx() == 1), "OnClick"));
        Assert.Equal("한국어", menu._selectLanguageButton.GetComponent<SelectLanguageButtonCtrl>()._languageNameText.text);
        // The options area is closed before the restart that reads the option file back.
        GameHost.Click("OnClickCloseAreaButton");

        GameHost.Restart(true);
        DataMgr.Instance.InitDataMgr();
        Assert.False(DataMgr.Instance.GetBGMFlag());
        Assert.False(DataMgr.Instance.GetFXFlag());
        Assert.False(DataMgr.Instance.GetShadowFlag());
        Assert.False(DataMgr.Instance.GetBloodEffectFlag());
        Assert.Equal(1.0f, DataMgr.Instance.GetJosystickSensitivity(), 2);
        Assert.Equal(0.5f, DataMgr.Instance.GetJoystickScale(), 2);
        Assert.Equal(12, DataMgr.Instance.GetSkillSelectSlot(0));
        Assert.False(DataMgr.Instance.GetDetaileButtonHold());
        Assert.True(DataMgr.Instance._multiLangMgr.NowKorean());
        // The language choice also changes strings fetched by id, not just the button label.
        Assert.Equal("레벨 {0}", DataMgr.Instance._multiLangMgr.GetString(30063));
    }

    [Fact]
    public void RankListsLeaderboardsAndAchievementsOpen()
    {
        GameHost.StartToMainMenu();
        MainMenuMgr menu = GameHost.Find<MainMenuMgr>();
        GameHost.Click("OnClickStoryRankList");
        Engine.RunSeconds(1.0f);
        Assert.True(menu._storyRankListPopup.activeSelf);
        GameHost.Click("OnClickDefenceRankList");
        Engine.RunSeconds(1.0f);
        Assert.True(menu._defenceRankListPopup.activeSelf);
        // one row a rank, with the score that reaches it
        DefenceRankListButtonCtrl[] ranks = Engine.FindAll<DefenceRankListButtonCtrl>().OrderBy(r => r.GetButtonPositionIdx()).ToArray();
        Assert.Equal(DataMgr.Instance.GetDefenceRankCount(), ranks.Length);
        // Row 2 shows the score GetDefenceRankScore(2, 0) returns.
        Assert.Equal(DataMgr.Instance.GetDefenceRankScore(2, 0), ranks[2]._scoreNumber.GetComponent<MyNumber>().GetNumber());
        GameHost.Click("OnClickCloseAreaButton");
        Engine.RunSeconds(1.0f);
        GameHost.Click("OnClickLeaderBoard");
        Engine.RunSeconds(1.0f);
        Assert.True(menu._leaderBoardButton.activeSelf);
        // Social counts views shown; each GPGS button must open one, making two.
        int shown = Social.viewsShown;
        GameHost.Click("OnClickGPGSLeaderBoard");
        GameHost.Click("OnClickGPGSAchievement");
        Assert.Equal(shown + 2, Social.viewsShown);
    }

    [Fact]
    public void TargetRangeAndComicButtonsLoadTheirScenesAndBackOpensTheExitPopup()
    {
        GameHost.StartToMainMenu();
        GameHost.Click("OnClickCartoon");
        Engine.RunSeconds(2.0f);
        Assert.Equal("scCartoon", Engine.currentScene);

        // Each mode starts from a restarted menu, so the scene loaded before does not carry over.
        GameHost.StartToMainMenu(true);
        GameHost.Click("OnClickTargetRangeMode");
        Engine.RunSeconds(2.0f);
        Assert.Equal("scTarget_1", Engine.currentScene);

        GameHost.StartToMainMenu(true);
        MainMenuMgr menu = GameHost.Find<MainMenuMgr>();
        // The daily reward popup, open after start, is closed first so Back reaches the menu.
        GameHost.Find<DailyRewardPopupCtrl>().OnClickClose();
        Engine.RunSeconds(1.0f);
        // Key-up of Escape is the Back key on Android; one frame lets the menu's update see it.
        Input.SetKeyUp(KeyCode.Escape);
        Engine.RunFrame();
        Assert.True(menu._ExitPopup.activeSelf);
        GameHost.Click("OnClickExitOK");
        // OK on the exit popup asks the application to quit.
        Assert.True(Application.quitRequested);
    }
}
