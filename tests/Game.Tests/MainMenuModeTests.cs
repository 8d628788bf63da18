/*
 * Drives the main menu through the test host to check the defence mode set-up, the progress hints
 * panel, and the skill page with its all-skills offer and info mini popup. Each test starts at the
 * main menu with GameHost.StartToMainMenu and changes saved progress through DataMgr, PluginMgr or
 * GameHost.ClearLevels. When the menu must rebuild from that progress, the test calls
 * StartToMainMenu(true). Buttons are pressed by handler name with GameHost.Click, and
 * Engine.RunSeconds lets transitions and scene loads finish before the asserts. Persistence is
 * proved by restarting the host and calling InitDataMgr so the saved file is read back.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Main menu: the defence set-up, the progress hints, the skill page.
public class MainMenuModeTests
{
    // a save with the first levels cleared on easy
    [Fact]
    public void DefenceSetUpUnlocksChoosesDifficultyEquipsItemsByKindAndStarts()
    {
        GameHost.StartToMainMenu();
        MainMenuMgr menu = GameHost.Find<MainMenuMgr>();
        GameHost.Click("OnClickDefenceMode");
        // On a fresh save the defence button only opens the lock popup, because the mode needs
        // cleared levels first.
        Assert.True(menu._defenceModeLockPopup.activeSelf);

        // GameHost.ClearLevels(2) plus one of each item kind 0 to 3 is enough to unlock defence,
        // as the assert on the lock object after the menu reload shows.
        GameHost.ClearLevels(2);
        for (int item = 0; item < 4; item++)
        {
            PluginMgr.Instance.AddItemCount(item, 1);
        }
        GameHost.StartToMainMenu(true);
        Assert.False(GameHost.Find<MainMenuMgr>()._defenceModeLock.activeSelf);
        GameHost.Click("OnClickDefenceMode");
        // Difficulty button 1 is stored in DataMgr at once, before the game starts; the scene
        // loaded later for it is scDefence_2.
        GameHost.Click("OnClickDifficulty", 1);
        Assert.Equal(1, DataMgr.Instance.GetDefenceDifficulty());

        // item 3 is used by hand: a passive slot refuses it and takes the passive item 1
        GameHost.Click("OnClickSlot", 0);
        GameHost.Click("NoticeItemClicked", 3);
        // A slot value of -1 means empty, so the refused item 3 leaves slot 0 as it was.
        Assert.Equal(-1, DataMgr.Instance.GetItemSlotInfo(0));
        GameHost.Click("NoticeItemClicked", 1);
        Assert.Equal(1, DataMgr.Instance.GetItemSlotInfo(0));
        // Slot 2 accepts the same item 3 that slot 0 refused, so which items a slot takes depends
        // on the slot.
        GameHost.Click("OnClickSlot", 2);
        GameHost.Click("NoticeItemClicked", 3);
        Assert.Equal(3, DataMgr.Instance.GetItemSlotInfo(2));
        // Cancelling the slot empties it back to -1.
        GameHost.Click("OnClickSlotCancel", 2);
        Assert.Equal(-1, DataMgr.Instance.GetItemSlotInfo(2));

        GameHost.Click("OnClickStart");
        // Two seconds let the scene change finish before Engine.currentScene is read.
        Engine.RunSeconds(2.0f);
        Assert.Equal("scDefence_2", Engine.currentScene);
    }

    [Fact]
    public void ProgressHintsCountLevelsStarsAndPoints()
    {
        GameHost.StartToMainMenu();
        GamePlayInfoCtrl info = GameHost.Find<MainMenuMgr>()._gamePlayInfoCtrlObject.GetComponent<GamePlayInfoCtrl>();
        // On a fresh save the hints count down: defence in 3 levels and the next skill in 1. The
        // star panel stays hidden until every level is cleared.
        Assert.Equal("Defence opens in 3 levels", info._defenceModeActivateText.GetComponent<Text>().text);
        Assert.Equal("Next skill in 1 levels", info._storyNextSkillText.GetComponent<Text>().text);
        Assert.True(info._storyNextSkill.activeSelf);
        Assert.False(info._storyStarInfo.activeSelf);

        // every level cleared with one star: the stars still missing
        for (int i = 0; i <= DataMgr.Instance.GetMaxLevel(); i++)
        {
            // The last argument is the difficulty, 0 here. The two middle values are high enough
            // that each level earns a single star.
            DataMgr.Instance.SetClearLevelData(i, 100, 100.0f, 0);
        }
        info.ResetInfo();
        Assert.Equal("Defence mode is open", info._defenceModeActivateText.GetComponent<Text>().text);
        // Five levels (0 to 4) at three stars each make 15. One star each leaves 10 missing, and 5
        // of 15 is shown as 33%.
        Assert.Equal("10 stars missing (33%)", info._storyStarText.GetComponent<Text>().text);
        Assert.True(info._storyStarInfo.activeSelf);

        // every star, each level on its slowest three-star clear: the points to the next medal
        for (int i = 0; i <= DataMgr.Instance.GetMaxLevel(); i++)
        {
            // Level i gets 3+i and 30+10i, so level 4 gets 7 and 70, the slowest values that still
            // give three stars per the comment above.
            DataMgr.Instance.SetClearLevelData(i, 3 + i, 30.0f + 10 * i, 0);
        }
        info.ResetInfo();
        // A story rank of 1 means the total reaches the first medal, so the hint must show the gap
        // to rank 2's score.
        Assert.Equal(1, DataMgr.Instance.GetStoryRank(-1));
        Assert.True(info._storyNextMedalText.activeSelf);
        // The hint text contains rank 2's threshold minus the difficulty-0 total score.
        Assert.Contains((DataMgr.Instance.GetStoryRankScore(2) - DataMgr.Instance.GetTotalScore(0)).ToString(), info._storyNextMedalText.GetComponent<Text>().text);
    }

    /// <summary>
    /// Finds the skill page icon with this skill type index and open level. First throws if no icon
    /// matches.
    /// </summary>
    static SkillPageIconCtrl Icon(int skillType, int openLevel)
    {
        return Engine.FindAll<SkillPageIconCtrl>().First(i => i.GetSkillTypeIdx() == skillType && i.GetOpenLevel() == openLevel);
    }

    [Fact]
    public void TheSkillPageHasARowAnUnlockLevelAndOneChoiceARowSavedOnClose()
    {
        GameHost.StartToMainMenu();
        GameHost.ClearLevels(4);
        GameHost.StartToMainMenu(true);
        GameHost.Click("OnClickSkillPageOpenButton");
        Engine.RunSeconds(1.0f);
        // With four levels cleared the page shows five level-number rows.
        Assert.Equal(5, Engine.FindAll<SkillLevelNumberCtrl>().Count);

        // the second levels of penetrate, concentrate and multishot open together at level 5: one is chosen
        Toggle penetrate = Icon(1, 4)._selectToggle.GetComponent<Toggle>();
        Toggle concentrate = Icon(2, 4)._selectToggle.GetComponent<Toggle>();
        // Setting isOn directly records the choice in DataMgr without any further step.
        penetrate.isOn = true;
        Assert.Equal(InGameMgr.SkillType.Penetrate, DataMgr.Instance.SelectedSkillInOpenLevel(4));
        // Toggles of one open level are exclusive, so turning concentrate on switches penetrate
        // off.
        concentrate.isOn = true;
        Assert.False(penetrate.isOn);
        Assert.Equal(InGameMgr.SkillType.Concentrate, DataMgr.Instance.SelectedSkillInOpenLevel(4));

        // Closing the page saves the choice. The restart and InitDataMgr then read it back from
        // the save.
        GameHost.Click("OnClickSkillPageCloseButton");
        GameHost.Restart(true);
        DataMgr.Instance.InitDataMgr();
        Assert.True(DataMgr.Instance.IsSelectedSkill(2, 4));
        Assert.False(DataMgr.Instance.IsSelectedSkill(1, 4));
        // The chosen skill counts as skill level 1 and the unchosen one stays at 0.
        Assert.Equal(1, DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.Concentrate));
        Assert.Equal(0, DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.Penetrate));
    }
}

public class SkillPageOfferTests
{
    [Fact]
    public void TheAllSkillsOfferShowsItsInfoOnlyTheFirstTime()
    {
        GameHost.StartToMainMenu();
        // The page controller is taken before opening so its popups can be read after the
        // one-second open.
        SkillPageCtrl page = GameHost.Find<MainMenuMgr>()._skillPopup.GetComponent<SkillPageCtrl>();
        GameHost.Click("OnClickSkillPageOpenButton");
        Engine.RunSeconds(1.0f);
        Assert.True(page._skillAllOpenInfoPopup.activeSelf);
        // The popup is hidden by hand and the page refreshed; staying hidden shows the offer is
        // not repeated.
        page._skillAllOpenInfoPopup.SetActive(false);
        page.Reflesh();
        Assert.False(page._skillAllOpenInfoPopup.activeSelf);
    }

    [Fact]
    public void ASkillIconsInfoShowsThatIconsLevel()
    {
        GameHost.StartToMainMenu();
        SkillPageCtrl page = GameHost.Find<MainMenuMgr>()._skillPopup.GetComponent<SkillPageCtrl>();
        GameHost.Click("OnClickSkillPageOpenButton");
        Engine.RunSeconds(1.0f);
        // Opens the info for the skill type 3 icon at open level 3, then reads the level number
        // the mini popup shows.
        Engine.FindAll<SkillPageIconCtrl>().First(i => i.GetSkillTypeIdx() == 3 && i.GetOpenLevel() == 3).OnClickInfoButton();
        Assert.Equal(1, page._skillInfoMiniPopup.GetComponent<SkillInfoMiniPopupCtrl>()._levelNumber.GetComponent<MyNumber>().GetNumber());
    }
}
