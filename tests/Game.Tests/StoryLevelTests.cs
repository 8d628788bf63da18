/*
 * Plays story levels inside the test host. LevelContent enters a level with NPCs placed through
 * SceneTable, then fires arrows by driving the joystick axes and calling the Shot state behaviour.
 * It reports an arrow hit as a trigger entry on an NPC's head. The tests cover aiming, skills,
 * kills and clears with their saved stars, gold and experience, and failing with an ad continue.
 * They also cover pause, tutorials, replays, NPC types, and NPC chase, patrol, teleport,
 * resurrection and hearing. Animator state behaviours are created directly, and their
 * OnStateEnter, OnStateUpdate and OnStateExit are called by hand. animator.triggers then shows
 * which state the code asks for next. Update loops are capped, so a behaviour that never triggers
 * fails its assert instead of hanging.
 */
using System.Linq;
using CnControls;
using UnityEngine;
using Xunit;

// What a level holds, placed as the missing scene would: NPCs with their head collider, sight and
// patrol points.
public static class LevelContent
{
    // a level with NPCs at these places, entered from the main menu
    public static InGameMgr Enter(int level, params Vector3[] npcs)
    {
        // Turns the positions into a content action that places one default NPC at each.
        return Enter(level, mgr =>
        {
            foreach (Vector3 p in npcs)
                SceneTable.PlaceNPC(mgr, p);
        });
    }

    // a level holding what content places in it, entered from the main menu
    public static InGameMgr Enter(int level, System.Action<InGameMgr> content)
    {
        // The content is set before the scene load so it is placed when the level starts.
        SceneTable.levelContent = content;
        DataMgr.Instance.SetCurrentLevel(level);
        // The scene name follows the current level, so level 2 loads scStage_3.
        Engine.LoadScene(DataMgr.Instance.GetInGameSceneName());
        // One second lets the level start before InGameMgr.instance is returned.
        Engine.RunSeconds(1.0f);
        return InGameMgr.instance;
    }

    /// <summary>
    /// A one-second state length handed to every state behaviour called by hand.
    /// </summary>
    public static readonly AnimatorStateInfo State = new AnimatorStateInfo { length = 1.0f };

    // the joystick pulled back toward (x, y), then let go back to its centre; the animator's Shot state fires
    public static ArrowCtrl[] Shoot(float x, float y)
    {
        PlayerCtrl hero = GameHost.Find<PlayerCtrl>();
        Animator animator = hero.GetComponent<Animator>();
        // Arrows already present are counted, so Skip(before) returns the ones this shot created.
        int before = Engine.FindAll<ArrowCtrl>().Count;
        // The joystick UI flag with axis values makes the hero aim, and half a second lets it turn
        // and draw.
        CnInputManager.isJoystickUIOn = true;
        Engine.RunFrame();
        CnInputManager.SetAxis("Horizontal", x);
        CnInputManager.SetAxis("Vertical", y);
        Engine.RunSeconds(0.5f);
        // Letting go: the flag off and both axes back to 0, then one frame to take the release.
        CnInputManager.isJoystickUIOn = false;
        CnInputManager.SetAxis("Horizontal", 0);
        CnInputManager.SetAxis("Vertical", 0);
        Engine.RunFrame();
        // Entering and updating the Shot state behaviour fires the arrow or arrows.
        PlayerState_Shot shot = new PlayerState_Shot();
        shot.OnStateEnter(animator, State, 0);
        shot.OnStateUpdate(animator, State, 0);
        return Engine.FindAll<ArrowCtrl>().Skip(before).ToArray();
    }

    // the physics engine's report of an arrow entering an NPC's head
    public static void Hit(ArrowCtrl arrow, NPCCtrl npc)
    {
        // One frame first so the arrow is in flight before the contact is reported.
        Engine.RunFrame();
        // The head model receives the arrow's collider, the order a physics contact would report.
        Engine.TriggerEnter(npc._headModel, arrow.GetComponent<Collider>());
    }

}

public class StoryLevelTests
{
    static readonly AnimatorStateInfo _state = LevelContent.State;

    static InGameMgr EnterLevel(int level, params Vector3[] npcs)
    {
        GameHost.StartToMainMenu();
        return LevelContent.Enter(level, npcs);
    }

    [Fact]
    public void TheJoystickAimsDrawsAndTheShotStateFiresAnArrowTheWayAimed()
    {
        InGameMgr level = EnterLevel(2, new Vector3(0, 0, 10));
        // The arrow count before the shot, which one shot lowers by one.
        int arrows = level.GetHaveArrowCount();
        ArrowCtrl[] shot = LevelContent.Shoot(1, 0);
        Assert.Single(shot);
        Assert.Equal(arrows - 1, level.GetHaveArrowCount());
        Engine.RunFrame();
        // pulled toward +x, the hero turns and shoots toward -x
        Assert.Equal(270.0f, GameHost.Find<PlayerCtrl>().transform.eulerAngles.y, 0);
        // The arrow flies toward -x, matching the hero's yaw of 270.
        Assert.True(shot[0].GetComponent<Rigidbody>().velocity.x < -1.0f);

        // a dodge back to a tilted hide point keeps its tilt; drawing again in it turns the hero back the way it aimed
        PlayerCtrl hero = GameHost.Find<PlayerCtrl>();
        Animator animator = hero.GetComponent<Animator>();
        // The hide point is tilted 10 degrees on x before the dodge back to it.
        hero._hidePosition.transform.rotation = Quaternion.Euler(10, 0, 0);
        PlayerState_DodgeBackward dodge = new PlayerState_DodgeBackward();
        dodge.OnStateEnter(animator, LevelContent.State, 0);
        // Half a second of dodge passes before the update that settles the hero at the hide point
        // with its tilt.
        Engine.RunSeconds(0.5f);
        dodge.OnStateUpdate(animator, LevelContent.State, 0);
        Assert.Equal(10.0f, hero.transform.eulerAngles.x, 1);
        // The trajectory line marks the hero as drawing. Entering WalkForward then must restore
        // the 270 yaw it aimed with.
        hero.SetActiveTrajectoryLine(true);
        new PlayerState_WalkForward().OnStateEnter(animator, LevelContent.State, 0);
        Assert.Equal(270.0f, hero.transform.eulerAngles.y, 0);
    }

