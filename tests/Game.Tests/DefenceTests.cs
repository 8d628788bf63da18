/*
 * Plays defence mode: it enters a difficulty's scene, shoots and hits mobs through LevelContent,
 * runs seconds for waves and arrow regeneration, and answers the death, continue and end popups by
 * clicks. EnterDefence restarts to the main menu unless the test has already prepared items, skins
 * or clears there, then sets the difficulty and loads that difficulty's scene. LiveMobs filters
 * the engine's NPCs on _isDead. Most checks compare against values read from DataMgr's tables
 * rather than fixed numbers.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Defence: waves of mobs from the tables, kills scored by type, arrows regenerating, the end.
public class DefenceTests
{
    /// <summary>
    /// With started true, the caller has already reached the main menu and set up its items, and
    /// skipping the restart keeps that setup. The difficulty is set before the load, and one second
    /// lets the level wake so InGameMgr.instance can be returned.
    /// </summary>
    static InGameMgr EnterDefence(int difficulty, bool started = false)
    {
        if (!started)
        {
            GameHost.StartToMainMenu();
        }
        DataMgr.Instance.SetDefenceDifficulty(difficulty);
        Engine.LoadScene(DataMgr.Instance.GetDefenceSceneName(difficulty));
        Engine.RunSeconds(1.0f);
        return InGameMgr.instance;
    }

    static NPCCtrl[] LiveMobs()
    {
        // FindAll also returns NPCs that are dead but still in the scene, hence the filter.
        return Engine.FindAll<NPCCtrl>().Where(n => !n._isDead).ToArray();
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void WavesComeKillsScoreByTypeArrowsRegenerateAndTheEndSavesTheBestAndPays(int difficulty)
    {
        InGameMgr level = EnterDefence(difficulty);
        // Difficulty d maps to scene "scDefence_" + (d + 1), so 0 gives scDefence_1.
        Assert.Equal("scDefence_" + (difficulty + 1), Engine.currentScene);
        // Six seconds let the first wave come in.
        Engine.RunSeconds(6.0f);
        NPCCtrl[] mobs = LiveMobs();
        Assert.NotEmpty(mobs);

        int score = level.GetModeScore();
        NPCCtrl target = mobs[0];
        LevelContent.Hit(LevelContent.Shoot(0, -1)[0], target);
        Assert.True(target._isDead);
        // The score rises by exactly the table score for the hit mob's defence type.
        Assert.Equal(score + DataMgr.Instance.GetDefenceMobScore((int)target.GetDefenceModeType()), level.GetModeScore());

        int arrows = level.GetHaveArrowCount();
        Engine.RunSeconds(11.0f);
        // After eleven seconds at least one regeneration has added the table's count; the check
        // uses >= since more than one may fit.
        Assert.True(level.GetHaveArrowCount() >= arrows + DataMgr.Instance.GetGameSettingData((int)Setting.Setting_DefenceModeArrowGenCount));

        int gold = PluginMgr.Instance.GetGoldSum();
        int best = level.GetModeScore();
        // After the death, five seconds bring up the continue popup and cancelling ends the run.
        // The best score is then saved for the difficulty, the reward for it is paid in gold, and
        // the leaderboard gets the value DataMgr gives for -1.
        level.PlayerDamage();
        Engine.RunSeconds(5.0f);
        GameHost.Click("OnClickContinueCancel");
        Engine.RunSeconds(3.0f);
        Assert.Equal(best, DataMgr.Instance.GetDefenceLevelScore(difficulty));
        Assert.Equal(gold + DataMgr.Instance.GetDefenceReward(best), PluginMgr.Instance.GetGoldSum());
        Assert.Equal(DataMgr.Instance.GetDefenceLevelScore(-1), Social.scores["SURVIVAL_LEADERBOARD_ID"]);
    }

    [Fact]
    public void AContinueByAdRevivesTheHeroAndItsBlastKillsTheMobsButNotTheHero()
    {
        InGameMgr level = EnterDefence(0);
        Engine.RunSeconds(6.0f);
        Assert.NotEmpty(LiveMobs());
        level.PlayerDamage();
        Engine.RunSeconds(5.0f);
        Assert.True(GameHost.Find<InGameUIMgr>()._continuePopup.activeSelf);
        GameHost.Click("OnClickRewardAdsbutton");
        // Eight seconds cover the ad and the revival, after which play resumes and the continue
        // counts as used.
        Engine.RunSeconds(8.0f);
        Assert.Equal(PlayerCtrl.PlayerDeadState.Live, level.GetPlayerDeadState());
        Assert.Equal(InGameMgr.InGameState.Play, level.GetInGameState());
        Assert.True(level.IsUsedContinue());
    }

    [Fact]
    public void EquippedItemsAreSpentAndTheArrowMakerAddsToEachRegeneration()
    {
        GameHost.StartToMainMenu();
        // Two of item 2 are owned and slot 0 equips it. Entering spends one, leaving 1, and turns
        // on the AddArrowGenCount buff. The arrow gain is then the setting plus the item's value.
        PluginMgr.Instance.AddItemCount(2, 2);
        DataMgr.Instance.SetItemSlotInfo(0, 2);
        InGameMgr level = EnterDefence(0, true);
        Assert.Equal(1, PluginMgr.Instance.GetItemCountSum(2));
        Assert.True(level.GetSpecialEffectBufEnable(SpecialEffectType.AddArrowGenCount));
        int arrows = level.GetHaveArrowCount();
        Engine.RunSeconds(10.5f);
        Assert.True(level.GetHaveArrowCount() >= arrows + DataMgr.Instance.GetGameSettingData((int)Setting.Setting_DefenceModeArrowGenCount)
            + DataMgr.Instance.GetItemInfoValue1((int)InventoryItemInfo.InventoryItemValue.DefenseArrowGenPlus));
    }

    [Fact]
    public void TheDeathGemUsedFromItsButtonKillsEveryMob()
    {
        GameHost.StartToMainMenu();
        // Item 4 sits in slot 2, and all three ability buttons are pressed. Every mob captured
        // before the presses must be dead a second later, with the score raised.
        PluginMgr.Instance.AddItemCount(4, 1);
        DataMgr.Instance.SetItemSlotInfo(2, 4);
        InGameMgr level = EnterDefence(0, true);
        Engine.RunSeconds(6.0f);
        NPCCtrl[] mobs = LiveMobs();
        Assert.NotEmpty(mobs);
        int score = level.GetModeScore();
        for (int idx = 0; idx < 3; idx++)
        {
            GameHost.Find<InGameUIMgr>().OnClickAbilityNItemActiveButton(idx);
        }
        Engine.RunSeconds(1.0f);
        Assert.All(mobs, mob => Assert.True(mob._isDead));
        Assert.True(level.GetModeScore() > score);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AContinueByGoldRevivesTheHeroWhenTheGoldIsThere(bool enoughGold)
    {
        InGameMgr level = EnterDefence(0);
        if (!enoughGold)
        {
            // All gold is spent first so the continue cannot be paid.
            PluginMgr.Instance.UseGold(PluginMgr.Instance.GetGoldSum());
        }
        Engine.RunSeconds(3.0f);
        level.PlayerDamage();
        Engine.RunSeconds(5.0f);
        int gold = PluginMgr.Instance.GetGoldSum();
        GameHost.Click("OnClickContinueGoldButton");
        // The amount paid is read right after the click, before the four seconds run.
        int paid = gold - PluginMgr.Instance.GetGoldSum();
        Engine.RunSeconds(4.0f);
        if (enoughGold)
        {
            Assert.Equal(level.GetContinueGold(0), paid);
            Assert.Equal(PlayerCtrl.PlayerDeadState.Live, level.GetPlayerDeadState());
            Assert.Equal(InGameMgr.InGameState.Play, level.GetInGameState());
        }
        else
        {
            // Without gold the store's not-enough popup shows and the run stays over.
            Assert.True(GameHost.Find<InGameUIMgr>()._storeCanvas.GetComponent<StoreCtrl>()._notEnoughPopup.activeSelf);
            Assert.Equal(InGameMgr.InGameState.Over, level.GetInGameState());
        }
    }

    [Fact]
    public void ASkinsAbilitiesAddArrowsSpeedTheHeroUpAndShieldItOnce()
    {
        GameHost.StartToMainMenu();
        DataMgr.Instance.AddSkinOpen(1);
        DataMgr.Instance.SetSelectedSkinIdx(1);
        InGameMgr level = EnterDefence(0, true);
        Engine.RunSeconds(2.0f);
        // Skin 1 starts with the first-arrow setting plus 5 arrows. The hero's fMoveSpeed equals
        // item 1's value over 100 plus the skin's move speed.
        Assert.Equal(DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.Defence_firstArrow) + 5, level.GetHaveArrowCount());
        Animator hero = GameHost.Find<PlayerCtrl>().GetComponent<Animator>();
        Assert.Equal(DataMgr.Instance.GetItemInfoValue1(1) / 100 + DataMgr.Instance.GetSkinMoveSpeed(1), (float)hero.parameters["fMoveSpeed"]);

        // The restart keeps the saves, so the skin unlocks carry over. Skin 2 survives one forced
        // hit but not a second.
        GameHost.StartToMainMenu(true);
        DataMgr.Instance.AddSkinOpen(2);
        DataMgr.Instance.SetSelectedSkinIdx(2);
        level = EnterDefence(0, true);
        level.PlayerDamageForce(10.0f);
        Assert.Equal(PlayerCtrl.PlayerDeadState.Live, level.GetPlayerDeadState());
        level.PlayerDamageForce(10.0f);
        Assert.NotEqual(PlayerCtrl.PlayerDeadState.Live, level.GetPlayerDeadState());
    }

    [Fact]
    public void TheAutoAimAbilityTurnsTheShotToTheNearestMob()
    {
        InGameMgr level = EnterDefence(0);
        Engine.RunSeconds(6.0f);
        for (int idx = 0; idx < 3; idx++)
        {
            GameHost.Find<InGameUIMgr>().OnClickAbilityNItemActiveButton(idx);
        }
        Assert.True(level.GetSpecialEffectActive(SpecialEffectType.AutoAim));
        // The nearest mob is fixed before the shot, and the hero's y rotation must match the angle
        // toward it to whole degrees.
        NPCCtrl nearest = level.GetNPCCtrl(level.GetNpcIDNearestPC());
        LevelContent.Shoot(1, 0);
        PlayerCtrl hero = GameHost.Find<PlayerCtrl>();
        Vector3 toMob = nearest.GetPosition() - hero.transform.position;
        Assert.Equal(MyUtil.Get2DAngleFromVectorXZ(toMob), hero.transform.eulerAngles.y, 0);
    }

    [Fact]
    public void EquippedItemsFreezeHoldAndPushBackNearingMobsAndResetTheConcentrateCooldown()
    {
        GameHost.StartToMainMenu();
        // Items 0, 6, 7 and 8 are equipped in slots 0 to 3, and the clears up to level 4 unlock
        // the skills that Concentrate needs.
        int[] items = { 0, 6, 7, 8 };
        for (int slot = 0; slot < items.Length; slot++)
        {
            PluginMgr.Instance.AddItemCount(items[slot], 1);
            DataMgr.Instance.SetItemSlotInfo(slot, items[slot]);
        }
        GameHost.ClearLevels(4);
        InGameMgr level = EnterDefence(0, true);
        GameHost.Click("OnClickConcentrate");
        // Twelve seconds after use, Concentrate is still cooling; buttons 1 and 2 then start the
        // frost and hold areas.
        Engine.RunSeconds(12.0f);
        Assert.True(level.NowSkillCooling(InGameMgr.SkillType.Concentrate));
        for (int idx = 1; idx < 3; idx++)
        {
            GameHost.Find<InGameUIMgr>().OnClickAbilityNItemActiveButton(idx);
        }
        Assert.True(level.GetSpecialEffectActive(SpecialEffectType.FrostArea));
        Assert.True(level.GetSpecialEffectActive(SpecialEffectType.DontMoveArea));

        NPCCtrl mob = LiveMobs()[0];
        Animator animator = mob.GetComponent<Animator>();
        // The mob is put 2.5 units from the hero along z. The chase state is driven by hand, one
        // frame at a time, for up to 600 frames or until the mob dies. It must end held, dead and
        // without killing the hero, and the Concentrate cooldown must be reset.
        mob.transform.position = level.GetPlayerTransform().position + new Vector3(0, 0, 2.5f);
        NPCState_Chase chase = new NPCState_Chase();
        chase.OnStateEnter(animator, LevelContent.State, 0);
        for (int i = 0; i < 600 && !mob._isDead; i++)
        {
            chase.OnStateUpdate(animator, LevelContent.State, 0);
            Engine.RunFrame();
        }
        Assert.Equal(1, mob.GetDebufState(SpecialEffectType.DontMoveArea));
        Assert.False(level.NowSkillCooling(InGameMgr.SkillType.Concentrate));
        Assert.True(mob._isDead);
        Assert.Equal(PlayerCtrl.PlayerDeadState.Live, level.GetPlayerDeadState());
    }

    [Fact]
    public void TheLightningGemChargedByKillsRidesTheNextArrowAndStunsAMobNearItsTargetBesideTheExplosiveArrows()
    {
        GameHost.StartToMainMenu();
        PluginMgr.Instance.AddItemCount(5, 1);
        DataMgr.Instance.SetItemSlotInfo(0, 5);
        PluginMgr.Instance.AddItemCount(3, 1);
        DataMgr.Instance.SetItemSlotInfo(1, 3);
        InGameMgr level = EnterDefence(0, true);
        Engine.RunSeconds(6.0f);
        // Kills continue until button 1 has 3 charges, for at most 20 tries; item 5 is in slot 0
        // and item 3 in slot 1.
        for (int i = 0; i < 20 && level.GetCurrentAbilityNItemActiveCount(1) < 3; i++)
        {
            LevelContent.Hit(LevelContent.Shoot(0, -1)[0], LiveMobs()[0]);
            Engine.RunSeconds(1.0f);
        }
        GameHost.Find<InGameUIMgr>().OnClickAbilityNItemActiveButton(1);
        Assert.True(GameHost.Find<PlayerCtrl>().AddedLightningJem());
        GameHost.Find<InGameUIMgr>().OnClickAbilityNItemActiveButton(2);
        Assert.True(level.GetSpecialEffectActive(SpecialEffectType.ExplosionArrow));

        ArrowCtrl shot = LevelContent.Shoot(0, -1)[0];
        Engine.RunFrame();
        NPCCtrl[] mobs = LiveMobs();
        // The second mob is put one unit beside the first so that it is near the arrow's target.
        mobs[1].transform.position = mobs[0].GetPosition() + new Vector3(1, 0, 0);
        // where the arrow meets the first mob, as the physics engine would have flown it
        shot.transform.position = mobs[0]._headModel.transform.position - shot.transform.forward * 0.3f;
        LevelContent.Hit(shot, mobs[0]);
        Engine.RunSeconds(1.0f);
        // After the hit the gem is used up and the nearby mob is in a damage pause.
        Assert.False(GameHost.Find<PlayerCtrl>().AddedLightningJem());
        Assert.True(mobs[1].NowDamagePause());
    }

    [Fact]
    public void AnEndThatRaisesTheRankChangesTheDefenceMedalOnTheMainMenu()
    {
        InGameMgr level = EnterDefence(0);
        // Hits go on every half second until the score reaches rank 1's score for difficulty 0,
        // for at most 400 rounds; the loop skips the shot when no mob is alive.
        for (int i = 0; i < 400 && level.GetModeScore() < DataMgr.Instance.GetDefenceRankScore(1, 0); i++)
        {
            NPCCtrl[] mobs = LiveMobs();
            ArrowCtrl[] shot = mobs.Length > 0 ? LevelContent.Shoot(0, -1) : new ArrowCtrl[0];
            if (shot.Length > 0)
            {
                LevelContent.Hit(shot[0], mobs[0]);
            }
            Engine.RunSeconds(0.5f);
        }
        level.PlayerDamage();
        Engine.RunSeconds(5.0f);
        GameHost.Click("OnClickContinueCancel");
        Engine.RunSeconds(3.0f);
        Assert.Equal(1, DataMgr.Instance.GetDefenceRank(-1, 0));
        GameHost.Click("OnClickEXITButton");
        Engine.RunSeconds(4.0f);
        Assert.Equal("scMainMenu", Engine.currentScene);
        ModeMedalCtrl medal = GameHost.Find<MainMenuMgr>()._defenceMedal.GetComponent<ModeMedalCtrl>();
        // Back on the main menu, the defence medal shows sprite 1 and the last viewed rank for
        // difficulty 0 is updated to 1.
        Assert.Same(medal._medalSprites[1], medal.GetComponent<UnityEngine.UI.Image>().sprite);
        Assert.Equal(1, DataMgr.Instance.GetLastViewMainMenuDefenceRank(0));
    }
}
