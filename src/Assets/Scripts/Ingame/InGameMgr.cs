/*
 * Runs one in-game session as a Unity component. Awake builds the player, the NPC list, the object
 * pools, the skill states and the ability and item lists, and Start sets up replay, shadow and
 * timing state. Each Update advances the camera, skills, auto-buff cooldowns and effect timers
 * unless the game is paused. It then drives the Ready, Play, Complete, Over and Exit state
 * machine, where it consumes button flags set by the UI and starts scene changes. Other objects
 * reach the manager through the static instance and subscribe to the Notice delegates to hear of
 * score, arrow, pause, speed, skill and result changes, while saves, replay recording, analytics
 * and rewards go to the shared data and plugin managers as states change.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using System.Collections.Generic;
using System.Text;

public class InGameMgr : MonoBehaviour
{
    /// <summary>
    /// Ready lasts one frame in Update before moving to Play. Complete and Over each start a state
    /// timer that fires the matching result notice when it runs out. Exit is entered once a scene
    /// change has been requested, and nothing in Update moves out of it.
    /// </summary>
    public enum InGameState
    {
        Ready,
        Play,
        Complete,
        Over,
        Exit,
    }

    /// <summary>
    /// The negative values match what Awake stores in _currentLevel for the non-story modes: -1 for
    /// Defence and -2 for TargetRange.
    /// </summary>
    public enum InGameMode
    {
        Story = 0,
        Defence = -1,
        TargetRange = -2,
    }

    /// <summary>
    /// Passed to NoticeRefreshNumber. UseArrow forwards its own option with ArrowCount, and the
    /// score and refill paths pass -1.
    /// </summary>
    public enum InGameRefreshNumberType
    {
        ArrowCount = 0,
        ModeScore = 1,
    }

    /// <summary>
    /// Story yields Dead or EmptyArrow, and Defence and TargetRange yield only ModeEnd. Once
    /// IsGameOver reports a cause other than None, later calls return that cause unchanged until
    /// ContinueGame or ContinueArrowUp reset it to None.
    /// </summary>
    public enum GameOverType
    {
        None = 0,
        Dead,
        EmptyArrow,
        ModeEnd,
    }

    /// <summary>
    /// Negative death IDs sit apart from the ordinary non-negative ones. CheckNPCDeadID ignores
    /// NPCs whose death ID is negative, and AddExplosionForce does not damage the player when the
    /// ID is -1.
    /// </summary>
    public enum DeadIDType
    {
        Noraml = 0,
        FirstOrConitnue = -1,
        AllKillItem = -2,
        AutoKillItem = -3,
    }

    /// <summary>
    /// Indexes _skillStateInfo. EndIdx is the count of skills, not a skill, and
    /// PlayerLevelUpInfo.newOpenSkill also uses it as the value for no newly opened skill.
    /// </summary>
    public enum SkillType
    {
        DetailedAngle = 0,
        Penetrate,
        Concentrate,
        MultiShot,
        BentShot,
        EndIdx,
    }

    /// <summary>
    /// AttackNPC acts only on Lightning, which damage-pauses the target for 2 seconds. The other
    /// values pass through without effect.
    /// </summary>
    public enum AttackType
    {
        Kill = 0,
        Lightning,
        Fire,
        Explosion,
    }

    /// <summary>
    /// ChangeBentShotActiveState cycles Off, Left, Right and back to Off. Any value but Off turns
    /// the BentShot skill on through ActiveSkill.
    /// </summary>
    public enum BentShotActiveState
    {
        Off = 0,
        Left,
        Right,
    }

	/// <summary>
	/// Set in the scene. Awake reads it to choose how the lists, pools, arrows and level are
	/// initialised, and most per-frame branches switch on it.
	/// </summary>
	public InGameMode _eInGameMode;

    [HideInInspector] public CameraMgr _cameraMgr;
    private InGameState _eInGameState = InGameState.Ready;
    /// <summary>
    /// Counts down in StateTimer. When it crosses zero, the result notice of the current state
    /// fires once.
    /// </summary>
    private float _eInGameStateTimer = 0;
    /// <summary>
    /// Holds the last speed passed to SetGameSpeedWithoutPC. Concentrate's easing drives it, and it
    /// is also the start value of the next easing.
    /// </summary>
    private float _gameSpeed = 1f;
    /// <summary>
    /// Grace period in in-game seconds before a Story EmptyArrow game over. WaitExplosion spends it
    /// and SetExplosionWaitTime refills it to 3.
    /// </summary>
    private float _explosionWaitTime = 3f;
    private const float _readyTime = 2f;
    /// <summary>
    /// Delay after entering Complete before NoticeGameComplete fires.
    /// </summary>
    private const float _completeTime = 3f;
    /// <summary>
    /// Delay after entering Over before NoticeGameOver fires.
    /// </summary>
    private const float _overTime = 1f;
    /// <summary>
    /// Result of the last record save, passed to the complete and over listeners. It comes from the
    /// Story clear save, from the loaded replay, or from the Defence and TargetRange best-score
    /// saves.
    /// </summary>
    private DataMgr.ClearLevelNewRecordType _newRecordType;
    /// <summary>
    /// While this is true, the exit, restart and next handlers return false without clearing their
    /// flags. The pending click is then acted on in the first frame after the popup flag clears.
    /// </summary>
    private bool _bWitingReview = false;
    private bool _bNowPause = false;
    /// <summary>
    /// These three flags are set by the OnClick handlers and consumed in Update by ExitToMainMenu,
    /// RestartInGame and GoNextLevel. A click therefore takes effect on the next frame, and only in
    /// a state that checks that flag.
    /// </summary>
    private bool _bExitButton = false;
    private bool _bRestartButton = false;
    private bool _bNextButton = false;
    /// <summary>
    /// Latched game-over cause. IsGameOver sets it, and the continue methods reset it to None.
    /// </summary>
    private GameOverType _gameOverType = GameOverType.None;
    /// <summary>
    /// Set by SetWifeDamaged. In Story mode it makes IsGameOver report Dead.
    /// </summary>
    private bool _wifeDamaged = false;
    private BentShotActiveState _bentShotActiveState = BentShotActiveState.Off;

    /// <summary>
    /// Awake replaces this reference, along with the transform and controller below, with the
    /// instantiated skin object when a non-default skin is selected.
    /// </summary>
    private GameObject _playerObject;
	private Transform _playerTr;
    private PlayerCtrl _playerCtrl;
    public GameObject _wifeObject;
    private WifeCtrl _wifeCtrl;
    public GameObject _npcGroup;
    /// <summary>
    /// The NPCs that the game loop works over. Outside Defence, Awake fills it from the children of
    /// _npcGroup. In Defence it starts empty and grows and shrinks through AddNPCCtrlToList and
    /// RemoveNPCCtrlInList.
    /// </summary>
    private List<NPCCtrl> _npcCtrlList;
    public GameObject _npcExplosionPrefab;
    /// <summary>
    /// Awake creates this pool and the resurrection pool only when their counts are above zero,
    /// with five objects each in Defence. Otherwise they stay null.
    /// </summary>
    private MyObjectPool _npcExplosionPool = null;
    public GameObject _npcResurrectionCirclePrefab;
    private MyObjectPool _npcResurrectionCirclePool = null;
    public GameObject _lightObject;
    private Light _lightCtrl;

    public GameObject _playerSkinList;
    private PCSkinListMgr _playerSkinListMgr;

    /// <summary>
    /// All three arrays are indexed by SpecialEffectType cast to int, so a prefab, its instance and
    /// its cached particle system share one slot.
    /// </summary>
    public GameObject[] _specialEffectPrefabArr = new GameObject[13];
    private GameObject[] _specialEffectObjectArr = new GameObject[13];
    private ParticleSystem[] _specialEffectObjectParticle = new ParticleSystem[13];

    /// <summary>
    /// Arrows still held. A negative count passed to UseArrow adds arrows, and IsArrowEmpty treats
    /// zero or less as empty.
    /// </summary>
    private SInt _haveArrowCount = new SInt(0);
    /// <summary>
    /// Arrows in flight, raised by AddLiveArrow and lowered by DistroyLiveArrow. Story and
    /// TargetRange game over wait until this reaches zero.
    /// </summary>
    private int _liveArrowCount = 0;
    /// <summary>
    /// In-game seconds spent in the Play state, reset when Play is entered. Replay playback, the
    /// TargetRange time limit, the saved clear time and the replay timestamps all read it.
    /// </summary>
    private SFloat _playTime = new SFloat(0f); 
    /// <summary>
    /// _continued starts equal to _continuePossibleID, and UseContinue sets it to _continueUsedID.
    /// PossibleContinue and IsUsedContinue test it by equality against these two values.
    /// </summary>
    private SInt _continuePossibleID;
    private SInt _continueUsedID;
    private SInt _continued;
    /// <summary>
    /// Gold continues bought in this session. It is the exponent in GetContinueGold, and
    /// PossibleGoldContinue caps it.
    /// </summary>
    private SInt _goldContinued;
    /// <summary>
    /// Reused buffer for analytics event names. Each request empties it before formatting.
    /// </summary>
    private StringBuilder _analyticsString = new StringBuilder();
    /// <summary>
    /// Read once in Start. When it is true, input comes from recorded data and the run is not saved
    /// as a new clear.
    /// </summary>
    private bool _nowReplay;
    /// <summary>
    /// Index of the next recorded replay entry. UpdateReplay advances it.
    /// </summary>
    private int _replayDataIdx;

    /// <summary>
    /// The Story level index from the data manager, or the negative mode value in the other modes.
    /// </summary>
    private int _currentLevel;
    /// <summary>
    /// Story best arrows and time, read in Awake before this run can overwrite them, so the result
    /// can be compared with them.
    /// </summary>
    private BeforeLevelBestScore _beforeBestRecord;
    /// <summary>
    /// The last cleared level as it stood before this session.
    /// </summary>
    private int _beforeLastClearLevel;

    /// <summary>
    /// Score for Defence and TargetRange, raised through AddModeScore.
    /// </summary>
    private SInt _modeScore = new SInt(0);
    /// <summary>
    /// Best score before this run. Defence reads it in Start and TargetRange on entering Over, and
    /// ResetModeBeforeBesetScoreContinue can replace it.
    /// </summary>
    private int _modeBeforBestScore;
    /// <summary>
    /// Only TargetRange sets this, to 40 seconds. In the other modes it stays zero.
    /// </summary>
    private float _modeTimeLimit;

    /// <summary>
    /// Level and exp captured in Awake, plus the exp that CalculateExp adds. The level-up display
    /// reads these.
    /// </summary>
    private PlayerLevelUpInfo _playerLevelUpInfo;

    /// <summary>
    /// Filled by CheckNewStarReward when a Story clear earns new star gold.
    /// </summary>
    public StarRewardInfo _currentStarRewardInfo;

    /// <summary>
    /// Built once in Awake by CreatInGameAbilityNItemInfo. Buff entries are passive, auto entries
    /// fire by count or by cooldown, and the use list backs three manual slots.
    /// </summary>
    private DataMgr.InGameAbilityNItemInfo[] _currentBufList;
    private DataMgr.InGameAbilityNItemInfo[] _currentAutoBufList;
    private DataMgr.InGameAbilityNItemInfo[] _currentUseAbilityNItemList;

    /// <summary>
    /// One entry per SkillType, indexed by its int value.
    /// </summary>
    private SkillStateInfo[] _skillStateInfo = new SkillStateInfo[(int)SkillType.EndIdx];

    /// <summary>
    /// Remaining active time and option value per SpecialEffectType index. An effect counts as on
    /// while its activeTime is above zero.
    /// </summary>
    private SpecialEffectActiveInfo[] _specialEffectActiveInfo = new SpecialEffectActiveInfo[13];

    /// <summary>
    /// InitSpecialEffect sets these only when the matching effect is in the current lists.
    /// Otherwise they stay null, and the charge and lightning paths check for that.
    /// </summary>
    private DeathJemCtrl _deathJemCtrl;
    private LightningJemMgr _lightningJemMgr;

    /// <summary>
    /// Multicast notice delegates. Subscribers attach through the Add methods below.
    /// </summary>
    private NoticeGameComplete _NoticeGameComplete;
    private NoticeGameOver _NoticeGameOver;
    private NoticeRefreshNumber _NoticeRefreshNumber;
    private NoticePause _NoticePause;
    private NoticeChangeGameSpeed _NoticeChangeGameSpeed;
    private NoticeSkillActive _NoticeSkillActive;
    private NoticeAutoBufUse _NoticeAutoBufUse;
    private NoticeAbillityInfoChange _NoticeAbillityInfoChange;
    private NoticeCreateGoldEffect _NoticeCreateGoldEffect;

    public delegate void NoticeGameComplete(DataMgr.ClearLevelNewRecordType newRecordType);
    public delegate void NoticeGameOver(GameOverType gameOverType);
    public delegate void NoticeRefreshNumber(InGameRefreshNumberType numberType, int option);
    public delegate void NoticePause(bool pause);
    public delegate void NoticeChangeGameSpeed(float speed);
    public delegate void NoticeSkillActive(SkillType skillType, bool active);
    public delegate void NoticeAutoBufUse(int idx, SpecialEffectUseType useType);
    public delegate void NoticeAbillityInfoChange(SpecialEffectUseType useType, int idx, float value);
    public delegate void NoticeCreateGoldEffect(Vector3 screenPos, int gold);

    /// <summary>
    /// Analytics event name formats. {0} receives the 1-based level number, _currentLevel + 1.
    /// </summary>
    private static string _analyticsFail = "LevelFail_{0}";
    private static string _analyticsFirstClear = "LevelFirstClear_{0}";
    private static string _analyticsClear = "LevelClear_{0}";

    private static string _analyticsFail_Easy = "Easy_LevelFail_{0}";
    private static string _analyticsFirstClear_Easy = "Easy_LevelFirstClear_{0}";
    private static string _analyticsClear_Easy = "Easy_LevelClear_{0}";

    /// <summary>
    /// Scratch entry for MatchUpNPCResurrection. npcID holds the index in _npcCtrlList, not the
    /// NPC's own ID, and postion is the x and z ground position.
    /// </summary>
    private struct NPCPosInfo
    {
        public int npcID;
        public Vector2 postion;
        public bool active;
    }

    /// <summary>
    /// reward stays -1 when no new star gold was paid. The two first-star fields hold the star
    /// counts that had already been paid before this clear.
    /// </summary>
    public struct StarRewardInfo
    {
        public int reward; //0 = easy, 1 = hard
        public int easyFirstStar;
        public int hardFirstStar;
        public SInt goldCount;

        /// <summary>
        /// Leaves goldCount as it is. CheckNewStarReward sets goldCount whenever it sets reward.
        /// </summary>
        public void Init()
        {
            this.reward = -1;
            this.easyFirstStar = -1;
            this.hardFirstStar = -1;
        }

        public int GetGoldSum()
        {
            return 0;
        }
    }

    public struct BeforeLevelBestScore
    {
        public int useArrow;
        public float clearTime;
    }

    public struct PlayerLevelUpInfo
    {
        public int beforeLevel;
        public int beforeExp;
        public int addExp;
        public int newOpenSkill;
        public bool newSelectSkill;
    }

    /// <summary>
    /// delayEffectInfo eases the game speed in and out for Concentrate. activeTime counts down
    /// while the skill is on and coolTime while it is off, both using GetInGameDeltaTime(true).
    /// </summary>
    public struct SkillStateInfo
    {
        public MyUtil.ChangeValueWithTimeRatioInfo delayEffectInfo;
        public bool active;
        public float activeTime;
        public float coolTime;
    }

    public struct SpecialEffectActiveInfo
    {
        public float activeTime;
        public float option;
    }

    /// <summary>
    /// Assigned in Awake, so the most recently woken InGameMgr is the one that other objects reach.
    /// </summary>
    public static InGameMgr instance;

	void Awake () 
    {
        instance = this;

        // An exception while building the ability and item lists is only logged. Awake then
        // carries on with the rest of its setup.
        try
        {
            if (this._eInGameMode == InGameMode.Defence)
            {
                this.CreatInGameAbilityNItemInfo(ref this._currentBufList, ref this._currentAutoBufList, ref this._currentUseAbilityNItemList);
            }
            else
            {
                // Outside Defence, the lists are built with zero abilities and zero items. That
                // leaves empty buff and auto arrays and three empty use slots.
                this.CreatInGameAbilityNItemInfo(ref this._currentBufList, ref this._currentAutoBufList, ref this._currentUseAbilityNItemList, false);
            }
        }
        catch
        {
            Debug.Log("Err ingameMgr Awake");
        }
        

        for (int i = 0; i < this._specialEffectActiveInfo.Length; ++i)
        {
            // Every effect starts inactive, so GetSpecialEffectActive returns false until
            // ActiveSpecialEffect runs.
            this._specialEffectActiveInfo[i].activeTime = 0;
            this._specialEffectActiveInfo[i].option = 0;
        }

        this._continuePossibleID.SetValue(315);
        this._continueUsedID.SetValue(444);
        // Starts at the possible value, so PossibleContinue can succeed until UseContinue switches
        // it.
        this._continued.SetValue(this._continuePossibleID.GetValue());
        this._goldContinued.SetValue(0);

        this._npcCtrlList = new List<NPCCtrl>();
        // Needs scene objects named Main Camera and DefaultDirectionalLight, because
        // GameObject.Find returns null when a name is missing.
        this._cameraMgr = new CameraMgr(GameObject.Find("Main Camera").GetComponent<Camera>(), GameObject.Find("DefaultDirectionalLight").GetComponent<Light>()); 

        #region Find Component
        //Skill State Init
        for (int i = 0; i < _skillStateInfo.Length; ++i)
        {
            // No easing runs at the start, so UpdateSkillState leaves the game speed alone until
            // Concentrate is triggered.
            this._skillStateInfo[i].delayEffectInfo._isChanging = false;

            SkillType skillType = (SkillType)i;
            // Only MultiShot and Penetrate start from their saved enable flag. The other skills
            // start off and are switched on during play.
            if (skillType == SkillType.MultiShot || skillType == SkillType.Penetrate)
            {
                this._skillStateInfo[i].active = DataMgr.Instance.GetSkillEnable(skillType);
            }
            else
            {
                this._skillStateInfo[i].active = false;
            }
            this._skillStateInfo[i].activeTime = 0;
            this._skillStateInfo[i].coolTime = 0;
        }

        this._playerSkinListMgr = this._playerSkinList.GetComponent<PCSkinListMgr>();
        // The scene must contain an object named Player that carries a PlayerCtrl.
        this._playerObject = GameObject.Find("Player");
		this._playerTr = this._playerObject.GetComponent<Transform> ();
        this._playerCtrl = this._playerObject.GetComponent<PlayerCtrl>();

        // A replay uses the skin stored with it, so playback shows the recorded character.
        int selectSkin = DataMgr.Instance.GetSelectedSkin();
        if (DataMgr.Instance._replayDataMgr.NowReplaying())
        {
            selectSkin = DataMgr.Instance._replayDataMgr.SkinIdx();
        }

        // Skin 0 keeps the scene's own player. Any other skin is instantiated under the same
        // parent at the hide position, with the old rotation and scale, and takes over the
        // original's anchor transforms. The original is deactivated and every later reference
        // points to the new object.
        if (selectSkin != 0)
        {
            GameObject pc = GameObject.Instantiate(_playerSkinListMgr.GetInGamePCSkinPrefab(selectSkin), this._playerObject.transform.parent);
            
            pc.transform.position = this._playerCtrl._hidePosition.transform.position;
            pc.transform.rotation = this._playerTr.rotation;
            pc.transform.localScale = this._playerTr.localScale;

            PlayerCtrl npcPCCtrl = pc.GetComponent<PlayerCtrl>();
            npcPCCtrl._hidePosition = this._playerCtrl._hidePosition;
            npcPCCtrl._firePosition = this._playerCtrl._firePosition;
            npcPCCtrl._outPosition = this._playerCtrl._outPosition;
            this._playerObject.SetActive(false);

            this._playerObject = pc;
            this._playerTr = pc.transform;
            this._playerCtrl = npcPCCtrl;
        }

        this._wifeDamaged = false;
        if (this._wifeObject != null)
        {
            this._wifeCtrl = this._wifeObject.GetComponent<WifeCtrl>();
        }
        else
        {
            this._wifeCtrl = null;
        }
        // In Defence the pools get a fixed five objects each and the NPC list is left empty here.
        // In the other modes every child NPC is listed and counted, so each exploding or
        // resurrecting NPC has one pooled object.
        NPCCtrl[] NPCCtrls = this._npcGroup.GetComponentsInChildren<NPCCtrl>();
        int explosionCount = 0;
        int resurrectionCount = 0;
        if (this._eInGameMode == InGameMode.Defence)
        {
            explosionCount = 5;
            resurrectionCount = 5;
        }
        else
        {
            for (int i = 0; i < NPCCtrls.Length; ++i)
            {
                this._npcCtrlList.Add(NPCCtrls[i]);
                if (NPCCtrls[i]._npcDeadEffect == NPCCtrl.NPCDeadEffect.Explosion)
                {
                    ++explosionCount;
                }
                if (NPCCtrls[i]._npcResponse == NPCCtrl.NPCResponse.Resurrection)
                {
                    ++resurrectionCount;
                }
            }
        }

        if (explosionCount > 0)
        {
            this._npcExplosionPool = new MyObjectPool(this._npcExplosionPrefab, explosionCount, this.transform);
        }
        if (resurrectionCount > 0)
        {
            this._npcResurrectionCirclePool = new MyObjectPool(this._npcResurrectionCirclePrefab, resurrectionCount, this.transform);
        }

        #endregion

        #region Init Mode
        // Story starts with the level's maximum arrows. Defence starts with the configured
        // first-arrow count. TargetRange starts with 30 arrows and a 40-second limit.
        switch (this._eInGameMode)
        {
            case InGameMode.Story:
                
                this._currentLevel = DataMgr.Instance.GetCurrentLevel();
                // The maximum depends on the level and the difficulty, or on the replay's recorded
                // difficulty while replaying.
                this._haveArrowCount.SetValue(this.GetMaxArrowCount());
                this._beforeBestRecord.useArrow = DataMgr.Instance.GetUseArrow(this._currentLevel, DataMgr.Instance.GetCurrentDifficulty());
                this._beforeBestRecord.clearTime = DataMgr.Instance.GetClearTime(this._currentLevel, DataMgr.Instance.GetCurrentDifficulty());
                break;
            case InGameMode.Defence:
                this._currentLevel = -1;
                this._haveArrowCount.SetValue(DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.Defence_firstArrow));
                this._modeScore.SetValue(0);
                break;
            case InGameMode.TargetRange:
                this._currentLevel = -2;
                this._haveArrowCount.SetValue(30);
                this._modeTimeLimit = 40f;
                break;
        }

        this._liveArrowCount = 0;

        // Captured before any exp is added, so CalculateExp can compare the result against the old
        // level.
        this._playerLevelUpInfo.beforeLevel = DataMgr.Instance.GetPCLevel();
        this._playerLevelUpInfo.beforeExp = DataMgr.Instance.GetPCExp();
        this._playerLevelUpInfo.addExp = 0;

        this._lightCtrl = this._lightObject.GetComponent<Light>();
        #endregion 

        this._beforeLastClearLevel = DataMgr.Instance.GetLastClearLevel();

        // reward -1 marks that no star gold has been paid in this session.
        this._currentStarRewardInfo.Init();

		this._eInGameStateTimer = 0;

        // Runs last because it reads the ability lists and the player transform, and the transform
        // may have just been swapped for a skin.
        this.InitSpecialEffect();
    }
	/// <summary>
	/// Runs after every Awake, so the replay flag and the NPC IDs are in place before the first
	/// Update.
	/// </summary>
	void Start ()
	{
        this._nowReplay = DataMgr.Instance._replayDataMgr.NowReplaying();
        if (this._nowReplay)
        {
            this._replayDataIdx = 0;
        }

        if (this._eInGameMode == InGameMode.Story)
        {
            // Story NPC IDs are their list positions, so GetNPCCtrl(id) and the list index agree
            // as long as the list is unchanged.
            for (int i = 0; i < this._npcCtrlList.Count; ++i )
            {
                this._npcCtrlList[i].SetID(i);
            }
        }
        else if (this._eInGameMode == InGameMode.Defence)
        {
            // Best Defence score for the current difficulty, kept so the result can show whether
            // this run beat it.
            this._modeBeforBestScore = DataMgr.Instance.GetDefenceLevelScore(DataMgr.Instance.GetDefenceDifficulty());
        }

        // Needs the light, the NPC list and the wife reference that Awake filled.
        this.SetShadowOption();

		SetWaitingReviewPopup(false);
        MyTime.Instance.RestMyTime();

        this._playTime.SetValue(0f);        
        DataMgr.Instance.AddInGamePlayCount();
        this.PlayBGM();
	}

    /// <summary>
    /// Builds the three lists in two passes. The first pass counts skin abilities and equipped
    /// items by use type to size the buff and auto arrays, and the second pass fills them. An item
    /// counts only when its slot holds an index above -1 and its owned count sum is positive. When
    /// isDefence is false, both source counts are zeroed. When it is true, the selected items are
    /// marked used at the end.
    /// </summary>
    public void CreatInGameAbilityNItemInfo(ref DataMgr.InGameAbilityNItemInfo[] bufList, ref DataMgr.InGameAbilityNItemInfo[] autoList, ref DataMgr.InGameAbilityNItemInfo[] useList, bool isDefence = true)
    {
        int abilityCount = DataMgr.Instance.GetSkinAbilityCount(DataMgr.Instance.GetSelectedSkin());
        int itemSlotCount = DataMgr.Instance.GetItemSlotCount();

        if (!isDefence)
        {
            abilityCount = 0;
            itemSlotCount = 0;
        }

        int bufCount = 0;
        int autoCount = 0;
        int useCount = 0;
        // The first pass only counts, so the arrays can be sized exactly.
        for (int i = 0; i < abilityCount; ++i)
        {
            switch (DataMgr.Instance.GetAbilityUseType(DataMgr.Instance.GetSkinAbility(DataMgr.Instance.GetSelectedSkin(), i)))
            {
                case SpecialEffectUseType.Buf:
                    ++bufCount;
                    break;
                case SpecialEffectUseType.Auto:
                case SpecialEffectUseType.Auto_CoolTime:
                    ++autoCount;
                    break;
                case SpecialEffectUseType.Use:
                case SpecialEffectUseType.ChargingUse:
                    ++useCount;
                    break;
            }
        }

        for (int i = 0; i < itemSlotCount; ++i)
        {
            if (DataMgr.Instance.GetItemSlotInfo(i) > -1 && PluginMgr.Instance.GetItemCountSum(DataMgr.Instance.GetItemSlotInfo(i)) > 0)
            {
                switch (DataMgr.Instance.GetItemUseType(DataMgr.Instance.GetItemSlotInfo(i)))
                {
                    case SpecialEffectUseType.Buf:
                        ++bufCount;
                        break;
                    case SpecialEffectUseType.Auto:
                    case SpecialEffectUseType.Auto_CoolTime:
                        ++autoCount;
                        break;
                    case SpecialEffectUseType.Use:
                    case SpecialEffectUseType.ChargingUse:
                        ++useCount;
                        break;
                }
            }
        }
        
        bufList = new DataMgr.InGameAbilityNItemInfo[bufCount];
        autoList = new DataMgr.InGameAbilityNItemInfo[autoCount];
        // The use list always has three slots, unlike the sized buff and auto arrays. A slot left
        // unfilled keeps table index -1, which the lookups below test for.
        useList = new DataMgr.InGameAbilityNItemInfo[3];

        for (int i = 0; i < useList.Length; ++i)
        {
            useList[i].buttonType = AbilityNItemButtonCtrl.ButtonType.Ability;
            useList[i].abilityTableIdx.SetValue(-1);
            useList[i].count.SetValue(0);
            useList[i].chargeMax.SetValue(0);
            useList[i].coolTime.SetValue(0);
            useList[i].currentCoolTime = 0;
        }

        // The counters restart from zero and become fill positions for the second pass.
        bufCount = 0;
        autoCount = 0;
        useCount = 0;
        for (int i = 0; i < abilityCount; ++i)
        {
            switch (DataMgr.Instance.GetAbilityUseType(DataMgr.Instance.GetSkinAbility(DataMgr.Instance.GetSelectedSkin(), i)))
            {
                case SpecialEffectUseType.Buf:
                    bufList[bufCount].buttonType = AbilityNItemButtonCtrl.ButtonType.Ability;
                    bufList[bufCount].abilityTableIdx.SetValue(DataMgr.Instance.GetSkinAbility(DataMgr.Instance.GetSelectedSkin(), i));
                    bufList[bufCount].count.SetValue(DataMgr.Instance.GetAbilityCount(bufList[bufCount].abilityTableIdx.GetValue()));
                    ++bufCount;
                    break;
                case SpecialEffectUseType.Auto:
                    autoList[autoCount].buttonType = AbilityNItemButtonCtrl.ButtonType.Ability;
                    autoList[autoCount].abilityTableIdx.SetValue(DataMgr.Instance.GetSkinAbility(DataMgr.Instance.GetSelectedSkin(), i));
                    autoList[autoCount].count.SetValue(DataMgr.Instance.GetAbilityCount(autoList[autoCount].abilityTableIdx.GetValue()));
                    autoList[autoCount].coolTime.SetValue(0);
                    autoList[autoCount].currentCoolTime = 0;
                    ++autoCount;
                    break;
                // Cooldown autos keep count 0 and take their cooldown from the ability table.
                // Plain Auto entries keep cooldown 0 and use count instead.
                case SpecialEffectUseType.Auto_CoolTime:
                    autoList[autoCount].buttonType = AbilityNItemButtonCtrl.ButtonType.Ability;
                    autoList[autoCount].abilityTableIdx.SetValue(DataMgr.Instance.GetSkinAbility(DataMgr.Instance.GetSelectedSkin(), i));
                    autoList[autoCount].count.SetValue(0);
                    autoList[autoCount].coolTime.SetValue(DataMgr.Instance.GetAbilityCoolTime(autoList[autoCount].abilityTableIdx.GetValue()));
                    autoList[autoCount].currentCoolTime = 0;
                    ++autoCount;
                    break;
                case SpecialEffectUseType.Use:
                    useList[useCount].buttonType = AbilityNItemButtonCtrl.ButtonType.Ability;
                    useList[useCount].abilityTableIdx.SetValue(DataMgr.Instance.GetSkinAbility(DataMgr.Instance.GetSelectedSkin(), i));
                    useList[useCount].count.SetValue(DataMgr.Instance.GetAbilityCount(useList[useCount].abilityTableIdx.GetValue()));
                    useList[useCount].chargeMax.SetValue(0);
                    ++useCount;
                    break;
                // Charging entries start with zero charge and store the charge they need in
                // chargeMax, taken from the ability's first value.
                case SpecialEffectUseType.ChargingUse:
                    useList[useCount].buttonType = AbilityNItemButtonCtrl.ButtonType.Ability;
                    useList[useCount].abilityTableIdx.SetValue(DataMgr.Instance.GetSkinAbility(DataMgr.Instance.GetSelectedSkin(), i));
                    useList[useCount].count.SetValue(0);
                    useList[useCount].chargeMax.SetValue(DataMgr.Instance.GetAbilityValue1(useList[useCount].abilityTableIdx.GetValue()));
                    ++useCount;
                    break;
            }
        }

        // When no ability took a use slot, items start at slot 1 and slot 0 stays empty. For
        // example, no use abilities and one Use item give the slots [-1, item, -1].
        if (useCount == 0)
        {
            useCount = 1;
        }

        // Item entries take their ability index, count, cooldown and charge from the item table
        // instead of the ability table.
        for (int i = 0; i < itemSlotCount; ++i)
        {
            if (DataMgr.Instance.GetItemSlotInfo(i) > -1 && PluginMgr.Instance.GetItemCountSum(DataMgr.Instance.GetItemSlotInfo(i)) > 0)
            {
                int itemTableIdx = DataMgr.Instance.GetItemSlotInfo(i);
                switch (DataMgr.Instance.GetItemUseType(DataMgr.Instance.GetItemSlotInfo(i)))
                {
                    case SpecialEffectUseType.Buf:
                        bufList[bufCount].buttonType = AbilityNItemButtonCtrl.ButtonType.Item;
                        bufList[bufCount].abilityTableIdx.SetValue(DataMgr.Instance.GetItemAbilityIdx(itemTableIdx));
                        bufList[bufCount].count.SetValue(DataMgr.Instance.GetItemInfoCount(itemTableIdx));
                        ++bufCount;
                        break;
                    case SpecialEffectUseType.Auto:
                        autoList[autoCount].buttonType = AbilityNItemButtonCtrl.ButtonType.Item;
                        autoList[autoCount].abilityTableIdx.SetValue(DataMgr.Instance.GetItemAbilityIdx(itemTableIdx));
                        autoList[autoCount].count.SetValue(DataMgr.Instance.GetItemInfoCount(itemTableIdx));
                        autoList[autoCount].coolTime.SetValue(0);
                        autoList[autoCount].currentCoolTime = 0;
                        ++autoCount;
                        break;
                    case SpecialEffectUseType.Auto_CoolTime:
                        autoList[autoCount].buttonType = AbilityNItemButtonCtrl.ButtonType.Item;
                        autoList[autoCount].abilityTableIdx.SetValue(DataMgr.Instance.GetItemAbilityIdx(itemTableIdx));
                        autoList[autoCount].count.SetValue(0);
                        autoList[autoCount].coolTime.SetValue(DataMgr.Instance.GetItemInfoCoolTime(itemTableIdx));
                        autoList[autoCount].currentCoolTime = 0;
                        ++autoCount;
                        break;
                    case SpecialEffectUseType.Use:
                        useList[useCount].buttonType = AbilityNItemButtonCtrl.ButtonType.Item;
                        useList[useCount].abilityTableIdx.SetValue(DataMgr.Instance.GetItemAbilityIdx(itemTableIdx));
                        useList[useCount].count.SetValue(DataMgr.Instance.GetItemInfoCount(itemTableIdx));
                        useList[useCount].chargeMax.SetValue(0);
                        ++useCount;
                        break;
                    case SpecialEffectUseType.ChargingUse:
                        useList[useCount].buttonType = AbilityNItemButtonCtrl.ButtonType.Item;
                        useList[useCount].abilityTableIdx.SetValue(DataMgr.Instance.GetItemAbilityIdx(itemTableIdx));
                        useList[useCount].count.SetValue(0);
                        useList[useCount].chargeMax.SetValue(DataMgr.Instance.GetItemInfoValue1(itemTableIdx));
                        ++useCount;
                        break;
                }
            }
        }

        if (isDefence)
        {
            // Only in Defence are the selected items consumed, and only after the lists are built.
            PluginMgr.Instance.UseSelectedItems();
        }
    }

    /// <summary>
    /// Creates one object for each effect type that appears in the current lists and has a prefab.
    /// Each object is placed at the player's x and z and keeps the prefab's own height.
    /// </summary>
    public void InitSpecialEffect()
    {
        for (int i = 0; i < this._specialEffectPrefabArr.Length; ++i)
        {
            if (this.GetSpecialEffectCurrentGame((SpecialEffectType)i) && this._specialEffectPrefabArr[i] != null)
            {
                this._specialEffectObjectArr[i] = Instantiate(this._specialEffectPrefabArr[i]);
                this._specialEffectObjectArr[i].transform.position = new Vector3(this._playerTr.position.x, this._specialEffectObjectArr[i].transform.position.y, this._playerTr.position.z);

                switch ((SpecialEffectType)i)
                {
                    // The lightning manager is set up only when a use slot carries this effect. It
                    // is given the ability's count and its second and first values.
                    case SpecialEffectType.LightningJemArrow:
                        int lightningJemTableIdx = this.GetCurrentUseAbilityNItemTableIdx(SpecialEffectType.LightningJemArrow);
                        if (lightningJemTableIdx >= 0)
                        {
                            this._lightningJemMgr = this._specialEffectObjectArr[i].GetComponent<LightningJemMgr>();
                            this._lightningJemMgr.Init(DataMgr.Instance.GetAbilityCount(lightningJemTableIdx),
                                DataMgr.Instance.GetAbilityValue2(lightningJemTableIdx),
                                DataMgr.Instance.GetAbilityValue1(lightningJemTableIdx));
                            this._specialEffectObjectArr[i].SetActive(true);
                        }
                        break;
                    case SpecialEffectType.AllKill:
                        this._deathJemCtrl = this._specialEffectObjectArr[i].GetComponent<DeathJemCtrl>();
                        this._specialEffectObjectArr[i].SetActive(true);
                        break;
                    // Plain effects start hidden, with their particle system cached so
                    // StartSpecialEffect can restart it.
                    default:
                        this._specialEffectObjectParticle[i] = this._specialEffectObjectArr[i].GetComponent<ParticleSystem>();
                        this._specialEffectObjectArr[i].SetActive(false);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Does nothing for an effect type that InitSpecialEffect did not create.
    /// </summary>
    public void StartSpecialEffect(SpecialEffectType effectType)
    {
        int idx = (int)effectType;
        if (this._specialEffectObjectArr[idx] != null)
        {
            switch(effectType)
            {
                case SpecialEffectType.LightningJemArrow:
                    // Each lightning activation hands the player the next gem object from the
                    // manager.
                    this._playerCtrl.AddLightningJem(this._lightningJemMgr.GetNextJemObject(true));
                    break;
                case SpecialEffectType.AllKill:
                    this._deathJemCtrl.StartExplosion();
                    break;
                // Clearing and rewinding before Play restarts the particles from their first
                // frame, even when the previous run had not finished.
                default:
                    
                    this._specialEffectObjectArr[idx].SetActive(true);

                    if (this._specialEffectObjectParticle[idx] != null)
                    {
                        this._specialEffectObjectParticle[idx].Clear();
                        this._specialEffectObjectParticle[idx].time = 0;
                    
                        this._specialEffectObjectParticle[idx].Play();
                    }
                    
                    break;
            }
        }
    }

    /// <summary>
    /// LightningJemArrow does nothing here, and AllKill ends its explosion. AutoAim restores the
    /// white trajectory line that ActiveSpecialEffect coloured. Any other effect has its object
    /// hidden.
    /// </summary>
    public void EndSpecialEffect(SpecialEffectType effectType)
    {
        int idx = (int)effectType;
        if (this._specialEffectObjectArr[idx] != null)
        {
            switch(effectType)
            {
                case SpecialEffectType.LightningJemArrow:
                    
                    break;
                case SpecialEffectType.AllKill:
                    this._deathJemCtrl.EndExplosion();
                    break;
                case SpecialEffectType.AutoAim:
                    this._playerCtrl.SetTrajectoryLineColor(Color.white);
                    break;
                default:
                    this._specialEffectObjectArr[idx].SetActive(false);
                    break;
            }
        }
    }

    public void DestroyLightningJem(int idx)
    {
        if (this._lightningJemMgr != null)
        {
            this._lightningJemMgr.DestroyJemObject(idx);
        }
    }

    /// <summary>
    /// True when any buff, any auto entry or any filled use slot maps to this effect type in the
    /// ability table.
    /// </summary>
    public bool GetSpecialEffectCurrentGame(SpecialEffectType effectType)
    {
        for (int i = 0; i < this._currentBufList.Length; ++i)
        {
            if (DataMgr.Instance.GetAbilityEffecType(this._currentBufList[i].abilityTableIdx.GetValue()) == effectType)
            {
                return true;
            }
        }

        for (int i = 0; i < this._currentAutoBufList.Length; ++i)
        {
            if (DataMgr.Instance.GetAbilityEffecType(this._currentAutoBufList[i].abilityTableIdx.GetValue()) == effectType)
            {
                return true;
            }
        }

        for (int i = 0; i < this._currentUseAbilityNItemList.Length; ++i)
        {
            if (this._currentUseAbilityNItemList[i].abilityTableIdx.GetValue() != -1 && DataMgr.Instance.GetAbilityEffecType(this._currentUseAbilityNItemList[i].abilityTableIdx.GetValue()) == effectType)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Index of the first passive buff with this effect type, or -1 when there is none.
    /// </summary>
    public int GetSpecialEffectBufEnableIdx(SpecialEffectType effectType)
    {
        for (int i = 0; i < this._currentBufList.Length; ++i)
        {
            if (DataMgr.Instance.GetAbilityEffecType(this._currentBufList[i].abilityTableIdx.GetValue()) == effectType)
            {
                return i;
            }
        }

        return -1;
    }

    public bool GetSpecialEffectBufEnable(SpecialEffectType effectType)
    {
        for (int i = 0; i < this._currentBufList.Length; ++i)
        {
            if (DataMgr.Instance.GetAbilityEffecType(this._currentBufList[i].abilityTableIdx.GetValue()) == effectType)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds up the first value of every buff with this effect, so two sources of the same kind
    /// stack. For example, values 10 and 5 give 15, and no match gives 0.
    /// </summary>
    public int GetSpecialEffectBufValue(SpecialEffectType effectType)
    {
        int sum = 0;
        for (int i = 0; i < this._currentBufList.Length; ++i)
        {
            if (DataMgr.Instance.GetAbilityEffecType(this._currentBufList[i].abilityTableIdx.GetValue()) == effectType)
            {
                sum += DataMgr.Instance.GetAbilityValue1(this._currentBufList[i].abilityTableIdx.GetValue());
            }
        }

        return sum;
    }

    /// <summary>
    /// Counts down only the entries that are still cooling and sends the UI the remaining fraction
    /// each frame. For example, a cooldown of 10 with 4 left gives 0.4. It reports 0 on the frame
    /// the cooldown runs out and sends nothing for that entry afterwards.
    /// </summary>
    public void UpdateAutoBufCoolTime()
    {
        for (int i = 0; i < this._currentAutoBufList.Length; ++i)
        {
            if (this._currentAutoBufList[i].currentCoolTime > 0)
            {
                this._currentAutoBufList[i].currentCoolTime -= this.GetInGameDeltaTime();
                if (this._currentAutoBufList[i].currentCoolTime < 0)
                {
                    this._currentAutoBufList[i].currentCoolTime = 0;
                }

                float ratio = this._currentAutoBufList[i].currentCoolTime / this._currentAutoBufList[i].coolTime.GetValue();

                this._NoticeAbillityInfoChange(SpecialEffectUseType.Auto_CoolTime, i, ratio);
            }
        }
    }

    public void AddNoticeAutoBufUse(NoticeAutoBufUse func)
    {
        this._NoticeAutoBufUse += func;
    }

    public void AddNoticeAbillityInfoChange(NoticeAbillityInfoChange func)
    {
        this._NoticeAbillityInfoChange += func;
    }

    public void AddNoticeCreateGoldEffect(NoticeCreateGoldEffect func)
    {
        this._NoticeCreateGoldEffect += func;
    }

    /// <summary>
    /// Returns the first ready auto entry for this effect, or -1 when none is ready. A counted Auto
    /// entry needs a count above zero, and a cooldown entry needs its cooldown at zero or below.
    /// </summary>
    public int GetSpecialEffectAutoBufEnable(SpecialEffectType effectType)
    {
        for (int i = 0; i < this._currentAutoBufList.Length; ++i)
        {
            int abilityIdx = this._currentAutoBufList[i].abilityTableIdx.GetValue();
            if (DataMgr.Instance.GetAbilityEffecType(abilityIdx) == effectType)
            {
                if (DataMgr.Instance.GetAbilityUseType(abilityIdx) == SpecialEffectUseType.Auto)
                {
                    if (this._currentAutoBufList[i].count.GetValue() > 0)
                    {
                        return i;
                    }
                }
                else
                {
                    if (this._currentAutoBufList[i].currentCoolTime <= 0)
                    {
                        return i; //get idx
                    }
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Spends a count or starts the cooldown, then starts the effect for its table time with option
    /// 0, plays its sound and notifies the UI. Nothing happens when the entry is not ready.
    /// </summary>
    public void UseAutoBuf(int idx, bool inProcess = false)
    {
        int abilityIdx = this._currentAutoBufList[idx].abilityTableIdx.GetValue();

        bool use = false;

        SpecialEffectUseType useType = DataMgr.Instance.GetAbilityUseType(abilityIdx); 
        if (useType == SpecialEffectUseType.Auto)
        {
            if (this._currentAutoBufList[idx].count.GetValue() > 0)
            {
               
                this._currentAutoBufList[idx].count.AddValue(-1);
                use = true;
            }
        }
        else
        {
            if (this._currentAutoBufList[idx].currentCoolTime <= 0)
            {
                this._currentAutoBufList[idx].currentCoolTime = this._currentAutoBufList[idx].coolTime.GetValue();
                use = true;
            }
        }

        if (use)
        {
            // ResetConcentrate is the only effect with an extra step when inProcess is set. It
            // clears Concentrate's cooldown so the skill can be used again at once.
            if (inProcess)
            {
                switch (DataMgr.Instance.GetAbilityEffecType(abilityIdx))
                {
                    case SpecialEffectType.SurvivalArrowAdd:
                        break;
                    case SpecialEffectType.SurvivalArrowRegenTime:
                        break;
                    case SpecialEffectType.KillNearingMob:
                        break;
                    case SpecialEffectType.DontMoveArea:
                        break;
                    case SpecialEffectType.ExplosionArrow:
                        break;
                    case SpecialEffectType.FrostArea:
                        break;
                    case SpecialEffectType.AddArrowGenCount:
                        break;
                    case SpecialEffectType.PCSpeedUp:
                        break;
                    case SpecialEffectType.ResetConcentrate:
                        this._skillStateInfo[(int)SkillType.Concentrate].coolTime = 0;
                        break;
                    case SpecialEffectType.LightningJemArrow:
                        break;
                    case SpecialEffectType.AllKill:
                        break;
                    case SpecialEffectType.AutoAim:
                        break;
                    default:
                        break;
                }
            }

            this.ActiveSpecialEffect(DataMgr.Instance.GetAbilityEffecType(abilityIdx), DataMgr.Instance.GetAbilityEffectTime(abilityIdx), 0);
            SoundMgr.Instance.PlayFX(DataMgr.Instance.GetAbilityEffectSoundID((abilityIdx)), 1f);
            this._NoticeAutoBufUse(idx, useType);

        }
    }

    public int GetCurrentBufCount()
    {
        return this._currentBufList.Length;
    }

    public AbilityNItemButtonCtrl.ButtonType GetCurrentBufButtonType(int idx)
    {
        return this._currentBufList[idx].buttonType;
    }

    public int GetCurrentBufAbilityTableIdx(int idx)
    {
        return this._currentBufList[idx].abilityTableIdx.GetValue();
    }

    public int GetCurrentAutoBufCount()
    {
        return this._currentAutoBufList.Length;
    }

    public AbilityNItemButtonCtrl.ButtonType GetCurrentAutoBufButtonType(int idx)
    {
        return this._currentAutoBufList[idx].buttonType;
    }

    public int GetCurrentAutoBufAbilityTableIdx(int idx)
    {
        return this._currentAutoBufList[idx].abilityTableIdx.GetValue();
    }

    public int GetCurrentAutoBufActiveCount(int idx)
    {
        return this._currentAutoBufList[idx].count.GetValue();
    }

    public int GetCurrentUseAbilityNItemCount()
    {
        return this._currentUseAbilityNItemList.Length;
    }

    /// <summary>
    /// Table index of the first filled use slot with this effect, or -1. InitSpecialEffect uses it
    /// to read the lightning settings.
    /// </summary>
    public int GetCurrentUseAbilityNItemTableIdx(SpecialEffectType effectType)
    {
        for (int i = 0; i < this._currentUseAbilityNItemList.Length; ++i)
        {
            int tableIdx = this._currentUseAbilityNItemList[i].abilityTableIdx.GetValue();
            if (tableIdx >= 0 && DataMgr.Instance.GetAbilityEffecType(tableIdx) == effectType)
            {
                return tableIdx;
            }
        }

        return -1;
    }

    public SpecialEffectType GetCurrentAbilityNItemEffectType(int idx)
    {
        int abilityTableIdx = this._currentUseAbilityNItemList[idx].abilityTableIdx.GetValue();
        return DataMgr.Instance.GetAbilityEffecType(abilityTableIdx);
    }

    public AbilityNItemButtonCtrl.ButtonType GetCurrentAbilityNItemButtonType(int idx)
    {
        return this._currentUseAbilityNItemList[idx].buttonType;
    }

    public int GetCurrentUseAbilityNItemAbilityTableIdx(int idx)
    {
        return this._currentUseAbilityNItemList[idx].abilityTableIdx.GetValue();
    }

    public int GetCurrentAbilityNItemActiveCount(int idx)
    {
        return this._currentUseAbilityNItemList[idx].count.GetValue();
    }

    /// <summary>
    /// Adds charge to each charging slot that is still below its maximum and sends the capped fill
    /// ratio. For example, maximum 5, charge 4 and count 2 store 6, and the ratio 1.2 is clamped to
    /// 1. Slots with chargeMax 0, which include Use slots and empty slots, are skipped.
    /// </summary>
    public void AddUseAbilityNItemChargeCount(int count)
    {
        for (int i = 0; i < this._currentUseAbilityNItemList.Length; ++i)
        {
            int maxCharge = this._currentUseAbilityNItemList[i].chargeMax.GetValue();
            if (maxCharge != 0)
            {
                int currentCharge = this._currentUseAbilityNItemList[i].count.GetValue();
                if (currentCharge < maxCharge)
                {
                    this._currentUseAbilityNItemList[i].count.AddValue(count);

                    // Both values are cast to float so the division keeps its fraction.
                    float ratio = (float)this._currentUseAbilityNItemList[i].count.GetValue() / (float)maxCharge;
                    if (ratio > 1.0f)
                    {
                        ratio = 1.0f;
                    }

                    this._NoticeAbillityInfoChange(SpecialEffectUseType.ChargingUse, i, ratio);

                    // _deathJemCtrl plays its charge effect on each gain and turns its center on
                    // once the ratio reaches 1.
                    if (this._deathJemCtrl != null)
                    {
                        this._deathJemCtrl.StartChargeEffect();

                        if (ratio == 1)
                        {
                            this._deathJemCtrl.SetActiveCenter(true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Activates a manual slot. A Use slot needs a count above zero, spends one and sends -1 to the
    /// UI. A charging slot needs its charge at or above chargeMax, then resets to 0 and sends 0.
    /// Returns false for an index past the end, an empty slot or a slot that is not ready.
    /// </summary>
    public bool UseAbilityNItem(int idx)
    {
        if (idx < this._currentUseAbilityNItemList.Length)
        {
            int abilityTableIdx = this._currentUseAbilityNItemList[idx].abilityTableIdx.GetValue();
            if (abilityTableIdx != -1)
            {
                SpecialEffectUseType useType = DataMgr.Instance.GetAbilityUseType(abilityTableIdx);
                if (useType == SpecialEffectUseType.Use)
                {
                    if (this._currentUseAbilityNItemList[idx].count.GetValue() > 0)
                    {
                        this._currentUseAbilityNItemList[idx].count.AddValue(-1);
                        this._NoticeAbillityInfoChange(useType, idx, -1f);
                        // The ability's first value becomes the effect option, which other code
                        // reads through GetSpecialEffectActiveOption.
                        this.ActiveSpecialEffect(DataMgr.Instance.GetAbilityEffecType(abilityTableIdx),
                            DataMgr.Instance.GetAbilityEffectTime(abilityTableIdx),
                            DataMgr.Instance.GetAbilityValue1(abilityTableIdx));
                        SoundMgr.Instance.PlayFX(DataMgr.Instance.GetAbilityEffectSoundID(abilityTableIdx), 1f);
                        return true;
                    }
                }
                else
                {
                    if (this._currentUseAbilityNItemList[idx].count.GetValue() >= this._currentUseAbilityNItemList[idx].chargeMax.GetValue())
                    {
                        this._currentUseAbilityNItemList[idx].count.SetValue(0);
                        this._NoticeAbillityInfoChange(useType, idx, 0f);
                        this.ActiveSpecialEffect(DataMgr.Instance.GetAbilityEffecType(abilityTableIdx),
                            DataMgr.Instance.GetAbilityEffectTime(abilityTableIdx),
                            DataMgr.Instance.GetAbilityValue1(abilityTableIdx));
                        SoundMgr.Instance.PlayFX(DataMgr.Instance.GetAbilityEffectSoundID(abilityTableIdx), 1f);
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Ends each effect on the frame its time crosses zero. Effects whose time is already zero are
    /// skipped, so EndSpecialEffect runs once per activation.
    /// </summary>
    public void UpdateSpecialEffectTime()
    {
        for (int i = 0; i < this._specialEffectActiveInfo.Length; ++i)
        {
            if (this._specialEffectActiveInfo[i].activeTime > 0)
            {
                this._specialEffectActiveInfo[i].activeTime -= this.GetInGameDeltaTime();
                if (this._specialEffectActiveInfo[i].activeTime <= 0)
                {
                    this.EndSpecialEffect((SpecialEffectType)i);
                }
            }
        }
    }

    /// <summary>
    /// Activating an effect that is still running overwrites its remaining time rather than adding
    /// to it, and restarts its visuals.
    /// </summary>
    public void ActiveSpecialEffect(SpecialEffectType effectType, float time, float option)
    {
        this._specialEffectActiveInfo[(int)effectType].activeTime = time;
        this._specialEffectActiveInfo[(int)effectType].option = option;

        this.StartSpecialEffect(effectType);

        switch (effectType)
        {
            case SpecialEffectType.AutoAim:
                // The trajectory line turns RGB 255,148,34 while AutoAim runs, and
                // EndSpecialEffect turns it back to white.
                this._playerCtrl.SetTrajectoryLineColor(MyUtil.GetColorRGB256(255, 148, 34));
                break;
            default:
                
                break;
        }
    }

    public bool GetSpecialEffectActive(SpecialEffectType effectType)
    {
        if (this._specialEffectActiveInfo[(int)effectType].activeTime > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The option stays set after the effect ends, so check GetSpecialEffectActive first.
    /// </summary>
    public float GetSpecialEffectActiveOption(SpecialEffectType effectType)
    {
        return this._specialEffectActiveInfo[(int)effectType].option;
    }

    /// <summary>
    /// True while the number of gold continues bought is below the allowed-count setting.
    /// </summary>
    public bool PossibleGoldContinue()
    {
        if (this._goldContinued.GetValue() < DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.InGame_AllowContinueCount))
        {
            return true;
        }

        return false;
    }

    public int GoldContinuedCount()
    {
        return this._goldContinued.GetValue();
    }

    /// <summary>
    /// The cost grows geometrically: the first cost times the multiplier raised to count. For
    /// example, a first cost of 100 and a multiplier of 2 give 100, 200 and 400 for counts 0, 1 and
    /// 2. The power is cast to int before the multiplication.
    /// </summary>
    public int GetContinueGold(int count)
    {
        int gold = DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.InGame_FirstContinueGold) *
            (int)System.Math.Pow(DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.InGame_NextMultipleOfContinueGold),count);
        return gold;
    }

    public int GetContinueGoldCurrentCount()
    {
        return this.GetContinueGold(this._goldContinued.GetValue());
    }

    /// <summary>
    /// Charges the cost for the current count, logs the spend and raises the count so the next
    /// continue costs more. Returns false without charging when the gold is short.
    /// </summary>
    public bool UseGoldContinue()
    {
        int gold = this.GetContinueGold(this._goldContinued.GetValue());
        if (PluginMgr.Instance.GetGoldSum() >= gold)
        {
            PluginMgr.Instance.UnityAnalytics_GoldUse(PluginMgr.UseGoldType.Continue, 0, gold);

            this._goldContinued.AddValue(1);
            PluginMgr.Instance.UseGold(gold);
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only while the free continue is unused and a rewarded ad is ready.
    /// </summary>
    public bool PossibleContinue()
    {
        if (this._continued.GetValue() == this._continuePossibleID.GetValue() && PluginMgr.Instance.RewardAdsReady())
        {
            return true;
        }

        return false;
    }

    public bool IsUsedContinue()
    {
        if (this._continued.GetValue() == this._continueUsedID.GetValue())
        {
            return true;
        }

        return false;
    }

    public void UseContinue()
    {
        this._continued.SetValue(this._continueUsedID.GetValue());
    }

    /// <summary>
    /// With shadows off, the light casts none and the player, each NPC and the wife show their
    /// under-shadow instead. With shadows on, hard shadows replace them.
    /// </summary>
    public void SetShadowOption()
    {
        if (DataMgr.Instance.GetShadowFlag() == false)
        {
            this._lightCtrl.shadows = LightShadows.None;
            this._playerCtrl.SetActiveUnderShadow(true);
            for (int i = 0; i < this._npcCtrlList.Count; ++i)
            {
                this._npcCtrlList[i].SetActiveUnderShadow(true);
            }
            if (this._wifeCtrl != null)
            {
                this._wifeCtrl.SetActiveUnderShadow(true);
            }
        }
        else
        {
            this._lightCtrl.shadows = LightShadows.Hard;
            this._playerCtrl.SetActiveUnderShadow(false);
            for (int i = 0; i < this._npcCtrlList.Count; ++i)
            {
                this._npcCtrlList[i].SetActiveUnderShadow(false);
            }
            if (this._wifeCtrl != null)
            {
                this._wifeCtrl.SetActiveUnderShadow(false);
            }
        }
    }

    public void SetWifeDamaged()
    {
        this._wifeDamaged = true;
    }

    /// <summary>
    /// Takes an object from the explosion pool, which Awake creates only when it expects
    /// explosions. Defence uses a shorter, weaker camera shake than the other modes.
    /// </summary>
    public void CreatExplosion(Vector3 position)
    {
        GameObject explosionObject = this._npcExplosionPool.PopObject();
        explosionObject.transform.position = position;
        explosionObject.SetActive(true);

        if (this._eInGameMode == InGameMode.Defence)
        {
            _cameraMgr.SetShake(0.5f, 20, 0.02f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
        }
        else
        {
            _cameraMgr.SetShake(1f, 20, 0.05f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
        }

        SoundMgr.Instance.PlayFX(11003, 1f);
    }

    public void PushExplosionObject(GameObject obj)
    {
        this._npcExplosionPool.PushObject(obj);
    }

    public void SetExplosionWaitTime()
    {
        _explosionWaitTime = 3.0f;
    }

    /// <summary>
    /// The circle is placed at the given x and z with its height fixed at 0.1, and must be handed
    /// back through EndResurrection.
    /// </summary>
    public GameObject CreateResurrection(Vector3 position)
    {
        GameObject obj = this._npcResurrectionCirclePool.PopObject();
        obj.transform.position = new Vector3(position.x,0.1f,position.z);

        obj.SetActive(true);
        return obj;
    }

    public void EndResurrection(GameObject obj)
    {
        this._npcResurrectionCirclePool.PushObject(obj);
    }

    public bool NowReplay()
    {
        return this._nowReplay;
    }

    /// <summary>
    /// Counts the NPCs killed by the same shot, for achievements, and skips NPCs with a negative
    /// death ID. An exact ID match counts toward both the one-arrow and the one-shot totals. An ID
    /// in the same hundreds group counts only toward one-shot. For example, deadID 305 with NPC IDs
    /// 305, 312 and 402 gives count 1 and countBurst 2.
    /// </summary>
    public void CheckNPCDeadID(int deadID)
    {
        int count = 0, countBurst = 0;
        for (int i = 0; i < _npcCtrlList.Count; ++i)
        {
            if (_npcCtrlList[i].GetDeadID() >= 0)
            {
                if (_npcCtrlList[i].GetDeadID() == deadID)
                {
                    ++count;
                    ++countBurst;
                }
                else if (_npcCtrlList[i].GetDeadID() / 100 == deadID / 100)
                {
                    ++countBurst;
                }
            }
        }

        // add count of burst killed
        if (countBurst > 0)
        {
            // countBurst includes every exact match, so it is never below count.
            MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.KillMob_OneShot, countBurst, 0);
        }
        if (count > 0)
        {
            MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.KillMob_OneArrow, count, 0);
        }
    }
    
    public void AddNPCCtrlToList(NPCCtrl npcCtrl)
    {
        this._npcCtrlList.Add(npcCtrl);
    }

    public void RemoveNPCCtrlInList(NPCCtrl npcCtrl)
    {
        this._npcCtrlList.Remove(npcCtrl);
    }

    /// <summary>
    /// Adds to the score and refreshes the score display only when the amount is non-zero. In
    /// Defence it can also add one charge to the charging slots.
    /// </summary>
    public void AddModeScore(int addScore, bool addItemCharge)
    {
        this._modeScore.SetValue(this._modeScore.GetValue() + addScore);

        if (addScore != 0)
        {
            _NoticeRefreshNumber(InGameRefreshNumberType.ModeScore, -1);
        }

        if (this.NowDefenceMode() && addItemCharge)
        {
            this.AddUseAbilityNItemChargeCount(1);
        }
    }

    public void AddNoticePause(NoticePause func)
    {
        this._NoticePause += func;
    }

    public void DeleteNoticePause(NoticePause func)
    {
        this._NoticePause -= func;
    }

    public int GetModeScore()
    {
        return this._modeScore.GetValue();
    }

    public void ResetModeBeforeBesetScoreContinue(int score)
    {
        this._modeBeforBestScore = score;
    }

    public int GetModeBeforeBestScore()
    {
        return this._modeBeforBestScore;
    }

    /// <summary>
    /// The last Story level and the non-story modes share one track, and the other Story levels use
    /// another.
    /// </summary>
    public void PlayBGM()
    {
        if (this._eInGameMode == InGameMode.Story)
        {
            if (this._currentLevel == DataMgr.Instance.GetMaxLevel())
            {
                SoundMgr.Instance.PlayBGM(20003);
            }
            else
            {
                SoundMgr.Instance.PlayBGM(20001);
            }
        }
        else
        {
            SoundMgr.Instance.PlayBGM(20003);
        }
    }

    public bool GetPause()
    {
        return this._bNowPause;
    }

    public bool NowDefenceMode()
    {
        if (this._eInGameMode == InGameMode.Defence)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// With isPure, true is passed through to MyTime.GetDeltaTime. The skill timers use that form,
    /// while the cooldowns, effect timers and play time use the default.
    /// </summary>
    public float GetInGameDeltaTime(bool isPure = false)
    {
        if (isPure)
        {
            return MyTime.Instance.GetDeltaTime(true);
        }
        else
        {
            return MyTime.Instance.GetDeltaTime();
        }
    }

    public static int GetSkillTypeCount()
    {
        return (int)SkillType.EndIdx;
    }

    public BentShotActiveState GetBentShotActiveState()
    {
        return this._bentShotActiveState;
    }

    /// <summary>
    /// Cycles Off, Left, Right and back to Off, and returns the new state.
    /// </summary>
    public BentShotActiveState ChangeBentShotActiveState()
    {
        switch (this._bentShotActiveState)
        {
            case BentShotActiveState.Off:
                this.SetBentShotActiveState(BentShotActiveState.Left);
                break;
            case BentShotActiveState.Left:
                this.SetBentShotActiveState(BentShotActiveState.Right);
                break;
            case BentShotActiveState.Right:
                this.SetBentShotActiveState(BentShotActiveState.Off);
                break;
        }

        return this._bentShotActiveState;
    }

    /// <summary>
    /// Records the change for replay only in a live Story run; during a replay the call comes from
    /// UpdateReplay. Any state but Off switches BentShot on through ActiveSkill, which does not
    /// record BentShot a second time.
    /// </summary>
    public void SetBentShotActiveState(BentShotActiveState state)
    {
        if (!this.NowReplay())
        {
            if (this._eInGameMode == InGameMode.Story)
            {
                // The replay entry uses subtype BentShot and stores the state as an int, which
                // UpdateReplay casts back.
                DataMgr.Instance._replayDataMgr.RecordData(this.GetPlayTime(), ReplayDataMgr.ReplayDataType.SkillControl,
                    (int)SkillType.BentShot, (int)state);
            }
        }

        this._bentShotActiveState = state;
        if (state == BentShotActiveState.Off)
        {
            this.ActiveSkill(SkillType.BentShot, false);
        }
        else
        {
            this.ActiveSkill(SkillType.BentShot, true);
        }
    }

    public bool NowSkillCooling(SkillType type)
    {
        if (this._skillStateInfo[(int)type].coolTime > 0)
        {
            return true;
        }

        return false;
    }

    public bool GetSkillActive(SkillType type)
    {
        return this._skillStateInfo[(int)type].active;
    }

    public void AddNoticeSkillActive(NoticeSkillActive func)
    {
        this._NoticeSkillActive += func;
    }

    /// <summary>
    /// In a live Story run, the change is recorded for replay, except BentShot, which
    /// SetBentShotActiveState records, and NoticeSkillActive is not raised. In a replay or in other
    /// modes, the notice is raised so the UI can follow.
    /// </summary>
    public void ActiveSkill(SkillType type, bool active)
    {
        int idx = (int)type;

        if (!this.NowReplay() && this._eInGameMode == InGameMode.Story)
        {
            if (type != SkillType.BentShot)
            {
                // Stored as 1 for on and 0 for off, and UpdateReplay treats only 1 as on.
                DataMgr.Instance._replayDataMgr.RecordData(this.GetPlayTime(), ReplayDataMgr.ReplayDataType.SkillControl,
                    idx, active == true ? 1 : 0);
            }
        }
        else
        {
            this._NoticeSkillActive(type, active);
        }
                
        switch (type)
        {
            case SkillType.DetailedAngle:
                this._skillStateInfo[idx].active = active;
                this._playerCtrl.SetDetailedAngle(active);
                break;
            case SkillType.Penetrate:
                this._skillStateInfo[idx].active = active;
                break;
            // Concentrate starts only when its cooldown is exactly zero, which UpdateSkillState
            // reaches by clamping. It eases the game speed from its current value to the
            // configured slow ratio over the delay time, zooms the camera and dims the light.
            case SkillType.Concentrate:
                if (active)
                {
                    if (this._skillStateInfo[idx].coolTime == 0)
                    {
                        this._skillStateInfo[idx].active = active;

                        this._skillStateInfo[idx].activeTime = DataMgr.Instance.GetSkillActiveTime(type);
                        MyUtil.InitValueWithTimeRatio(ref this._skillStateInfo[idx].delayEffectInfo,
                            this.GetGameSpeed(), 
                            DataMgr.Instance.GetSkillConcentrateSlowRatio(),
                            DataMgr.Instance.GetSkillActiveDelayTime(type),
                            0,0,0);

                        this._cameraMgr.SetZoom(DataMgr.Instance.GetSkillActiveDelayTime(type), 0.1f, CameraMgr.ZoomPattern.Sin);
                        this._cameraMgr.SetLightColorRatio(0.4f, DataMgr.Instance.GetSkillActiveDelayTime(type));
                    }
                }
                else
                {
                    // Stopping sets a cooldown in proportion to the share of active time used. For
                    // example, an active time of 5 with 3 left gives ratio 0.4 and a cooldown of
                    // 40% of the full cool time, and running out gives the full cool time. Speed
                    // then eases back to 1, and the camera and light reset.
                    this._skillStateInfo[idx].active = active;

                    float activeRatio = 1 - (this._skillStateInfo[idx].activeTime / DataMgr.Instance.GetSkillActiveTime(type));

                    this._skillStateInfo[idx].coolTime = DataMgr.Instance.GetSkillCoolTime(type) * activeRatio;
                    MyUtil.InitValueWithTimeRatio(ref this._skillStateInfo[idx].delayEffectInfo,
                            this.GetGameSpeed(),
                            1,
                            DataMgr.Instance.GetSkillActiveDelayTime(type),
                            0, 0, 0);

                    this._cameraMgr.ResetLightSetting(DataMgr.Instance.GetSkillActiveDelayTime(type));
                    this._cameraMgr.SetZoom(DataMgr.Instance.GetSkillActiveDelayTime(type), 0f, CameraMgr.ZoomPattern.Sin);
                }
                break;
            case SkillType.MultiShot:
                this._skillStateInfo[idx].active = active;
                break;
            case SkillType.BentShot:
                this._skillStateInfo[idx].active = active;
                this._playerCtrl.SetTrajectoryLineCurve(active);
                break;
        }
    }

    /// <summary>
    /// Gauge fraction for the UI. While the skill is active it is the share of active time left;
    /// otherwise it is 1 minus the share of cooldown left, so a ready skill shows 1.
    /// </summary>
    public float GetSkillGaugeRatio(SkillType skillType)
    {
        int skillIdx = (int)skillType;

        if (this._skillStateInfo[skillIdx].active)
        {
            return (this._skillStateInfo[skillIdx].activeTime / DataMgr.Instance.GetSkillActiveTime(skillType));
        }
        else
        {
            return 1 - (this._skillStateInfo[skillIdx].coolTime / DataMgr.Instance.GetSkillCoolTime(skillType));
        }
    }

    /// <summary>
    /// Concentrate is the only skill with per-frame work: while its easing runs, it drives the game
    /// speed whether the skill is on or off, and it stops itself when its active time runs out. Any
    /// inactive skill's cooldown counts down and is clamped at zero.
    /// </summary>
    public void UpdateSkillState()
    {
        for (int i = 0; i < this._skillStateInfo.Length; ++i)
        {
            SkillType skillType = (SkillType)i;

            if (this._skillStateInfo[i].active == true)
            {
                switch (skillType)
                {
                    case SkillType.DetailedAngle:

                        break;
                    case SkillType.Penetrate:

                        break;
                    case SkillType.Concentrate:
                        if (this._skillStateInfo[i].delayEffectInfo._isChanging)
                        {
                            // The game speed follows the easing value each frame until the easing
                            // reports that it has finished.
                            MyUtil.UpdateValueWithTimeRatio(ref this._skillStateInfo[i].delayEffectInfo, this.GetInGameDeltaTime(true), true);
                            this.SetGameSpeedWithoutPC(this._skillStateInfo[i].delayEffectInfo._currentV);
                        }

                        this._skillStateInfo[i].activeTime -= GetInGameDeltaTime(true);
                        if (this._skillStateInfo[i].activeTime < 0)
                        {
                            this._skillStateInfo[i].activeTime = 0;

                            // Stopping through ActiveSkill also records the stop in a live Story
                            // run.
                            this.ActiveSkill(skillType, false);
                        }

                        break;
                    case SkillType.MultiShot:

                        break;
                    case SkillType.BentShot:

                        break;
                }
            }
            else
            {
                if (this._skillStateInfo[i].coolTime > 0)
                {
                    this._skillStateInfo[i].coolTime -= this.GetInGameDeltaTime(true);

                    if (this._skillStateInfo[i].coolTime < 0)
                    {
                        this._skillStateInfo[i].coolTime = 0;
                    }
                }

                switch (skillType)
                {
                    case SkillType.DetailedAngle:

                        break;
                    case SkillType.Penetrate:

                        break;
                    case SkillType.Concentrate:
                        if (this._skillStateInfo[i].delayEffectInfo._isChanging)
                        {
                            MyUtil.UpdateValueWithTimeRatio(ref this._skillStateInfo[i].delayEffectInfo, this.GetInGameDeltaTime(true), true);
                            this.SetGameSpeedWithoutPC(this._skillStateInfo[i].delayEffectInfo._currentV);
                        }
                        break;
                    case SkillType.MultiShot:

                        break;
                    case SkillType.BentShot:

                        break;
                }
            }
        }
    }

    public float GetGameSpeed()
    { 
        return this._gameSpeed;
    }

    /// <summary>
    /// Sets the shared speed and pitches the BGM to 0.7 + 0.3 × speed, so speed 1 gives pitch 1.0
    /// and speed 0.5 gives 0.85. It then scales MyTime and notifies any speed listeners.
    /// </summary>
    public void SetGameSpeedWithoutPC(float speed)
    {
        this._gameSpeed = speed;
        SoundMgr.Instance.SetBGMPitch(0.7f + (0.3f * speed));

        MyTime.Instance.SetTimeScale(speed);

        if (this._NoticeChangeGameSpeed != null)
        {
            this._NoticeChangeGameSpeed(speed);
        }
    }

    /// <summary>
    /// Stores the flag, pauses or resumes the custom clock, the player, each NPC and the wife if
    /// there is one, then notifies any listeners. While paused, Update skips the timers and the
    /// Play-state logic.
    /// </summary>
    public void SetPause(bool pause)
    {
        this._bNowPause = pause;
        MyTime.Instance.SetPause(pause);

        if (pause)
        {
            this._playerCtrl.Pause();

            for (int i = 0; i < this._npcCtrlList.Count; ++i)
            {
                this._npcCtrlList[i].Pause();
            }

            if (this._wifeCtrl != null)
            {
                this._wifeCtrl.Pause();
            }
        }
        else
        {
            this._playerCtrl.Resume();

            for (int i = 0; i < this._npcCtrlList.Count; ++i)
            {
                this._npcCtrlList[i].Resume();
            }

            if (this._wifeCtrl != null)
            {
                this._wifeCtrl.Resume();
            }
        }

        if (this._NoticePause != null)
        {
            this._NoticePause(pause);
        }
    }

    public void AddNoticeGameComplete(NoticeGameComplete func)
    {
        this._NoticeGameComplete += func;
    }

    public void AddNoticeGameOver(NoticeGameOver func)
    {
        this._NoticeGameOver += func;
    }

    public void AddNoticeRefreshNumber(NoticeRefreshNumber func)
    {
        this._NoticeRefreshNumber += func;
    }

    public void AddNoticeChangeGameSpeed(NoticeChangeGameSpeed func)
    {
        this._NoticeChangeGameSpeed += func;
    }

    public void DeleteNoticeChangeGameSpeed(NoticeChangeGameSpeed func)
    {
        this._NoticeChangeGameSpeed -= func;
    }

    /// <summary>
    /// Consumes the exit flag unless a review popup is pending. A Story clear fades white and loads
    /// the ending after the last level or the main menu otherwise; any other exit fades black to
    /// the main menu. Leaving a Story replay ends the playback. Returns true when a scene change
    /// was started.
    /// </summary>
    private bool ExitToMainMenu()
    {
        if (_bExitButton)
        {
            if (GetWaitingReviewPopup())
            {
                return false;
            }

            _bExitButton = false;

            switch (this._eInGameMode)
            {
                case InGameMode.Story:
                    if (_eInGameState == InGameState.Complete)
                    {
                        Fader.Instance.SetColor(Color.white);
                        if (this._currentLevel == DataMgr.Instance.GetMaxLevel())
                        {
                            Fader.Instance.FadeIn(1.0f).LoadLevel("scEnding").FadeOut(1.0f);
                        }
                        else
                        {
                            Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu").FadeOut(1.0f);
                        }
                    }
                    else
                    {
                        TutorialMgr.Instance.OffTutorial(false);
                        Fader.Instance.SetColor(Color.black);
                        Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu").FadeOut(1.0f);
                    }

                    if (this._nowReplay)
                    {
                        DataMgr.Instance._replayDataMgr.EndReplay();
                    }
                    break;
                case InGameMode.Defence:
                case InGameMode.TargetRange:
                    if (_eInGameState == InGameState.Over)
                    {
                        // Defence and TargetRange save completion with 1 when leaving from Over.
                        DataMgr.Instance.SaveCompleteLevel(this._currentLevel, 1);
                        Fader.Instance.SetColor(Color.white);
                        Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu").FadeOut(1.0f);
                    }
                    else
                    {
                        TutorialMgr.Instance.OffTutorial(false);
                        Fader.Instance.SetColor(Color.black);
                        Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu").FadeOut(1.0f);
                    }
                    break;
            }
            StoreMgr.Instance.Clean();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Consumes the restart flag unless a review popup is pending, and reloads this mode's scene.
    /// Defence and TargetRange first save completion with 1. Returns true when the reload was
    /// started.
    /// </summary>
    private bool RestartInGame()
    {
        if (_bRestartButton)
        {
            if (GetWaitingReviewPopup())
            {
                return false;
            }

            _bRestartButton = false;

            switch (this._eInGameMode)
            {
                case InGameMode.Story:
                    if (_eInGameState == InGameState.Complete)
                    {
                        TutorialMgr.Instance.OffTutorial(false);
                        Fader.Instance.SetColor(Color.white);
                        Fader.Instance.FadeIn(1.0f).LoadLevel(DataMgr.Instance.GetInGameSceneName());
                    }
                    else
                    {
                        TutorialMgr.Instance.OffTutorial(false);
                        Fader.Instance.SetColor(Color.black);
                        Fader.Instance.FadeIn(1.0f).LoadLevel(DataMgr.Instance.GetInGameSceneName());
                    }
                    break;
                case InGameMode.Defence:
                    DataMgr.Instance.SaveCompleteLevel(this._currentLevel, 1);
                    Fader.Instance.SetColor(Color.black);
                    Fader.Instance.FadeIn(1.0f).LoadLevel(DataMgr.Instance.GetDefenceSceneName(DataMgr.Instance.GetDefenceDifficulty()));
                    break;
                case InGameMode.TargetRange:
                    DataMgr.Instance.SaveCompleteLevel(this._currentLevel, 1);
                    Fader.Instance.SetColor(Color.black);
                    Fader.Instance.FadeIn(1.0f).LoadLevel(DataMgr._targetRangeSceneName);
                    break;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Consumes the next flag unless a review popup is pending. Only Story acts on it: it loads the
    /// next level after a 2-second pause, or the ending when SetCurrentLevelNext reports there is
    /// none. The method returns true in any mode once the flag is consumed.
    /// </summary>
    private bool GoNextLevel()
    {
        if (_bNextButton)
        {
            if (GetWaitingReviewPopup())
            {
                return false;
            }

            _bNextButton = false;

            if (this._eInGameMode == InGameMode.Story)
            {
                Fader.Instance.SetColor(Color.white);
                if (DataMgr.Instance.SetCurrentLevelNext())
                {
                    Fader.Instance.Pause(2f).FadeIn(1.0f).LoadLevel(DataMgr.Instance.GetInGameSceneName());
                }
                else
                {
                    Fader.Instance.FadeIn(1.0f).LoadLevel("scEnding").FadeOut(1.0f);
                }
                if (this._nowReplay)
                {
                    DataMgr.Instance._replayDataMgr.EndReplay();
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// False outside Play, and in TargetRange once play time reaches the limit, so the player
    /// cannot act past the deadline even with arrows left.
    /// </summary>
    public bool PossiblePCControl()
    {
        if (this.GetInGameState() != InGameState.Play)
        {
            return false;
        }

        if (_eInGameMode == InGameMode.TargetRange)
        {
            if (this._playTime.GetValue() >= this._modeTimeLimit)
            {
                return false;
            }
        }

        return true;
    }

    public int BeforeLastClearLevel()
    {
        return this._beforeLastClearLevel;
    }

    public BeforeLevelBestScore GetBeforeBestRecord()
    {
        return this._beforeBestRecord;
    }

    public PlayerLevelUpInfo GetLevelUpInfo()
    {
        return this._playerLevelUpInfo;
    }

    /// <summary>
    /// Adds the exp for this run, using the first-clear amount while a Story level is still
    /// NoClear, and decides whether a level-up happened. For example, before-exp 80, added 30 and
    /// next level at 100 give 110 &gt; 100, so the unlocks for the next level are read. Only one
    /// level step is checked, and exp exactly at the threshold does not count.
    /// </summary>
    public void CalculateExp()
    {
        switch (this._eInGameMode)
        {
            case InGameMode.Story:
                if (DataMgr.Instance.GetLevelClearState(this._currentLevel) == FileSaveData.StageState.NoClear)
                {
                    this._playerLevelUpInfo.addExp = DataMgr.Instance.GetGameClearExp(this._eInGameMode, this._currentLevel, true);
                }
                else
                {
                    this._playerLevelUpInfo.addExp = DataMgr.Instance.GetGameClearExp(this._eInGameMode, this._currentLevel, false);
                }
                break;
            case InGameMode.Defence:

                this._playerLevelUpInfo.addExp = DataMgr.Instance.GetGameClearExp(this._eInGameMode, 0, false);

                break;
            case InGameMode.TargetRange:

                this._playerLevelUpInfo.addExp = DataMgr.Instance.GetGameClearExp(this._eInGameMode, 0, false);

                break;
        }

        DataMgr.Instance.AddExp(this._playerLevelUpInfo.addExp);

        float nextExp = DataMgr.Instance.GetLevelUpExpWithLevel(this._playerLevelUpInfo.beforeLevel);
        if (this._playerLevelUpInfo.beforeExp + this._playerLevelUpInfo.addExp > nextExp)
        {
            this._playerLevelUpInfo.newOpenSkill = DataMgr.Instance.GetOpenSkillInClearLevel(this._playerLevelUpInfo.beforeLevel + 1);
            this._playerLevelUpInfo.newSelectSkill = DataMgr.Instance.GetSelectSkillInClearLevel(this._playerLevelUpInfo.beforeLevel + 1);
        }
        else
        {
            // EndIdx stands for no newly opened skill.
            this._playerLevelUpInfo.newOpenSkill = (int)SkillType.EndIdx;
            this._playerLevelUpInfo.newSelectSkill = false;
        }
    }

    public void SyncPCArrow()
    {
        this._playerCtrl.HandOnArrow();
    }

    /// <summary>
    /// Returns to play after a game over and resets the cause. It adds the configured continue
    /// arrows through UseArrow with a negative count, then updates the player's held arrow.
    /// </summary>
    public void ContinueArrowUp()
    {
        this._eInGameState = InGameState.Play;
        this._gameOverType = GameOverType.None;
        this.UseArrow(-DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.StoryMode_ContinueArrow));
        this.SyncPCArrow();
    }

    public void ContinueGame()
    {
        this._eInGameState = InGameState.Play;
        this._gameOverType = GameOverType.None;
        _playerCtrl.OffRecoverImmotal();
    }

    /// <summary>
    /// Pays star gold for stars beyond those already paid for this level. An easy clear pays only
    /// for new easy stars. A hard clear pays for new hard stars and also raises the easy record to
    /// the hard count, paying for those stars as well. For example, with easy paid 1 and hard paid
    /// 0, a hard clear with 2 stars pays 2 + 1 = 3 × star gold and sets both records to 2.
    /// </summary>
    private void CheckNewStarReward()
    {
        int easyStar = PluginMgr.Instance.GetStoryModeGoldRewardInfo(0, this._currentLevel);
        int hardStar = PluginMgr.Instance.GetStoryModeGoldRewardInfo(1, this._currentLevel);
        int currentEasy = DataMgr.Instance.GetStageStarCount(this._currentLevel, 0);
        int currentHard = DataMgr.Instance.GetStageStarCount(this._currentLevel, 1);

        if (DataMgr.Instance.GetCurrentDifficulty() == 0)
        {
            if (easyStar < currentEasy)
            {
                this._currentStarRewardInfo.reward = 0;
                this._currentStarRewardInfo.easyFirstStar = easyStar;
                // For example, easy stars paid 1 and now 3 give star gold × 2.
                this._currentStarRewardInfo.goldCount.SetValue(DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.StoryMode_StarGold) * (currentEasy - easyStar));

                PluginMgr.Instance.AddGold(this._currentStarRewardInfo.goldCount.GetValue());
                PluginMgr.Instance.SetStoryModeGoldRewardInfo(0, this._currentLevel, currentEasy);
            }
        }
        else
        {
            if (hardStar < currentHard)
            {
                this._currentStarRewardInfo.reward = 1;
                this._currentStarRewardInfo.easyFirstStar = easyStar;
                this._currentStarRewardInfo.hardFirstStar = hardStar;
           
                PluginMgr.Instance.SetStoryModeGoldRewardInfo(1, this._currentLevel, currentHard);

                // The easy record is raised only when the hard clear has more stars than easy has
                // been paid for.
                if (easyStar < currentHard)
                {
                    PluginMgr.Instance.SetStoryModeGoldRewardInfo(0, this._currentLevel, currentHard);
                }

                int easyAddStar = System.Math.Max(0, currentHard - easyStar);
                
                PluginMgr.Instance.AddGold(DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.StoryMode_StarGold) * (currentHard - hardStar));
                PluginMgr.Instance.AddGold(DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.StoryMode_StarGold) * easyAddStar);
                this._currentStarRewardInfo.goldCount.SetValue(
                    DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.StoryMode_StarGold) * (currentHard - hardStar) +
                    DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.StoryMode_StarGold) * easyAddStar);
            }
        }        
    }

    /// <summary>
    /// Runs the entry work for the new state and then stores it; setting the current state again
    /// does nothing. The Exit entry work reads the old state to check for Complete, so the
    /// assignment must stay last.
    /// </summary>
    public void SetInGameState(InGameState state)
    {
        if (state != this._eInGameState)
        {
            switch (state)
            {
                case InGameState.Ready:

                    break;
                // Story starts a new replay record, and play time restarts at zero.
                case InGameState.Play:
                    if (this._eInGameMode == InGameMode.Story)
                    {
                        DataMgr.Instance._replayDataMgr.StartNewRecord(this._currentLevel);
                    }
                    this._playTime.SetValue(0f);
                    break;
                case InGameState.Complete:      
                    if (this._nowReplay == false && this._eInGameMode == InGameMode.Story)
                    {
                        // Arrows used include those granted by a continue. For example, a maximum
                        // of 10, 4 left and a continue of 3 arrows give 10 − 4 + 3 = 9.
                        int addArrow = 0;
                        if (this.IsUsedContinue())
                        {
                            addArrow += DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.StoryMode_ContinueArrow);
                        }
                        this.CalculateExp();
                        // CalculateExp runs before SetClearLevelData, so its first-clear check
                        // reads the level's clear state as it was before this call.
                        this._newRecordType = DataMgr.Instance.SetClearLevelData(this._currentLevel, this.GetMaxArrowCount() - this.GetHaveArrowCount() + addArrow, this._playTime.GetValue());
                        CheckNewStarReward();

                        DataMgr.Instance.CheckSkillLevel();

                        // The star count is 1 plus the extra stars earned for arrows and time.
                        int starCount = 1 + DataMgr.Instance.GetStageAddStarCount(this.GetCurrentLevel(), this.GetMaxArrowCount() - this.GetHaveArrowCount() + addArrow, this.GetPlayTime());

                        if (this._newRecordType != DataMgr.ClearLevelNewRecordType.NoRecord)
                        {
                            PluginMgr.Instance.SaveNPCloudDataStoryLevelClearInfo(DataMgr.Instance.GetCurrentDifficulty(), this._currentLevel);
                            if (this._newRecordType == DataMgr.ClearLevelNewRecordType.New)
                            {
                                PluginMgr.Instance.SaveNPCloudData(PluginMgr.SaveCloudType.LastClearLevel, -1);
                            }
                        }

                        // A run that used the free continue is not saved as a replay. Otherwise
                        // the replay is saved as the newest and, when a record was set, also as
                        // the best, with a leaderboard update.
                        if (this.IsUsedContinue() == false)
                        {
                            DataMgr.Instance._replayDataMgr.EndRecord(starCount, this.GetHaveArrowCount(), this.GetMaxArrowCount(), this.GetPlayTime(), this._newRecordType, ReplayDataMgr.SaveType.New);

                            if (this._newRecordType != DataMgr.ClearLevelNewRecordType.NoRecord)
                            {
                                DataMgr.Instance._replayDataMgr.EndRecord(starCount, this.GetHaveArrowCount(), this.GetMaxArrowCount(), this.GetPlayTime(), this._newRecordType, ReplayDataMgr.SaveType.Best);
                                MyGameCenterMgr.Instance.RecordLeaderBoard("STORY_LEADERBOARD_ID", DataMgr.Instance.GetTotalScore(0));
                            }
                            DataMgr.Instance._replayDataMgr.SaveInfoFile(DataMgr.Instance.GetCurrentDifficulty());
                        }
                    }
                    else
                    {
                        // In a replay, or outside Story, the record type comes from the loaded
                        // replay data instead.
                        this._newRecordType = DataMgr.Instance._replayDataMgr.GetDataNewRecordType();
                    }
                    
                    // Starts the _completeTime timer, and NoticeGameComplete fires when it runs
                    // out.
                    this.SetStateTimer(_completeTime);
                    _cameraMgr.SetZoom(1, 0.0f, CameraMgr.ZoomPattern.Sin);
                    TutorialMgr.Instance.OffTutorial(false);
                    break;
                // A live Story run drops its in-progress replay record. Defence and TargetRange
                // save the score as a best and keep the result type for the notice, and
                // TargetRange reads its previous best just before saving.
                case InGameState.Over:
                    switch (this._eInGameMode)
                    {
                        case InGameMode.Story:
                            if (_nowReplay == false)
                            {
                                DataMgr.Instance._replayDataMgr.CancelRecord();
                            }
                            break;
                        case InGameMode.Defence:
                            this._newRecordType = DataMgr.Instance.SetDefenceLevelBestScore(DataMgr.Instance.GetDefenceDifficulty(), this._modeScore.GetValue());
                            if (this._newRecordType != DataMgr.ClearLevelNewRecordType.NoRecord)
                            {
                                PluginMgr.Instance.SaveNPCloudData(PluginMgr.SaveCloudType.SurvivalRecord, DataMgr.Instance.GetDefenceDifficulty());
                            }
                            // The leaderboard receives the Defence score read with difficulty -1.
                            MyGameCenterMgr.Instance.RecordLeaderBoard("SURVIVAL_LEADERBOARD_ID", DataMgr.Instance.GetDefenceLevelScore(-1));
                            break;
                        case InGameMode.TargetRange:
                            this._modeBeforBestScore = DataMgr.Instance.GetTargetRangeScore(0);
                            this._newRecordType = DataMgr.Instance.SetTargetRangeLevelBestScore(0, this._modeScore.GetValue());
                            break;
                    }
                    this.SetStateTimer(_overTime);
                    
                    TutorialMgr.Instance.OffTutorial(false);
                    break;
                // Only an exit from Complete sends the player off screen.
                case InGameState.Exit:
                    if (this._eInGameState == InGameState.Complete)
                    {
                        this._playerCtrl.GoOut();
                    }
                    break;
            }

            this._eInGameState = state;
        }
    }

    public InGameState GetInGameState()
    {
        return this._eInGameState;
    }

    private void SetStateTimer(float time)
    {
        this._eInGameStateTimer = time;
    }

    /// <summary>
    /// Uses Unity's Time.deltaTime rather than MyTime, and fires once when the timer crosses zero.
    /// For Complete it sends NoticeGameComplete; for Over it sends NoticeGameOver with the current
    /// cause.
    /// </summary>
    private void StateTimer()
    {
        if (this._eInGameStateTimer > 0f)
        {
            this._eInGameStateTimer -= Time.deltaTime;
            if (this._eInGameStateTimer <= 0f)
            {
                switch (this._eInGameState)
                {
                    case InGameState.Ready:
                        break;
                    case InGameState.Play:
                        break;
                    case InGameState.Complete:
                        // Only a live Story clear saves results, checks achievements and sends
                        // analytics. Replays and other modes just send the notice.
                        if (this._eInGameMode == InGameMode.Story && this._nowReplay == false)
                        {
                            int failCount = DataMgr.Instance.GetFailCount(this._currentLevel);
                            int cancelCount = DataMgr.Instance.GetCancelCount(this._currentLevel);
                            int useArrow = this.GetMaxArrowCount() - this.GetHaveArrowCount();
                            if (this.IsUsedContinue())
                            {
                                useArrow += DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.StoryMode_ContinueArrow);
                            }
                            float playTime = this._playTime.GetValue();
                            int starCount = 1 + DataMgr.Instance.GetStageAddStarCount(this.GetCurrentLevel(), useArrow, this.GetPlayTime());
                            // The fail and cancel totals are read above before this reset, so the
                            // analytics event can still report them.
                            DataMgr.Instance.ResetFailCancelSum(this._currentLevel);

                            DataMgr.Instance.SaveCompleteLevel(this._currentLevel, -1);
                            DataMgr.Instance.SavePlayerData();

                            MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.LevelClear_Arrow, this._currentLevel, useArrow);
                            // The clear time for the achievement is rounded up to whole seconds,
                            // so 12.2 becomes 13.
                            MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.LevelClear_Time, this._currentLevel, (int)System.Math.Ceiling(this._playTime.GetValue()));
                            this.RequestCompleteData(failCount, cancelCount, useArrow, playTime, starCount);
                        }

                        this._NoticeGameComplete(this._newRecordType);
                        break;
                    case InGameState.Over:

                        // IsGameOver returns the latched cause, so the notice carries the same
                        // cause that ended play.
                        this._NoticeGameOver(this.IsGameOver());
                        break;
                    case InGameState.Exit:

                        break;
                }
            }
        }
    }

    /// <summary>
    /// Applies every recorded input whose time has been reached, so a long frame can apply several
    /// at once. It stops at a later entry or at an entry whose time is negative.
    /// </summary>
    private void UpdateReplay()
    {
        while (DataMgr.Instance._replayDataMgr.GetPlayTime(this._replayDataIdx) >= 0 && 
            DataMgr.Instance._replayDataMgr.GetPlayTime(this._replayDataIdx) <= this._playTime.GetValue()) 
        {
            ReplayDataMgr.ReplayData data = DataMgr.Instance._replayDataMgr.GetData(this._replayDataIdx);
            switch (data.type)
            {
                case ReplayDataMgr.ReplayDataType.PCControl:
                    this._playerCtrl.ShotController((PlayerCtrl.PlayerControlType)data.subType, data.data);
                    break;
                case ReplayDataMgr.ReplayDataType.SkillControl:
                    if (data.subType == (int)SkillType.BentShot) //bentshot
                    {
                        this.SetBentShotActiveState((BentShotActiveState)data.data);
                    }
                    else
                    {
                        this.ActiveSkill((SkillType)data.subType, data.data == 1 ? true : false);
                    }
                    break;
            }

            ++this._replayDataIdx;
        }
    }

    /// <summary>
    /// Sends a first-clear or repeat-clear event, named by difficulty and 1-based level, with the
    /// run's counts.
    /// </summary>
    private void RequestCompleteData(int failCount, int cancelCont, int useArrow, float playTime, int starCount)
    {
        AnalyticsResult result = AnalyticsResult.NotInitialized;

        try
        {
            // Emptying the shared builder before formatting keeps earlier event names out of this
            // one.
            this._analyticsString.Remove(0, this._analyticsString.Length);
            if (this._newRecordType == DataMgr.ClearLevelNewRecordType.New)
            {
                if (DataMgr.Instance.GetCurrentDifficulty() == 0)
                {
                    this._analyticsString.AppendFormat(_analyticsFirstClear_Easy, this._currentLevel + 1);
                }
                else
                {
                    this._analyticsString.AppendFormat(_analyticsFirstClear, this._currentLevel + 1);
                }
                result = Analytics.CustomEvent(this._analyticsString.ToString()
                    , new Dictionary<string, object>
                        {
                            { "version", DataMgr.Instance.GetStageVersion(this._currentLevel) },
                            { "failCount", failCount },
                            { "cancelCount", cancelCont },
                            { "useArrow", useArrow },
                            { "playTime", playTime },
                            { "starCount", starCount },
                        }
                );
            }
            else
            {
                if (DataMgr.Instance.GetCurrentDifficulty() == 0)
                {
                    this._analyticsString.AppendFormat(_analyticsClear_Easy, this._currentLevel + 1);
                }
                else
                {
                    this._analyticsString.AppendFormat(_analyticsClear, this._currentLevel + 1);
                }
                result = Analytics.CustomEvent(this._analyticsString.ToString()
                    , new Dictionary<string, object>
                        {
                            { "version", DataMgr.Instance.GetStageVersion(this._currentLevel) },
                            { "failCount", failCount },
                            { "cancelCount", cancelCont },
                            { "useArrow", useArrow },
                            { "playTime", playTime },
                            { "starCount", starCount },
                        }
                );
            }
        }
        catch (System.Exception)
        {
        }
        finally
        {
            // The finally block runs even when sending threw; result then stays NotInitialized and
            // nothing is reset. The counters reset only on Ok.
            if (result == AnalyticsResult.Ok)
            {
                DataMgr.Instance.ResetFailCancelCount(this._currentLevel);
            }
        }
    }

    /// <summary>
    /// Sends a fail event once fails plus cancels reach 10 for this level, and returns true only
    /// when the send succeeded, so the caller can reset the counters. For example, 6 fails and 4
    /// cancels trigger it, while a total of 9 does not.
    /// </summary>
    private bool RequestFailCancelData()
    {
        if (DataMgr.Instance.GetCancelCount(this._currentLevel) + DataMgr.Instance.GetFailCount(this._currentLevel) >= 10)
        {
            this._analyticsString.Remove(0, this._analyticsString.Length);
            if (DataMgr.Instance.GetCurrentDifficulty() == 0)
            {
                this._analyticsString.AppendFormat(_analyticsFail_Easy, this._currentLevel + 1);
            }
            else
            {
                this._analyticsString.AppendFormat(_analyticsFail, this._currentLevel + 1);
            }
            AnalyticsResult result = Analytics.CustomEvent(this._analyticsString.ToString()
                    , new Dictionary<string, object>
                        {
                            { "version", DataMgr.Instance.GetStageVersion(this._currentLevel) },
                            { "failCount", DataMgr.Instance.GetFailCount( this._currentLevel) },
                            { "cancelCount", DataMgr.Instance.GetCancelCount(this._currentLevel) },
                        }
                );

            if (result == AnalyticsResult.Ok)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Timers run only when not paused, but the state switch runs every frame. In Play, completion,
    /// game over, exit and restart are checked in that order, so a frame takes at most one of these
    /// branches.
    /// </summary>
    void Update()
    {
        if (this._bNowPause == false)
        {
            _cameraMgr.Update();

            this.UpdateSkillState();
            this.UpdateAutoBufCoolTime();
            this.UpdateSpecialEffectTime();
            this.StateTimer();
        }
            
        switch (this._eInGameState)
		{
            // Ready lasts a single frame. It starts the fade, runs the Story tutorial check or the
            // Defence speed-up effect on a live run, then moves to Play.
            case InGameState.Ready:
                Fader.Instance.FadeOut(2f);

                if (this._nowReplay == false)
                {
                    switch (this._eInGameMode)
                    {
                        case InGameMode.Story:
                            TutorialMgr.Instance.CheckStartInGame(this._currentLevel, TutorialData.StartState.Start);
                            break;
                        case InGameMode.Defence:
                            // Defence shows the speed-up effect at the start when a passive buff
                            // grants it.
                            if (this.GetSpecialEffectBufEnable(SpecialEffectType.PCSpeedUp))
                            {
                                SoundMgr.Instance.PlayFX((int)GameConstData.SoundType.Battle_SpeedUpLevel);
                                this.StartSpecialEffect(SpecialEffectType.PCSpeedUp);
                            }
                            break;
                        case InGameMode.TargetRange:

                            break;
                    }
                }
                this.SetInGameState(InGameState.Play);
                break;
            case InGameState.Play:
                if (this._bNowPause == false)
                {
                    // 부활 몬스터와 부활을 시켜줄 몬스터 매칭
                    this.MatchUpNPCResurrection();

                    if (IsGameComplete())
                    {
                        this.SetInGameState(InGameState.Complete);
                    }
                    else if (this.IsGameOver() != GameOverType.None)
                    {
                        // A Story failure raises the fail count and sends analytics once the
                        // threshold is reached. The other modes save completion with 1.
                        if (this._eInGameMode == InGameMode.Story)
                        {
                            DataMgr.Instance.AddFailCount(this._currentLevel);
                            if (RequestFailCancelData())
                            {
                                DataMgr.Instance.ResetFailCancelCount(this._currentLevel);
                            }
                            DataMgr.Instance.SaveCompleteLevel(this._currentLevel, -1);
                        }
                        else
                        {
                            DataMgr.Instance.SaveCompleteLevel(this._currentLevel, 1);
                        }
                        this.SetInGameState(InGameState.Over);
                    }
                    else if (this.ExitToMainMenu())
                    {
                        // Leaving a live Story run counts as a cancel, may send the fail and
                        // cancel event, and drops the replay record.
                        if (this._eInGameMode == InGameMode.Story && this._nowReplay == false)
                        {
                            DataMgr.Instance.AddCancelCount(this._currentLevel);
                            if (RequestFailCancelData())
                            {
                                DataMgr.Instance.ResetFailCancelCount(this._currentLevel);
                            }
                            DataMgr.Instance.SaveCompleteLevel(this._currentLevel, -1);
                            DataMgr.Instance._replayDataMgr.CancelRecord();
                        }
                        this.SetInGameState(InGameState.Exit);
                    }
                    else if (this.RestartInGame())
                    {
                        // Restarting a live Story run also counts as a cancel and drops the replay
                        // record, but sends no analytics and saves nothing here.
                        if (this._eInGameMode == InGameMode.Story && this._nowReplay == false)
                        {
                            DataMgr.Instance.AddCancelCount(this._currentLevel);
                            DataMgr.Instance._replayDataMgr.CancelRecord();
                        }
                        this.SetInGameState(InGameState.Exit);
                    }
                    else
                    {
                        // Play time advances only in frames where none of the checks above fired,
                        // and replay input is applied after the advance.
                        this._playTime.SetValue(this._playTime.GetValue() + MyTime.Instance.GetDeltaTime());

                        if (this._nowReplay)
                        {
                            this.UpdateReplay();
                        }
                    }
                }
                break;
            // After Complete, Next is checked after exit and restart. Over offers only exit and
            // restart.
            case InGameState.Complete:
                if (this.ExitToMainMenu())
                {
                    this.SetInGameState(InGameState.Exit);
                }
                else if (this.RestartInGame())
                {
                    this.SetInGameState(InGameState.Exit);
                }
                else if (this.GoNextLevel())
                {
                    this.SetInGameState(InGameState.Exit);
                }
                break;
            case InGameState.Over:
                if (this.ExitToMainMenu())
                {
                    this.SetInGameState(InGameState.Exit);
                }
                else if (this.RestartInGame())
                {
                    this.SetInGameState(InGameState.Exit);
                }
                break;
            case InGameState.Exit:
                break;
        }
	}

    public float GetPlayTime()
    {
        return this._playTime.GetValue();
    }

    public int GetCurrentLevel()
    {
        return this._currentLevel;
    }

    /// <summary>
    /// Only Story can be completed, when no listed NPC is still alive. Defence and TargetRange end
    /// through IsGameOver instead.
    /// </summary>
    public bool IsGameComplete()
    {
        switch (this._eInGameMode)
        {
            case InGameMode.Story:
                if (this.GetLiveNPCCount() <= 0)
                {
                    return true;
                }
                break;
            case InGameMode.Defence:

                break;
            case InGameMode.TargetRange:

                break;
        }

        return false;
    }

    /// <summary>
    /// Detects and latches the game-over cause. In Story, EmptyArrow is set when no arrows are held
    /// or in flight, NPCs remain and the explosion grace time is spent. Dead is checked second and
    /// wins when the player is not Live or the wife was hurt. Defence ends when the player dies,
    /// and TargetRange ends when no arrows are in flight and the arrows or the time have run out.
    /// </summary>
    public GameOverType IsGameOver()
    {
        switch (this._eInGameMode)
        {
            case InGameMode.Story:
                if (this._gameOverType == GameOverType.None)
                {
                    // WaitExplosion runs only when the earlier conditions hold, so the grace
                    // period is spent only while the run is otherwise lost.
                    if (IsArrowEmpty() && GetLiveArrowCount() <= 0 && GetLiveNPCCount() > 0 && !WaitExplosion())
                    {
                        this._gameOverType = GameOverType.EmptyArrow;
                    }
                    if (this._playerCtrl.GetDeadState() != PlayerCtrl.PlayerDeadState.Live || this._wifeDamaged)
                    {
                        this._gameOverType = GameOverType.Dead;
                    }
                }
                break;
            case InGameMode.Defence:
                if (this._gameOverType == GameOverType.None)
                {
                    if (this._playerCtrl.GetDeadState() != PlayerCtrl.PlayerDeadState.Live)
                    {
                        this._gameOverType = GameOverType.ModeEnd;
                    }
                }
                break;
            case InGameMode.TargetRange:
                if (this._gameOverType == GameOverType.None)
                {
                    if (GetLiveArrowCount() == 0)
                    {
                        if (this.IsArrowEmpty() || IsTimeUp())
                        {
                            this._gameOverType = GameOverType.ModeEnd;
                        }
                    }
                }
                break;
        }

        return this._gameOverType;
    }

    /// <summary>
    /// Replays use the difficulty they were recorded at.
    /// </summary>
    public int GetMaxArrowCount()
    {
        return DataMgr.Instance.GetMaxArrowCountInLevel(this._currentLevel, DataMgr.Instance._replayDataMgr.NowReplaying() ? DataMgr.Instance._replayDataMgr.NowLoadedDifficulty() : DataMgr.Instance.GetCurrentDifficulty());
    }

    /// <summary>
    /// Defence tops the held arrows up to the starting amount, and only when they are below it. The
    /// other modes do nothing.
    /// </summary>
    public void RecoverArrowCount()
    {
        switch (this._eInGameMode)
        {
            case InGameMode.Defence:
                if (this._haveArrowCount.GetValue() < DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.Defence_firstArrow))
                {
                    this._haveArrowCount.SetValue(DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.Defence_firstArrow));
                    this.SyncPCArrow();
                    this._NoticeRefreshNumber(InGameRefreshNumberType.ArrowCount, -1);
                }
                break;
            case InGameMode.TargetRange:
                break;
            case InGameMode.Story:
                break;
        }
    }

    public int GetHaveArrowCount()
    {
        return this._haveArrowCount.GetValue();
    }

    /// <summary>
    /// A negative count adds arrows, as ContinueArrowUp does. The display refresh is skipped when
    /// count is zero.
    /// </summary>
    public void UseArrow(int count = 1, int option = -1)
    {
        this._haveArrowCount.SetValue(this._haveArrowCount.GetValue() - count);

        if (count != 0)
        {
            this._NoticeRefreshNumber(InGameRefreshNumberType.ArrowCount, option);
        }
    }

    public bool IsArrowEmpty()
    {
        if (this._haveArrowCount.GetValue() <= 0)
        {
            return true;
        }

        return false;
    }

    public bool IsTimeUp()
    {
        if (this._playTime.GetValue() >= this._modeTimeLimit)
        {
            return true;
        }

        return false;
    }

    public float GetModeTimeLimit()
    {
        return this._modeTimeLimit;
    }

    public void AddLiveArrow(int count = 1)
    {
        this._liveArrowCount += count;
    }

    /// <summary>
    /// Lowers the live count even when this call does not destroy the object, so each arrow must be
    /// reported exactly once.
    /// </summary>
    public void DistroyLiveArrow(GameObject arrowObject, bool objectDestroy = true)
    {
        this._liveArrowCount--;
        if (objectDestroy)
        {
            Destroy(arrowObject);
        }
    }

    public int GetLiveArrowCount()
    {
        return this._liveArrowCount;
    }

    /// <summary>
    /// Linear search by NPC ID. Returns null when no NPC matches.
    /// </summary>
    public NPCCtrl GetNPCCtrl(int npcID)
    {
        for (int i = 0; i < this._npcCtrlList.Count; ++i)
        {
            if (this._npcCtrlList[i].GetID() == npcID)
            {
                return this._npcCtrlList[i];
            }
        }

        return null;
    }

    /// <summary>
    /// In Story only, tells the action controller of every other NPC which NPC died.
    /// </summary>
    public void AlertNpcDead(int npcID)
    {
        if (this._eInGameMode == InGameMode.Story)
        {
            for (int i = 0; i < _npcCtrlList.Count; ++i)
            {
                if (this._npcCtrlList[i].GetID() != npcID)
                {
                    this._npcCtrlList[i]._actionCtrl.AlertOtherNPCDead(npcID);
                }
            }
        }
    }

    public void AttackNPC(AttackType attackType, int npcIdx)
    {
        // npcIdx is a list index, as the nearest-NPC search passes it.
        NPCCtrl killObject = this._npcCtrlList[npcIdx];
        switch (attackType)
        {
            case AttackType.Kill:
                break;
            case AttackType.Lightning:
                killObject.SetDamagePause(true, 2f);
                break;
        }
    }

    /// <summary>
    /// Finds the NPC closest to center on the ground plane within maxDistance that is neither dead
    /// nor damage-paused, attacks it and returns its head object. Returns null when none is in
    /// range. Distances stay squared, so maxDistance is squared once for the comparison, and -1
    /// marks that no candidate has been seen yet.
    /// </summary>
    public GameObject AttackNormalNpcNearestCenter(AttackType attackType, Vector3 center, float maxDistance)
    {
        int idx = -1;
        float minDistanceSqure = -1f;
        float maxDistanceSqure = maxDistance * maxDistance;

        for (int i = 0; i < _npcCtrlList.Count; ++i)
        {
            if (!_npcCtrlList[i]._isDead && !_npcCtrlList[i].NowDamagePause())
            {
                float lateDistance = MyUtil.Get2DDistance_noSQRT(center, _npcCtrlList[i].GetPosition());
                if (lateDistance <= maxDistanceSqure)
                {
                    if (lateDistance < minDistanceSqure || minDistanceSqure == -1f)
                    {
                        minDistanceSqure = lateDistance;
                        idx = i;
                    }
                }
            }
        }

        if (idx > -1)
        {
            AttackNPC(attackType, idx);
            return this._npcCtrlList[idx].GetHeadObject();
        }

        return null;
    }

    /// <summary>
    /// ID of the living NPC nearest the player on the ground plane, with no range limit, or -1 when
    /// none is alive.
    /// </summary>
    public int GetNpcIDNearestPC()
    {
        Vector3 playerPosition = GetPlayerTransform().position;
        int result = -1;
        float minDistanceSqure = -1f;
        for (int i = 0; i < _npcCtrlList.Count; ++i)
        {
            if (!_npcCtrlList[i]._isDead)
            {
                float lateDistance = MyUtil.Get2DDistance_noSQRT(playerPosition, this._npcCtrlList[i].GetPosition());
                if (lateDistance < minDistanceSqure || minDistanceSqure == -1f)
                {
                    minDistanceSqure = lateDistance;
                    result = this._npcCtrlList[i].GetID();
                }
            }
        }

        return result;
    }

    public void RecoverPlayer()
    {
        this._playerCtrl.Recover();
    }

    /// <summary>
    /// Kills every listed NPC with death ID DeadIDType.FirstOrConitnue and Vector3.zero as the
    /// first argument.
    /// </summary>
    public void KillAllMonster()
    {
        for (int i = 0; i < this._npcCtrlList.Count; ++i)
        {
            this._npcCtrlList[i].SetDie(Vector3.zero, (int)DeadIDType.FirstOrConitnue);
        }
    }

    /// <summary>
    /// With isHolyPower, every active NPC is hit regardless of range or walls, and the player is
    /// spared. Otherwise an NPC is hit when its position or its head is within range of center and
    /// CheckRaycast toward its position with the BGObject layer mask returns false.
    /// </summary>
    public void AddExplosionForce(float force, Vector3 center, float range, int deadID, bool isHolyPower = false)
    {
        RaycastHit hit;

        for (int i = 0; i < _npcCtrlList.Count; ++i)
        {
            if (_npcCtrlList[i].gameObject.activeSelf)
            {
                if (isHolyPower)
                {
                    this._npcCtrlList[i].SetDieExplosion(force, center, range, deadID);
                }
                else
                {

                    if (Vector3.Distance(center, this._npcCtrlList[i].GetPosition()) <= range ||
                        Vector3.Distance(center, this._npcCtrlList[i].GetHeadPosition()) <= range)
                    {
                        if (!MyUtil.CheckRaycast(center, this._npcCtrlList[i].GetPosition(), range, out hit,
                                          1 << LayerMask.NameToLayer("BGObject")))
                        {
                            this._npcCtrlList[i].SetDieExplosion(force, center, range, deadID);
                        }
                        else
                        {

                        }
                    }
                }
            }
        }

        if (!isHolyPower)
        {
            // The player is checked the same way by position, but a deadID of -1 spares the
            // player.
            if (deadID != -1)
            {
                if (Vector3.Distance(center, this._playerCtrl.transform.position) <= range)
                {
                    if (!MyUtil.CheckRaycast(center, this._playerCtrl.transform.position, range, out hit,
                                1 << LayerMask.NameToLayer("BGObject")))
                    {
                        this._playerCtrl.ExplosionDamage(force, center, range);
                    }
                }
            }
        }
    }

    public int GetNPCCount()
    {
        return this._npcCtrlList.Count;
    }

    /// <summary>
    /// Pairs NPCs waiting for rebirth with NPCs able to cast resurrection. Each round takes the
    /// closest remaining pair by squared ground distance until one side runs out, and gives the
    /// caster its target's ID. For example, with waiting NPCs A and B, casters X and Y, and A–Y the
    /// shortest distance, A gets Y and then B gets X whatever their distance.
    /// </summary>
    private void MatchUpNPCResurrection()
    {
        int maxCountRebirthCount = this.GetPossibleRebirthNPCPCount();

        if (maxCountRebirthCount > 0)
        {
            int maxCountResurrectionCount = this.GetResurrectionNPCCount();

            if (maxCountResurrectionCount > 0)
            {
                NPCPosInfo[] possibleRebirthInfo = new NPCPosInfo[maxCountRebirthCount];
                NPCPosInfo[] possibleResurrectionInfo = new NPCPosInfo[maxCountResurrectionCount];

                // The counters are reused as fill positions. An NPC that can both rebirth and cast
                // is filed only as rebirth, so some caster slots may stay inactive and are
                // skipped.
                maxCountResurrectionCount = 0;
                maxCountRebirthCount = 0;
                for (int i = 0; i < _npcCtrlList.Count; ++i)
                {
                    if (this._npcCtrlList[i].PossibleRebirth())
                    {
                        possibleRebirthInfo[maxCountRebirthCount].active = true;
                        possibleRebirthInfo[maxCountRebirthCount].npcID = i;
                        Vector3 pos = this._npcCtrlList[i].GetPosition();
                        possibleRebirthInfo[maxCountRebirthCount].postion =
                            new Vector2(pos.x, pos.z);
                        ++maxCountRebirthCount;
                    }
                    else if (this._npcCtrlList[i].PossibleResurrectionSpell())
                    {
                        possibleResurrectionInfo[maxCountResurrectionCount].active = true;
                        possibleResurrectionInfo[maxCountResurrectionCount].npcID = i;
                        Vector3 pos = this._npcCtrlList[i].GetPosition();
                        possibleResurrectionInfo[maxCountResurrectionCount].postion =
                            new Vector2(pos.x, pos.z);
                        ++maxCountResurrectionCount;
                    }
                }

                while (maxCountResurrectionCount > 0 && maxCountRebirthCount > 0)
                {
                    float minInterval = 0.0f;
                    int pairRebirthNpcIdx = -1;
                    int pairResurrectionNpcIdx = -1;
                    for (int i = 0; i < possibleRebirthInfo.Length; ++i)
                    {
                        if (possibleRebirthInfo[i].active)
                        {
                            for (int j = 0; j < possibleResurrectionInfo.Length; ++j)
                            {
                                if (possibleResurrectionInfo[j].active)
                                {
                                    float refInterval = MyUtil.GetDistance_noSQRT(possibleRebirthInfo[i].postion,
                                        possibleResurrectionInfo[j].postion);
                                    // The pairRebirthNpcIdx == -1 test accepts the first active
                                    // pair, so minInterval has a real distance to compare against.
                                    if (pairRebirthNpcIdx == -1 || refInterval < minInterval)
                                    {
                                        minInterval = refInterval;
                                        pairRebirthNpcIdx = i;
                                        pairResurrectionNpcIdx = j;
                                    }
                                }
                            }
                        }
                    }

                    // npcID here is the list index and indexes _npcCtrlList directly, while the
                    // target is passed as the NPC's own ID.
                    this._npcCtrlList[possibleResurrectionInfo[pairResurrectionNpcIdx].npcID]._actionCtrl.SetResurrectionTarget
                        (this._npcCtrlList[possibleRebirthInfo[pairRebirthNpcIdx].npcID].GetID());

                    possibleRebirthInfo[pairRebirthNpcIdx].active = false;
                    possibleResurrectionInfo[pairResurrectionNpcIdx].active = false;
                    --maxCountResurrectionCount;
                    --maxCountRebirthCount;
                }
            }
        }
    }

    public int GetResurrectionNPCCount()
    {
        int count = 0;
        for (int i = 0; i < this._npcCtrlList.Count; ++i)
        {
            if (this._npcCtrlList[i].PossibleResurrectionSpell())
            {
                ++count;
            }
        }

        return count;
    }

    /// <summary>
    /// Index of the first NPC waiting for rebirth, or -1.
    /// </summary>
    public int GetRebirthNPCCtrl()
    {
        for (int i = 0; i < this._npcCtrlList.Count; ++i)
        {
            if (this._npcCtrlList[i].PossibleRebirth())
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Counts the NPCs whose _isDead flag is false. Story completion waits for this to reach zero.
    /// </summary>
    public int GetLiveNPCCount()
    {
        int count = 0;
       
        for (int i = 0; i < this._npcCtrlList.Count; ++i)
        {
            if (this._npcCtrlList[i]._isDead == false)
            {
                ++count;
            }
        }

        return count;
    }

    public int GetPossibleRebirthNPCPCount()
    {
        int count = 0;
        for (int i = 0; i < this._npcCtrlList.Count; ++i)
        {
            if (this._npcCtrlList[i].PossibleRebirth())
            {
                ++count;
            }
        }

        return count;
    }

    /// <summary>
    /// Only NPCs flagged with _chaseWife start chasing.
    /// </summary>
    public void StartChaseToWife()
    {
        for (int i = 0; i < this._npcCtrlList.Count; ++i)
        {
            if (this._npcCtrlList[i]._chaseWife)
            {
                this._npcCtrlList[i].StartChase();
            }
        }
    }

    /// <summary>
    /// Both a check and a countdown: each call spends one in-game frame delta from the grace time,
    /// so calling it from more places would shorten the wait. Returns true while time remains.
    /// </summary>
    public bool WaitExplosion()
    {
        if (this._explosionWaitTime > 0)
        {
            this._explosionWaitTime -= this.GetInGameDeltaTime();
        }
        if (this._explosionWaitTime > 0)
        {
            return true;
        }

        return false;
    }

    public void SetWaitingReviewPopup(bool wait)
    {
        this._bWitingReview = wait;
    }

    public bool GetWaitingReviewPopup()
    {
        return this._bWitingReview;
    }

	/// <summary>
	/// These click handlers only set flags. Update acts on them in the states that check them.
	/// </summary>
	public void OnClickExitButton()
	{
	    this._bExitButton = true;
	}

    public void OnClickRestartButton()
    {
        this._bRestartButton = true;
    }

    public void OnClickNextButton()
    {
        this._bNextButton = true;
    }

    public void PlayerDamage()
    {
        this._playerCtrl.Damage();
    }

    /// <summary>
    /// Uses the player's own position as the center, with range 0.
    /// </summary>
    public void PlayerDamageForce(float force)
    {
        this._playerCtrl.ExplosionDamage(force, this._playerCtrl.transform.position, 0f);
    }

    public PlayerCtrl.PlayerDeadState GetPlayerDeadState()
    {
        return this._playerCtrl.GetDeadState();
    }

    public GameObject GetPlayerObject()
    {
        return this._playerObject;
    }

    public Transform GetPlayerTransform()
    {
        return this._playerTr;
    }

    /// <summary>
    /// Returns Vector3.zero when the scene has no wife.
    /// </summary>
    public Vector3 GetWifePosition()
    {
        if (this._wifeCtrl != null)
        {
            return this._wifeCtrl.GetPosition();
        }

        return Vector3.zero;
    }

    public Vector3 GetObjectScreenPosition(Vector3 objectPos)
    {
        return this._cameraMgr.GetCamere().WorldToScreenPoint(objectPos);
    }

    /// <summary>
    /// The integer form of Random.Range excludes its maximum, so a minimum of 10 and a maximum of
    /// 20 give 10 to 19. Easy difficulty halves the amount with integer division, so 15 becomes 7.
    /// The gold is then added and a gold effect is requested at the mob's screen position.
    /// </summary>
    public void GoldMobDie(Vector3 mobPos, NPCCtrl.NPCLookType lookType)
    {
        int fieldSubidy = UnityEngine.Random.Range(DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.StoryMode_GoldField_MinDropGold), DataMgr.Instance.GetGameSettingData((int)GameConstData.GameSettingData.StoryMode_GoldField_MaxDropGold));
        if (DataMgr.Instance.GetCurrentDifficulty() == 0)
        {
            fieldSubidy /= 2;
        }

        PluginMgr.Instance.AddGold(fieldSubidy);

        this._NoticeCreateGoldEffect(this.GetObjectScreenPosition(mobPos), fieldSubidy);
    }
}