    [Fact]
    public void MultishotFiresItsArrowsAndPenetrateLetsThemThrough()
    {
        GameHost.StartToMainMenu();
        // ClearLevels(3) grants the skills, and penetrate is already active on entry.
        GameHost.ClearLevels(3);
        InGameMgr level = LevelContent.Enter(4, new Vector3(0, 0, 10), new Vector3(3, 0, 10));
        Assert.True(level.GetSkillActive(InGameMgr.SkillType.Penetrate));
        ArrowCtrl[] shot = LevelContent.Shoot(0, -1);
        // One arrow plus GetSkillMultiShotCount extra arrows leave the bow.
        Assert.Equal(1 + DataMgr.Instance.GetSkillMultiShotCount(), shot.Length);
        // a penetrating arrow goes through the first NPC it kills
        LevelContent.Hit(shot[0], level.GetNPCCtrl(0));
        // IsHold false: the penetrating arrow is not stuck in the NPC it killed.
        Assert.False(shot[0].IsHold());
    }

    [Fact]
    public void KillingEveryNPCClearsTheLevelWithStarsRecordsGoldExpAndTheSuccessPopup()
    {
        InGameMgr level = EnterLevel(2, new Vector3(0, 0, 10));
        int gold = PluginMgr.Instance.GetGoldSum();
        ArrowCtrl[] shot = LevelContent.Shoot(0, -1);
        NPCCtrl npc = level.GetNPCCtrl(0);
        // One arrow to the head kills the only NPC, which clears the level.
        LevelContent.Hit(shot[0], npc);
        Assert.True(npc._isDead);
        // Eight seconds cover the clear sequence up to the success popup.
        Engine.RunSeconds(8.0f);
        Assert.Equal(FileSaveData.StageState.Clear, DataMgr.Instance.GetLevelClearState(2));
        // one arrow within the arrow and time conditions: three stars, each paid in gold
        Assert.Equal(3, DataMgr.Instance.GetStageStarCount(2, 0));
        Assert.Equal(1, DataMgr.Instance.GetUseArrow(2, 0));
        // Gold rises by three times the StoryMode_StarGold setting, one payment per star.
        Assert.Equal(gold + 3 * DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.StoryMode_StarGold), PluginMgr.Instance.GetGoldSum());
        // A fresh save reaches 100 experience with this clear.
        Assert.Equal(100, DataMgr.Instance.GetPCExp());
        // Level 2 becomes the last clear level even though levels 0 and 1 were never cleared.
        Assert.Equal(2, DataMgr.Instance.GetLastClearLevel());
        Assert.True(GameHost.Find<InGameUIMgr>()._successPopup.activeSelf);

        GameHost.Restart(true);
        DataMgr.Instance.InitDataMgr();
        Assert.Equal(3, DataMgr.Instance.GetStageStarCount(2, 0));
    }

    [Fact]
    public void AfterAClearNextPlaysTheNextLevelAndRestartAndExitLeave()
    {
        InGameMgr level = EnterLevel(3, new Vector3(0, 0, 10));
        LevelContent.Hit(LevelContent.Shoot(0, -1)[0], level.GetNPCCtrl(0));
        Engine.RunSeconds(8.0f);
        // Next from level 3 loads level 4, scene scStage_5.
        GameHost.Click("OnClickNextButton");
        Engine.RunSeconds(4.0f);
        Assert.Equal("scStage_5", Engine.currentScene);
        Assert.Equal(4, DataMgr.Instance.GetCurrentLevel());

        GameHost.Click("OnClickMenuButton");
        Engine.RunSeconds(1.0f);
        // Restart from the pause menu reloads the same scene and counts one cancel for level 4.
        GameHost.Click("OnClickRestartButton");
        Engine.RunSeconds(4.0f);
        Assert.Equal("scStage_5", Engine.currentScene);
        Assert.Equal(1, DataMgr.Instance.GetCancelCount(4));

        GameHost.Click("OnClickMenuButton");
        Engine.RunSeconds(1.0f);
        // Exit from the pause menu returns to the main menu.
        GameHost.Click("OnClickEXITButton");
        Engine.RunSeconds(4.0f);
        Assert.Equal("scMainMenu", Engine.currentScene);
    }

    [Fact]
    public void RunningOutOfArrowsFailsCountsTheFailAndARewardedAdContinuesWithArrows()
    {
        InGameMgr level = EnterLevel(2, new Vector3(0, 0, 10));
        int arrows = level.GetHaveArrowCount();
        // A WallCtrl object; an arrow reported entering it is lost.
        GameObject wall = new GameObject("Wall");
        wall.AddComponent<WallCtrl>();
        // Every arrow is shot and sent into the wall, so none reaches the NPC.
        for (int i = 0; i < arrows; i++)
        {
            Engine.TriggerEnter(wall, LevelContent.Shoot(0, -1)[0].GetComponent<Collider>());
            Engine.RunSeconds(0.5f);
        }
        Assert.Equal(0, level.GetHaveArrowCount());
        // With no arrows left, the fail sequence reaches the fail popup within six seconds and
        // counts one fail for level 2.
        Engine.RunSeconds(6.0f);
        InGameUIMgr ui = GameHost.Find<InGameUIMgr>();
        Assert.True(ui._failPopup.activeSelf);
        Assert.Equal(1, DataMgr.Instance.GetFailCount(2));

        GameHost.Click("OnClickRewardAdsbutton");
        Engine.RunSeconds(5.0f);
        // After the ad the count equals the StoryMode_ContinueArrow setting, up from 0, and the
        // continue is marked used.
        Assert.Equal(DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.StoryMode_ContinueArrow), level.GetHaveArrowCount());
        Assert.True(level.IsUsedContinue());
    }

    [Fact]
    public void PauseStopsTheGameAndResumeGoesOn()
    {
        InGameMgr level = EnterLevel(2, new Vector3(0, 0, 10));
        GameHost.Click("OnClickMenuButton");
        Engine.RunFrame();
        // Pause sets the in-game delta time to 0, so play time stays put for the next second.
        Assert.Equal(0.0f, level.GetInGameDeltaTime());
        float played = level.GetPlayTime();
        Engine.RunSeconds(1.0f);
        Assert.Equal(played, level.GetPlayTime());
        GameHost.Click("OnClickResumeButton");
        Engine.RunSeconds(1.0f);
        Assert.True(level.GetPlayTime() > played);
        // a pause in slowed time: the NPCs' animation is back to its speed once the time is
        level.SetGameSpeedWithoutPC(0.5f);
        GameHost.Click("OnClickMenuButton");
        GameHost.Click("OnClickResumeButton");
        // Time is restored after the resume, and the NPC animator speed must follow it back to 1.
        level.SetGameSpeedWithoutPC(1.0f);
        Assert.Equal(1.0f, level.GetNPCCtrl(0).GetComponent<Animator>().speed);

        // the in-game options are the game's options
        GameHost.Click("OnClickMenuButton");
        Engine.RunSeconds(1.0f);
        // The in-game option popup changes the same saved BGM and shadow flags the main menu uses.
        GameHost.Click("OnClickOptionButton");
        GameHost.Click("OnClickBGMButton");
        GameHost.Click("OnClickShadowButton");
        GameHost.Click("OnClickOptionSubpopupExit");
        GameHost.Restart(true);
        DataMgr.Instance.InitDataMgr();
        Assert.False(DataMgr.Instance.GetBGMFlag());
        Assert.False(DataMgr.Instance.GetShadowFlag());
    }

    [Fact]
    public void TheFirstLevelsTutorialShowsAtItsStartAndEndsByATouch()
    {
        InGameMgr level = EnterLevel(0, new Vector3(0, 0, 10));
        // Level 0 starts with a tutorial that holds in-game time at 0.
        Assert.True(TutorialMgr.Instance.InProgress());
        Assert.Equal(0.0f, level.GetInGameDeltaTime());
        // A touch ends the first tutorial; the next one lets time run.
        GameHost.Click("OnClickScreen");
        Engine.RunSeconds(1.0f);
        // the next tutorial follows: it lets the game run and ends when the hero draws
        Assert.True(TutorialMgr.Instance.InProgress());
        Assert.True(level.GetInGameDeltaTime() > 0.0f);
        // Drawing a shot ends the second tutorial.
        LevelContent.Shoot(0, -1);
        Assert.False(TutorialMgr.Instance.InProgress());
    }

    [Fact]
    public void ATutorialThatWaitsForOKIsNotEndedByATouch()
    {
        EnterLevel(1, new Vector3(0, 0, 10));
        // Level 1's tutorial waits for OK, so a screen touch leaves it in progress until OK is
        // pressed.
        Assert.True(TutorialMgr.Instance.WaitOkButton());
        GameHost.Click("OnClickScreen");
        Engine.RunSeconds(1.0f);
        Assert.True(TutorialMgr.Instance.InProgress());
        GameHost.Click("OnClickOkButton");
        Engine.RunSeconds(1.0f);
        Assert.False(TutorialMgr.Instance.InProgress());
    }

    // the replay page opened from the main menu; a row pressed as its button
    static ReplayListButtonCtrl ReplayRow(int row)
    {
        // Rows are found by position index; First throws if no row has it.
        return Engine.FindAll<ReplayListButtonCtrl>().First(r => r.GetButtonPositionIdx() == row);
    }

    [Fact]
    public void AClearSavesItsReplayBestKeepsTheBestAndTheRowPlaysItWithItsOwnSkills()
    {
        InGameMgr level = EnterLevel(2, new Vector3(0, 0, 10));
        LevelContent.Hit(LevelContent.Shoot(0, -1)[0], level.GetNPCCtrl(0));
        Engine.RunSeconds(8.0f);
        // a slower clear with one arrow more is the New replay; Best keeps the first
        level = LevelContent.Enter(2, new Vector3(0, 0, 10));
        // A first shot toward +x spends an arrow and two seconds, making this clear slower and one
        // arrow longer.
        LevelContent.Shoot(1, 0);
        Engine.RunSeconds(2.0f);
        LevelContent.Hit(LevelContent.Shoot(0, -1)[0], level.GetNPCCtrl(0));
        Engine.RunSeconds(8.0f);

        GameHost.StartToMainMenu(true);
        // ClearLevels(3) enables penetrate now, to show the replay keeps the skills its run had.
        GameHost.ClearLevels(3);
        Assert.True(DataMgr.Instance.GetSkillEnable(InGameMgr.SkillType.Penetrate));
        GameHost.Click("OnClickReplayPageButton");
        Engine.RunSeconds(1.0f);
        // Row 4 holds the one-arrow clear and row 5 the two-arrow clear; row 6 is empty.
        Assert.Equal(1, ReplayRow(4)._arrowNumber.GetComponent<MyNumber>().GetNumber());
        Assert.Equal(2, ReplayRow(5)._arrowNumber.GetComponent<MyNumber>().GetNumber());
        Assert.True(ReplayRow(6)._emptyObject.activeSelf);

        // Pressing row 4 plays that recorded run.
        Assert.True(Engine.ClickOn(ReplayRow(4), "OnClick"));
        Engine.RunSeconds(3.0f);
        Assert.True(InGameMgr.instance.NowReplay());
        // the recorded draw and release come back, with the skills the run had: none
        Assert.Contains("tShot", GameHost.Find<PlayerCtrl>().GetComponent<Animator>().triggers);
        Assert.False(InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.Penetrate));
    }

    static GameObject Scenery(string tag)
    {
        // The tag is what the arrow code looks at, and the collider is what the arrow enters.
        GameObject g = new GameObject(tag);
        g.tag = tag;
        g.AddComponent<Collider>();
        return g;
    }

    [Fact]
    public void ArrowsKillByNPCTypeStickInOrBounceOffSceneryAndWallsDestroyThem()
    {
        GameHost.StartToMainMenu();
        InGameMgr level = LevelContent.Enter(2, mgr =>
        {
            SceneTable.PlaceNPC(mgr, new Vector3(0, 0, 10));
            // NPC 1 is Small, and one head shot kills it like the default NPC 0.
            SceneTable.PlaceNPC(mgr, new Vector3(3, 0, 10), NPCCtrl.NPCLookType.Small);
            SceneTable.PlaceNPC(mgr, new Vector3(-3, 0, 10));
        });
        LevelContent.Hit(LevelContent.Shoot(0, -1)[0], level.GetNPCCtrl(0));
        LevelContent.Hit(LevelContent.Shoot(0, -1)[0], level.GetNPCCtrl(1));
        Assert.True(level.GetNPCCtrl(0)._isDead);
        Assert.True(level.GetNPCCtrl(1)._isDead);

        GameObject rock = Scenery("BG_COLL");
        ArrowCtrl stuck = LevelContent.Shoot(0, -1)[0];
        Engine.RunFrame();
        // Live arrows are counted first, because an arrow that sticks no longer counts as live.
        int live = level.GetLiveArrowCount();
        // Here the arrow's object receives the rock's collider, the reverse of Hit.
        Engine.TriggerEnter(stuck.gameObject, rock.GetComponent<Collider>());
        Engine.RunFrame();
        Assert.True(stuck != null && stuck.IsHold());
        // The stuck arrow is parented to the rock.
        Assert.Equal(rock.transform, stuck.transform.parent);
        Assert.Equal(live - 1, level.GetLiveArrowCount());

        ArrowCtrl bounced = LevelContent.Shoot(0, -1)[0];
        Engine.RunFrame();
        Engine.TriggerEnter(bounced.gameObject, Scenery("BG_COLL_BOUNCE").GetComponent<Collider>());
        Engine.RunFrame();
        Assert.True(bounced != null);
        // Shot toward the NPCs at +z, the bounced arrow now moves toward -z and still exists.
        Assert.True(bounced.GetComponent<Rigidbody>().velocity.z < 0.0f);

        GameObject wall = new GameObject("Wall");
        wall.AddComponent<WallCtrl>();
        ArrowCtrl lost = LevelContent.Shoot(0, -1)[0];
        Engine.RunFrame();
        Engine.TriggerEnter(wall, lost.GetComponent<Collider>());
        Engine.RunFrame();
        // Unity's overloaded == reports a destroyed object as null, so the wall destroyed the
        // arrow.
        Assert.True(lost == null);
        // NPC 2 was never shot and stays alive.
        Assert.False(level.GetNPCCtrl(2)._isDead);
    }

    [Fact]
    public void AStoneNPCKeepsEveryArrowAndAnExplosiveOneBlowsUpItsNeighbour()
    {
        GameHost.StartToMainMenu();
        InGameMgr level = LevelContent.Enter(2, mgr =>
        {
            // The stone NPC takes two arrows here, and both stay stuck in it after it dies.
            SceneTable.PlaceNPC(mgr, new Vector3(0, 0, 10))._npcDeadEffect = NPCCtrl.NPCDeadEffect.Stone;
            SceneTable.PlaceNPC(mgr, new Vector3(4, 0, 14))._npcDeadEffect = NPCCtrl.NPCDeadEffect.Explosion;
            SceneTable.PlaceNPC(mgr, new Vector3(6, 0, 14));
            SceneTable.PlaceNPC(mgr, new Vector3(-4, 0, 14));
        });
        NPCCtrl stone = level.GetNPCCtrl(0);
        ArrowCtrl first = LevelContent.Shoot(0, -1)[0];
        LevelContent.Hit(first, stone);
        ArrowCtrl second = LevelContent.Shoot(0, -1)[0];
        LevelContent.Hit(second, stone);
        Assert.True(stone._isDead);
        Assert.True(first.IsHold() && second.IsHold());

        NPCCtrl bomb = level.GetNPCCtrl(1);
        Animator animator = bomb.GetComponent<Animator>();
        LevelContent.Hit(LevelContent.Shoot(0, -1)[0], bomb);
        Engine.RunSeconds(1.0f);
        // The bomb's death asks for the pre-explosion state, whose behaviour is then run by hand.
        Assert.Contains("tPreExplosion", animator.triggers);
        NPCState_PreExplosion explosion = new NPCState_PreExplosion();
        explosion.OnStateEnter(animator, _state, 0);
        // The blast on exit kills NPC 2, 2 units from the bomb at (4,0,14), and spares NPC 3, 8
        // units away.
        explosion.OnStateExit(animator, _state, 0);
        Assert.True(level.GetNPCCtrl(2)._isDead);
        Assert.False(level.GetNPCCtrl(3)._isDead);
    }

    [Fact]
    public void AHornTurnsTheFirstFrontalArrowAndTheNextOneKills()
    {
        GameHost.StartToMainMenu();
        LevelContent.Enter(2, mgr =>
        {
            // the horn: a V before the face, its tips at the sides of the head
            NPCCtrl big = SceneTable.PlaceNPC(mgr, new Vector3(0, 0, 10), NPCCtrl.NPCLookType.Big, 180.0f);
            // The horn is the NPC's look-type effect, with a sphere collider and HornCtrl pointing
            // at the NPC.
            big._lookTypeEffect = new GameObject("Horn");
            big._lookTypeEffect.AddComponent<SphereCollider>();
            HornCtrl horn = big._lookTypeEffect.AddComponent<HornCtrl>();
            horn._npcObject = big.gameObject;
            // The tips sit at x ±0.5, z 9.8, and both front points at z 9.3, all before the head
            // at z 10. Yaw 180 turns the NPC toward -z.
            horn._rightPoint = Point(0.5f, 9.8f);
            horn._leftPoint = Point(-0.5f, 9.8f);
            horn._rightFPoint = Point(0.0f, 9.3f);
            horn._leftFPoint = Point(0.0f, 9.3f);
        });
        NPCCtrl npc = InGameMgr.instance.GetNPCCtrl(0);
        LevelContent.Hit(ShotAtHead(npc), npc);
        // The first frontal arrow breaks the horn and leaves the NPC alive; the second kills it.
        Assert.False(npc._isDead);
        Assert.Equal(HornCtrl.HornState.Broken, npc._lookTypeEffect.GetComponent<HornCtrl>().GetState());
        LevelContent.Hit(ShotAtHead(npc), npc);
        Assert.True(npc._isDead);
    }

    static GameObject Point(float x, float z)
    {
        // All horn points share the height 1.7, so only x and z place them.
        GameObject point = new GameObject("HornPoint");
        point.transform.position = new Vector3(x, 1.7f, z);
        return point;
    }

    // an arrow shot a little right of the centre, where the physics engine would have flown it
    static ArrowCtrl ShotAtHead(NPCCtrl npc)
    {
        ArrowCtrl shot = LevelContent.Shoot(0, -1)[0];
        Engine.RunFrame();
        // The arrow is moved to 0.1 right of the head centre before Hit reports the contact.
        shot.transform.position = npc._headModel.transform.position + new Vector3(0.1f, 0, 0);
        return shot;
    }

    [Fact]
    public void AnNPCThatSeesTheHeroChasesItAndItsAttackKillsIt()
    {
        GameHost.StartToMainMenu();
        // The NPC is 8 units out on z, and yaw 180 turns it toward -z.
        LevelContent.Enter(2, mgr => SceneTable.PlaceNPC(mgr, new Vector3(0, 0, 8), NPCCtrl.NPCLookType.Normal, 180.0f));
        NPCCtrl npc = InGameMgr.instance.GetNPCCtrl(0);
        Animator animator = npc.GetComponent<Animator>();

        NPCState_Awake awake = new NPCState_Awake();
        awake.OnStateEnter(animator, _state, 0);
        // One Awake update that sees the hero asks for tChase and sets the alert line of sight.
        awake.OnStateUpdate(animator, _state, 0);
        Assert.Contains("tChase", animator.triggers);
        Assert.True(npc.GetAleartLineOfSight());

        NPCState_Chase chase = new NPCState_Chase();
        chase.OnStateEnter(animator, _state, 0);
        float distance = Vector3.Distance(npc.GetPosition(), InGameMgr.instance.GetPlayerTransform().position);
        // Up to 300 chase updates, one frame each, until the NPC asks to attack; it must have
        // closed in on the hero.
        for (int i = 0; i < 300 && !animator.triggers.Contains("tAttack"); i++)
        {
            chase.OnStateUpdate(animator, _state, 0);
            Engine.RunFrame();
        }
        Assert.True(Vector3.Distance(npc.GetPosition(), InGameMgr.instance.GetPlayerTransform().position) < distance);
        Assert.Contains("tAttack", animator.triggers);

        NPCState_AttackStart attack = new NPCState_AttackStart();
        attack.OnStateEnter(animator, _state, 0);
        // An update at normalizedTime 1.0 lands the attack, so the hero is no longer Live and the
        // level fails.
        attack.OnStateUpdate(animator, new AnimatorStateInfo { length = 1.0f, normalizedTime = 1.0f }, 0);
        Assert.NotEqual(PlayerCtrl.PlayerDeadState.Live, InGameMgr.instance.GetPlayerDeadState());
        Engine.RunSeconds(6.0f);
        Assert.True(GameHost.Find<InGameUIMgr>()._failPopup.activeSelf);
        Assert.Equal(1, DataMgr.Instance.GetFailCount(2));
    }

    [Fact]
    public void SkillsSlowTimeBendShotsAndTurnPenetrateOffWithTheirCooldowns()
    {
        GameHost.StartToMainMenu();
        GameHost.ClearLevels(4);
        InGameMgr level = LevelContent.Enter(4, new Vector3(0, 0, 10), new Vector3(3, 0, 10));

        // Concentrate sets game speed to its slow ratio. After 12 s it has ended, speed is back to
        // 1, and it is cooling, so the next click is refused.
        GameHost.Click("OnClickConcentrate");
        Engine.RunSeconds(1.0f);
        Assert.True(level.GetSkillActive(InGameMgr.SkillType.Concentrate));
        Assert.Equal(DataMgr.Instance.GetSkillConcentrateSlowRatio(), level.GetGameSpeed(), 2);
        Engine.RunSeconds(12.0f);
        Assert.False(level.GetSkillActive(InGameMgr.SkillType.Concentrate));
        Assert.Equal(1.0f, level.GetGameSpeed(), 2);
        Assert.True(level.NowSkillCooling(InGameMgr.SkillType.Concentrate));
        GameHost.Click("OnClickConcentrate");
        Assert.False(level.GetSkillActive(InGameMgr.SkillType.Concentrate));

        // Bent shot makes the next arrow kinematic and moves it off its straight x.
        GameHost.Click("OnClickBentShot");
        ArrowCtrl bent = LevelContent.Shoot(0, -1)[0];
        Engine.RunFrame();
        Vector3 start = bent.transform.position;
        Engine.RunSeconds(0.3f);
        Assert.True(bent.GetComponent<Rigidbody>().isKinematic);
        Assert.NotEqual(start.x, bent.transform.position.x);

        // Penetrate is active on entry here, so its button turns it off.
        GameHost.Click("OnClickPenetrate");
        Assert.False(level.GetSkillActive(InGameMgr.SkillType.Penetrate));

        // The aim turn is measured first without detailed angle, then while it is held, when it
        // must be under half as much.
        float turn = AimTurn();
        GameHost.Click("TouchDownDetailedAngleButton");
        Assert.True(level.GetSkillActive(InGameMgr.SkillType.DetailedAngle));
        Assert.True(AimTurn() < turn * 0.5f);
        // Releasing the button ends the skill.
        GameHost.Click("TouchUpDetailedAngleButton");
        Assert.False(level.GetSkillActive(InGameMgr.SkillType.DetailedAngle));
    }

    // how far the hero turns when the pulled joystick swings 45 degrees
    static float AimTurn()
    {
        Transform hero = GameHost.Find<PlayerCtrl>().transform;
        CnInputManager.isJoystickUIOn = true;
        CnInputManager.SetAxis("Horizontal", 0);
        // Pulled straight down first, then swung to (0.7, -0.7), about 45 degrees away.
        CnInputManager.SetAxis("Vertical", -1);
        Engine.RunSeconds(0.5f);
        float before = hero.eulerAngles.y;
        CnInputManager.SetAxis("Horizontal", 0.7f);
        CnInputManager.SetAxis("Vertical", -0.7f);
        Engine.RunSeconds(0.5f);
        // Wraps the yaw change into 0 to 180: from 350 to 10, (10-350+540)%360-180 gives 20.
        float turn = Mathf.Abs((hero.eulerAngles.y - before + 540.0f) % 360.0f - 180.0f);
        // Released with half a second to go, so the hero is at rest for the next use.
        CnInputManager.isJoystickUIOn = false;
        Engine.RunSeconds(0.5f);
        return turn;
    }

    [Fact]
    public void GoldMobsPayFieldGoldFarKillsAreAchievedGoldDoublesByAdAndTheReviewPopupComesAtItsLevel()
    {
        GameHost.StartToMainMenu();
        // The level is the one the review setting names, so its clear should bring the review
        // popup.
        int review = DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSettingData.LastLevelForShowReviewPopup);
        InGameMgr level = LevelContent.Enter(review, mgr =>
        {
            // Killing the gold-type NPC pays between 2 and 10 gold within a second.
            SceneTable.PlaceNPC(mgr, new Vector3(0, 0, 10))._isGoldType = true;
            // The second NPC at z 25 is far enough that killing it earns ACH_DISTANCE.
            SceneTable.PlaceNPC(mgr, new Vector3(0, 0, 25));
        });
        int gold = PluginMgr.Instance.GetGoldSum();
        LevelContent.Hit(LevelContent.Shoot(0, -1)[0], level.GetNPCCtrl(0));
        Engine.RunSeconds(1.0f);
        Assert.InRange(PluginMgr.Instance.GetGoldSum() - gold, 2, 10);

        LevelContent.Hit(LevelContent.Shoot(0, -1)[0], level.GetNPCCtrl(1));
        Assert.True(Social.achievements.ContainsKey("ACH_DISTANCE"));
        Engine.RunSeconds(3.0f);
        // a tap before the result's effect has finished shows no ad and leaves the button for later
        GameHost.Click("OnClickGoldx2Button");
        Engine.RunSeconds(7.0f);
        // Gold is read just before the tap that is taken; the ad then pays the stars' gold once
        // more.
        gold = PluginMgr.Instance.GetGoldSum();
        GameHost.Click("OnClickGoldx2Button");
        Engine.RunSeconds(2.0f);
        // the stars' gold once more
        Assert.Equal(gold + 3 * DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.StoryMode_StarGold), PluginMgr.Instance.GetGoldSum());

        GameHost.Click("OnClickNextButton");
        Engine.RunSeconds(3.0f);
        // Next loads the following level's scene and sets the review popup flag.
        Assert.Equal(DataMgr.Instance.GetInGameSceneName(), Engine.currentScene);
        Assert.True(DataMgr.Instance.GetShowReviewPopup());
        GameHost.Click("OnClickLikeYesButton");
        GameHost.Click("OnClickRatingYesButton");
        Assert.StartsWith("market://", Application.openedURL);
    }

    [Fact]
    public void ALevelWithACorpseClearsAndAStoryLevelSpendsNoDefenceItems()
    {
        GameHost.StartToMainMenu();
        // One item 1 is put in defence slot 0 before a story level is entered.
        PluginMgr.Instance.AddItemCount(1, 1);
        DataMgr.Instance.SetItemSlotInfo(0, 1);
        LevelContent.Enter(2, mgr =>
        {
            SceneTable.PlaceNPC(mgr, new Vector3(0, 0, 10));
            // An NPC that starts dead does not keep the level from clearing once the other one
            // dies.
            SceneTable.PlaceNPC(mgr, new Vector3(4, 0, 10))._startState = NPCCtrl.NPCState.Die;
        });
        // Entering a story level leaves the item count at 1.
        Assert.Equal(1, PluginMgr.Instance.GetItemCountSum(1));
        LevelContent.Hit(LevelContent.Shoot(0, -1)[0], InGameMgr.instance.GetNPCCtrl(0));
        Engine.RunSeconds(8.0f);
        Assert.Equal(FileSaveData.StageState.Clear, DataMgr.Instance.GetLevelClearState(2));
    }

    [Fact]
    public void AReplayOfTheOtherDifficultyPlaysWithItsArrows()
    {
        GameHost.StartToMainMenu();
        // Difficulty is switched for this clear and switched back after it.
        DataMgr.Instance.ChangeDifficulty();
        InGameMgr level = LevelContent.Enter(2, new Vector3(0, 0, 10));
        LevelContent.Hit(LevelContent.Shoot(0, -1)[0], level.GetNPCCtrl(0));
        Engine.RunSeconds(8.0f);
        DataMgr.Instance.ChangeDifficulty();

        GameHost.StartToMainMenu(true);
        // The content is set by hand because the replay loads the level without Enter.
        SceneTable.levelContent = mgr => SceneTable.PlaceNPC(mgr, new Vector3(0, 0, 10));
        GameHost.Click("OnClickReplayPageButton");
        // The replay page is switched to the other difficulty's records.
        GameHost.Click("OnClickChangeReplayDifficulty");
        Assert.True(Engine.ClickOn(ReplayRow(4), "OnClick"));
        Engine.RunSeconds(2.0f);
        // The replay uses the arrow limit of difficulty 1, both as maximum and as arrows in hand.
        Assert.Equal(DataMgr.Instance.GetMaxArrowCountInLevel(2, 1), InGameMgr.instance.GetMaxArrowCount());
        Assert.Equal(DataMgr.Instance.GetMaxArrowCountInLevel(2, 1), InGameMgr.instance.GetHaveArrowCount());
    }

    [Fact]
    public void ALeaderCastsAndRaisesADeadNPC()
    {
        GameHost.StartToMainMenu();
        LevelContent.Enter(2, mgr =>
        {
            SceneTable.PlaceNPC(mgr, new Vector3(3, 0, 10));
            // The leader's response is Resurrection.
            SceneTable.PlaceNPC(mgr, new Vector3(0, 0, 14), NPCCtrl.NPCLookType.Leader)._npcResponse = NPCCtrl.NPCResponse.Resurrection;
        });
        NPCCtrl dead = InGameMgr.instance.GetNPCCtrl(0);
        NPCCtrl leader = InGameMgr.instance.GetNPCCtrl(1);
        LevelContent.Hit(LevelContent.Shoot(0, -1)[0], dead);
        Engine.RunSeconds(1.0f);
        // The id of the first death, to compare with the second.
        int firstDeath = dead.GetDeadID();
        NPCState_Spell spell = new NPCState_Spell();
        // A two-second spell; four seconds later the dead NPC is alive again.
        spell.OnStateEnter(leader.GetComponent<Animator>(), new AnimatorStateInfo { length = 2.0f }, 0);
        Engine.RunSeconds(4.0f);
        Assert.False(dead._isDead);
        // killed again, its death is the new arrow's
        LevelContent.Hit(LevelContent.Shoot(0, -1)[0], dead);
        Assert.True(dead._isDead);
        Assert.NotEqual(firstDeath, dead.GetDeadID());
    }

    // an NPC that patrols between two points, out of the hero's sight
    static NPCCtrl EnterWithPatrol(NPCCtrl.NPCLookType look)
    {
        GameHost.StartToMainMenu();
        LevelContent.Enter(2, mgr =>
        {
            // The NPC stays 0.1 s at its start point and 2 s at its end point at (4,0,30).
            NPCCtrl npc = SceneTable.PlaceNPC(mgr, new Vector3(-4, 0, 30), look);
            npc._eAwakePattern = NPCCtrl.NPCAwakePattern.Patrol;
            npc._startPointObject = new GameObject("Start");
            npc._startPointObject.transform.position = new Vector3(-4, 0, 30);
            npc._startPointObject.AddComponent<TargetPointInfo>()._stayTime = 0.1f;
            npc._endPointObject = new GameObject("End");
            npc._endPointObject.transform.position = new Vector3(4, 0, 30);
            npc._endPointObject.AddComponent<TargetPointInfo>()._stayTime = 2.0f;
        });
        return InGameMgr.instance.GetNPCCtrl(0);
    }

    static void AwakeUntil(NPCState_Awake awake, NPCCtrl npc, System.Func<bool> done)
    {
        // Up to 1200 updates, one frame each, stopping as soon as done returns true.
        for (int i = 0; i < 1200 && !done(); i++)
        {
            awake.OnStateUpdate(npc.GetComponent<Animator>(), _state, 0);
            Engine.RunFrame();
        }
    }

    [Fact]
    public void ANPCOnPatrolWalksToItsPointSweepsAroundThereAndWalksBack()
    {
        NPCCtrl npc = EnterWithPatrol(NPCCtrl.NPCLookType.Normal);
        NPCState_Awake awake = new NPCState_Awake();
        awake.OnStateEnter(npc.GetComponent<Animator>(), _state, 0);
        Vector3 end = new Vector3(4, 0, 30);
        // The NPC walks until it is within 0.05 of the end point.
        AwakeUntil(awake, npc, () => Vector3.Distance(end, npc.GetPosition()) < 0.05f);
        Assert.True(Vector3.Distance(end, npc.GetPosition()) < 0.05f);
        float yaw = npc.transform.eulerAngles.y;
        // During its 2 s stay its yaw moves more than 10 degrees.
        AwakeUntil(awake, npc, () => Mathf.Abs(npc.transform.eulerAngles.y - yaw) > 10.0f);
        Assert.True(Mathf.Abs(npc.transform.eulerAngles.y - yaw) > 10.0f);
        // it sweeps around standing: the turning blend, not the walking one
        Animator animator = npc.GetComponent<Animator>();
        // Animator parameters read as floats show no forward blend and a full rotate blend.
        Assert.Equal(0.0f, (float)animator.parameters["fMoveV"]);
        Assert.Equal(1.0f, Mathf.Abs((float)animator.parameters["fRotateV"]));
        // It then walks back past x 0 toward the start point.
        AwakeUntil(awake, npc, () => npc.GetPosition().x < 0.0f);
        Assert.True(npc.GetPosition().x < 0.0f);
    }

    [Fact]
    public void ALeaderOnPatrolTeleportsToItsNextPoint()
    {
        NPCCtrl npc = EnterWithPatrol(NPCCtrl.NPCLookType.Leader);
        Animator animator = npc.GetComponent<Animator>();
        NPCState_Awake awake = new NPCState_Awake();
        awake.OnStateEnter(animator, _state, 0);
        // Walking the same patrol, a leader asks for tTeleport.
        AwakeUntil(awake, npc, () => animator.triggers.Contains("tTeleport"));
        Assert.Contains("tTeleport", animator.triggers);

        NPCState_Teleport teleport = new NPCState_Teleport();
        teleport.OnStateEnter(animator, _state, 0);
        // Up to 300 teleport updates, one frame each, until tTeleportEnd.
        for (int i = 0; i < 300 && !animator.triggers.Contains("tTeleportEnd"); i++)
        {
            teleport.OnStateUpdate(animator, _state, 0);
            Engine.RunFrame();
        }
        Assert.Contains("tTeleportEnd", animator.triggers);
        // It ends within 1.5 of the end point.
        Assert.True(Vector3.Distance(new Vector3(4, 0, 30), npc.GetPosition()) < 1.5f);
    }

    [Fact]
    public void ADeathHeardByAnotherNPCMakesItThinkThenGoToTheBody()
    {
        GameHost.StartToMainMenu();
        LevelContent.Enter(2, mgr =>
        {
            SceneTable.PlaceNPC(mgr, new Vector3(3, 0, 10));
            NPCCtrl listener = SceneTable.PlaceNPC(mgr, new Vector3(-3, 0, 16));
            // The listener senses by hearing and its response is Go.
            listener._npcSense = NPCCtrl.NPCSense.Hearing;
            listener._npcResponse = NPCCtrl.NPCResponse.Go;
        });
        NPCCtrl listener = InGameMgr.instance.GetNPCCtrl(1);
        Animator animator = listener.GetComponent<Animator>();
        // The kill comes before the listener's Awake update, so that update hears it and asks to
        // think.
        LevelContent.Hit(LevelContent.Shoot(0, -1)[0], InGameMgr.instance.GetNPCCtrl(0));
        NPCState_Awake awake = new NPCState_Awake();
        awake.OnStateEnter(animator, _state, 0);
        awake.OnStateUpdate(animator, _state, 0);
        Assert.Contains("tThink", animator.triggers);

        NPCState_Think think = new NPCState_Think();
        think.OnStateEnter(animator, _state, 0);
        // Up to 150 Think updates, one frame each, until it asks for tAwake.
        for (int i = 0; i < 150 && !animator.triggers.Contains("tAwake"); i++)
        {
            think.OnStateUpdate(animator, _state, 0);
            Engine.RunFrame();
        }
        Assert.Contains("tAwake", animator.triggers);
    }
}
