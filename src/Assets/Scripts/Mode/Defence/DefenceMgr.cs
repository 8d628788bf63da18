/*
 * Spawns and recycles enemy mobs for a defence mode, adds arrows on a timer and runs the
 * multi-step continue (revive) sequence. Each frame Update chooses the Normal or Hard phase driver
 * from DataMgr's defence difficulty, and the driver counts down the shared _mobGeneratorInfo
 * timers and then spawns through CreateMob or GenerateMob, which draw objects from per-type
 * stacks. SetPhase loads the next phase's timers after each wave. When the game state is Over,
 * spawning is switched off until the coroutine chain started by StartDefenceContinue ends in
 * Continue, which reloads the same phase.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using DefenceMobType = DefenceMgr.DefenceMobType;

/// <summary>
/// Only one instance is expected: Awake writes itself into the static instance field, so a second
/// DefenceMgr in a scene would replace the first as the target of static callers.
/// </summary>
public class DefenceMgr : MonoBehaviour
{
    public GameObject _light;
    Light _lightCtrl;

    /// <summary>
    /// The numeric value of each member is used directly as an index into _mobPool and _mobPrefab,
    /// so the order of prefabs in the inspector array must follow this enum order.
    /// </summary>
    public enum DefenceMobType : int
    {
        Normal,
        WeakHead,
        Big,
        LeaderRessurection,
        LeaderAttack,
        Explosion,
        Stone,
    }

    /// <summary>
    /// Initial number of objects created per mob prefab; the score pool starts at twice this (30).
    /// Pools grow past these counts on demand.
    /// </summary>
    private static int _objectMax = 15;

    /// <summary>
    /// One stack per entry in _mobPrefab, indexed by (int)DefenceMobType; inactive mobs wait here
    /// parented under _mobPosition.
    /// </summary>
    private Stack<GameObject>[] _mobPool;
    public GameObject[] _mobPrefab;
    public GameObject _mobPosition;
    public GameObject _mobGenLeft;
    public GameObject _mobGenRight;
    public GameObject _mobUnderCollPrefab;

    public GameObject _pcRecoverEffect;
    ParticleSystem _pcRecoverEffectParticle;

    /// <summary>
    /// The strip between _mobGenLeft and _mobGenRight is divided into a 15 by 22 grid of cells;
    /// GetPositionInArea addresses positions by these cell indices.
    /// </summary>
    const float _xCount = 15;
    const float _yCount = 22;

    /// <summary>
    /// Mutable state of the spawner shared by SetPhase, both phase drivers and GetPositionInArea.
    /// It is a struct held in a field, so it is always changed through _mobGeneratorInfo directly
    /// rather than through a copy.
    /// </summary>
    struct MobGeneratorInfo
    {
        public float xStart;
        public float yStart;
        public float xEnd;
        public float yEnd;
        /// <summary>
        /// Width and height of one grid cell in world units, set once by InitGenInfo; they are
        /// negative when the right marker lies at a lower x or z than the left one.
        /// </summary>
        public float w;
        public float h;

        public int phaseMax;
        /// <summary>
        /// Number of full passes through all phases in Normal difficulty; each pass adds 0.15 to
        /// the speed factor in GenerateMob.
        /// </summary>
        public int loofCount;
        public int currentPhaseIdx;

        /// <summary>
        /// Time left before the current phase starts spawning, in in-game seconds.
        /// </summary>
        public float phaseDelayTimer;
        /// <summary>
        /// In Normal difficulty this counts down between single spawns; in Hard difficulty it is
        /// never counted down and instead acts as the travel time used to derive mob speed.
        /// </summary>
        public float mobGenTimer;
        /// <summary>
        /// In Normal difficulty, the index of the next pattern to spawn in the phase; in Hard
        /// difficulty, 1 marks a big wave and 0 a regular one.
        /// </summary>
        public int mobGenCount;

        public DefenceModePhaseInfo currentPhaseInfo;
        public bool off;

        /// <summary>
        /// Phases since the last Hard big wave; a new big wave can only be rolled once this reaches
        /// the BigWaveMinPhase value.
        /// </summary>
        public int bigWavePhaseCount;
        /// <summary>
        /// Makes the spawn notice fire only once per Hard phase; SetPhase clears it.
        /// </summary>
        public bool noticeMobGenFlag;
    }

    private MobGeneratorInfo             _mobGeneratorInfo;

    /// <summary>
    /// Seconds between automatic arrow grants; the 15 is replaced in Start with a value computed
    /// from settings.
    /// </summary>
    float                                _arrowGenDelay = 15.0f;
    float                                _genDelay;
    float                                _currentDifficultTime;
    float                                _difficultTime = 40.0f;
    int                                  _difficultCount;
    int                                  _totalGenCount;

    /// <summary>
    /// Time accumulated toward the next arrow grant; ArrowGen resets it after each grant and
    /// Continue resets it after a revive.
    /// </summary>
    float                                _arrowGenDelayCurrnetTime;

    // Mob Score
    public GameObject                   _mobScorePrefab;
    /// <summary>
    /// Inactive floating score objects reused by CreateScore and returned by DeleteScore.
    /// </summary>
    private Stack<GameObject>           _mobScorePool;

    int                                 _gameOverGenCount;

    // Number
    public GameObject                   _phaseNumber;
    MyNumber                            _phaseNumberMgr;

    public static DefenceMgr instance;

    /// <summary>
    /// When false, the next GenerateGoldMob call places a guaranteed gold mob instead of rolling;
    /// InitGenInfo sets it false only when the stored defence score for the current difficulty is
    /// zero.
    /// </summary>
    bool                                _genFirstPlayGoldMob = true;

    /// <summary>
    /// Listeners receive the value of mobGenCount, which in Hard difficulty is 1 for a big wave and
    /// 0 otherwise.
    /// </summary>
    public delegate void NoticeGenMob(int count);
    NoticeGenMob _NoticeGenMob;

    //--------------------------------------------------------------------------------

    void Awake()
    {
        // Set in Awake rather than Start so other objects' Start methods can already reach the
        // manager.
        instance = this;

        // Pools are built before any spawn; Start (and so the first phase setup) always runs after
        // every Awake.
        InitPool();

        _arrowGenDelayCurrnetTime = 0;

        _lightCtrl = _light.GetComponent<Light>();

        _pcRecoverEffectParticle = _pcRecoverEffect.GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// Hard shadows are used when DataMgr's flag is on, none otherwise; it is public so it can be
    /// called again after the option changes.
    /// </summary>
    public void SetShadowOption()
    {
        // DataMgr 에서 켤지 여부값 가져옴
        if (!DataMgr.Instance.GetShadowFlag())
        {
            _lightCtrl.shadows = LightShadows.None;
        }
        else
        {
            _lightCtrl.shadows = LightShadows.Hard;
        }
    }

    /// <summary>
    /// Creates _objectMax mobs for every prefab up front so early waves pop existing objects
    /// instead of instantiating mid-game. With 7 prefabs this is 105 mobs plus 30 score objects.
    /// </summary>
    private void InitPool()
    {
        // The pool count follows the prefab array length, so any DefenceMobType value at or beyond
        // that length has no stack to pop from.
        _mobPool = new Stack<GameObject>[_mobPrefab.Length];

        for (int i = 0; i < _mobPool.Length; i++)
        {
            _mobPool[i] = new Stack<GameObject>();

            for (int j = 0; j < _objectMax; j++)
            {
                GameObject pop  = GameObject.Instantiate(_mobPrefab[i]);
                InitDefenceMob(pop, i);

                _mobPool[i].Push(pop);
            }
        }

        //------MobScorePool
        _mobScorePool = new Stack<GameObject>();

        for (int i = 0; i < _objectMax*2; ++i)
        {
            _mobScorePool.Push(CreateMobScoreObject());
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Arrow interval = night arrow count setting × phase time ratio percent ÷ difficulty speed
        // ratio. For example 30 × (50 / 100) = 15, and a speed ratio of 1.5 gives 10 seconds.
        _arrowGenDelay = DataMgr.Instance.GetGameSettingData((int)Setting.Setting_NightArrowCount) * (DataMgr.Instance.GetGameSettingData((int)Setting.Setting_DefenceModePhaseTimeRatio) / 100.0f);
        _arrowGenDelay /= DataMgr.Instance.GetDifficultySpeedRatio();

        _currentDifficultTime = _difficultTime;
        _difficultCount = 0;

        // InitGenInfo reads the spawn marker positions and calls SetPhase, so the first phase's
        // timers are ready before the first Update.
        InitGenInfo();

        SetShadowOption();
    }

    // Update is called once per frame
    void Update()
    {
        // Only the Normal and Hard values drive spawning; for any other difficulty value no mobs
        // are spawned, though arrows are still granted.
        switch (DataMgr.Instance.GetDefenceDifficulty())
        {
            case (int)DefenceDifficulty.Normal:
                {
                    UpdatePhase_Diff_0();
                }
                break;
            case (int)DefenceDifficulty.Hard:
                {
                    UpdatePhase_Diff_1();
                }
                break;
        }

        // Arrow grants run every frame after the spawn step, regardless of which difficulty branch
        // ran.
        ArrowGen();
    }

    /// <summary>
    /// Delegates are combined, so each registration adds a listener; nothing here removes them.
    /// </summary>
    public void AddNoticeGenMob(NoticeGenMob func)
    {
        _NoticeGenMob += func;
    }

    /// <summary>
    /// Resets the spawner to phase 0 of loop 0 and computes the cell size from the marker
    /// transforms' x and z (the marker's z is stored as the grid's y).
    /// </summary>
    private void InitGenInfo()
    {
        _mobGeneratorInfo.xStart = _mobGenLeft.transform.position.x;
        _mobGeneratorInfo.yStart = _mobGenLeft.transform.position.z;
        _mobGeneratorInfo.xEnd = _mobGenRight.transform.position.x;
        _mobGeneratorInfo.yEnd = _mobGenRight.transform.position.z;
        // For example, markers at x = -7.5 and x = 7.5 give w = 15 / 15 = 1 world unit per column.
        _mobGeneratorInfo.w = (_mobGeneratorInfo.xEnd - _mobGeneratorInfo.xStart) / _xCount;
        _mobGeneratorInfo.h = (_mobGeneratorInfo.yEnd - _mobGeneratorInfo.yStart) / _yCount;
        _mobGeneratorInfo.phaseMax = DataMgr.Instance.GetDefenceModePhaseMax();
        _mobGeneratorInfo.loofCount = 0;
        _mobGeneratorInfo.currentPhaseIdx = 0;
        _mobGeneratorInfo.bigWavePhaseCount = 0;
        _mobGeneratorInfo.noticeMobGenFlag = false;
        // SetPhase reads currentPhaseIdx and the counters, so they must be reset before this call.
        SetPhase();
        _mobGeneratorInfo.off = false;

        if (DataMgr.Instance.GetDefenceLevelScore(DataMgr.Instance.GetDefenceDifficulty()) == 0)
        {
            _genFirstPlayGoldMob = false;
        }
    }

    /// <summary>
    /// Called at the end of the revive sequence. currentPhaseIdx was not advanced when the game
    /// ended, so the phase that was running is loaded again from the start.
    /// </summary>
    private void Continue()
    {
        SetPhase();
        _mobGeneratorInfo.off = false;
        _arrowGenDelayCurrnetTime = 0.0f;
        // Restores the player's arrows in addition to resetting the arrow grant timer.
        InGameMgr.instance.RecoverArrowCount();
    }

    /// <summary>
    /// Scales a data time value by the phase time ratio percent and divides by the difficulty speed
    /// ratio. For example 4 × (150 / 100) / 1.2 = 5 seconds.
    /// </summary>
    private float GetDefenceModeTime(float timeValue)
    {
        return timeValue * (DataMgr.Instance.GetGameSettingData((int)Setting.Setting_DefenceModePhaseTimeRatio) / 100.0f) / DataMgr.Instance.GetDifficultySpeedRatio();
    }

    /// <summary>
    /// Chooses the delay before the next Normal-difficulty spawn from the phase's delay type.
    /// </summary>
    private void SetMobGenTimer()
    {
        switch (_mobGeneratorInfo.currentPhaseInfo.mobGenDelayType)
        {
            // Zero delay lets the whole pattern list spawn on the first frame after the phase
            // delay ends.
            case DefenceModePhaseInfo.MobGenDelayType.All:
                {
                    _mobGeneratorInfo.mobGenTimer = 0.0f;
                }
                break;
            case DefenceModePhaseInfo.MobGenDelayType.Fix:
                {
                    _mobGeneratorInfo.mobGenTimer = GetDefenceModeTime(_mobGeneratorInfo.currentPhaseInfo.mobGenDelayTime.GetValue());
                }
                break;
            // Picks a delay between the phase's minimum and its main delay value, then applies the
            // same time scaling.
            case DefenceModePhaseInfo.MobGenDelayType.Random:
                {
                    _mobGeneratorInfo.mobGenTimer = GetDefenceModeTime(Random.Range(_mobGeneratorInfo.currentPhaseInfo.mobGenDelayTimeMin.GetValue(), _mobGeneratorInfo.currentPhaseInfo.mobGenDelayTime.GetValue()));
                }
                break;
        }
    }

    /// <summary>
    /// Loads timers and counters for the phase at currentPhaseIdx; the Normal branch reads its
    /// table row, the Hard branch derives everything from the balance data.
    /// </summary>
    private void SetPhase()
    {
        switch (DataMgr.Instance.GetDefenceDifficulty())
        {
            case (int)DefenceDifficulty.Normal:
                {
                    _mobGeneratorInfo.currentPhaseInfo = DataMgr.Instance.GetDefenceModePhaseInfo(_mobGeneratorInfo.currentPhaseIdx);
                    // The phase delay runs first; the spawn timer set next only starts counting
                    // once it reaches zero.
                    _mobGeneratorInfo.phaseDelayTimer = GetDefenceModeTime(_mobGeneratorInfo.currentPhaseInfo.delayTime.GetValue());

                    SetMobGenTimer();

                    _mobGeneratorInfo.mobGenCount = 0;
                }
                break;
            case (int)DefenceDifficulty.Hard:
                {
                    // Both counters are reset before the big-wave roll below may set mobGenCount
                    // to 1.
                    _mobGeneratorInfo.mobGenCount = 0;
                    _mobGeneratorInfo.noticeMobGenFlag = false;

                    // Phase length = night arrow count × PhaseDelay / 10. For example 30 × (20 ×
                    // 0.1) = 60 seconds before time scaling.
                    float commonValue = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.PhaseInfo, (int)DefenceLevel2BalanceInfo.PhaseInfo.PhaseDelay) * 0.1f;
                    float phaseTime = DataMgr.Instance.GetGameSettingData((int)Setting.Setting_NightArrowCount) * commonValue;

                    // The first Hard phase starts after only 0.3 seconds, and that 0.3 is taken
                    // off its travel time so mobs still arrive on the same schedule.
                    if (_mobGeneratorInfo.currentPhaseIdx == 0)
                    {
                        _mobGeneratorInfo.phaseDelayTimer = 0.3f;
                        // Travel time = scaled phase time × MobGenTime / 10 − 0.3. For example
                        // scaled 60 s with MobGenTime 5 gives 60 × 0.5 − 0.3 = 29.7 seconds.
                        _mobGeneratorInfo.mobGenTimer = GetDefenceModeTime(phaseTime) * (DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.PhaseInfo, (int)DefenceLevel2BalanceInfo.PhaseInfo.MobGenTime) * 0.1f) - _mobGeneratorInfo.phaseDelayTimer;
                    }
                    else
                    {
                        // For later phases the travel time is the phase delay × MobGenTime / 10;
                        // with a 60 s delay and MobGenTime 5 that is 30 seconds.
                        _mobGeneratorInfo.phaseDelayTimer = GetDefenceModeTime(phaseTime);
                        _mobGeneratorInfo.mobGenTimer = _mobGeneratorInfo.phaseDelayTimer * (DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.PhaseInfo, (int)DefenceLevel2BalanceInfo.PhaseInfo.MobGenTime) * 0.1f);

                        bool bigWave = false;
                        int bigWavePhaseCount = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.PhaseInfo, (int)DefenceLevel2BalanceInfo.PhaseInfo.BigWaveMinPhase);
                        int probabilityHigh = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.PhaseInfo, (int)DefenceLevel2BalanceInfo.PhaseInfo.BigWaveByPhaseHigh);
                        int bigWaveProbability = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.PhaseInfo, (int)DefenceLevel2BalanceInfo.PhaseInfo.BigWaveByPhaseHighProbability);

                        // A big wave happens either after enough phases without one plus a
                        // successful roll, or when the player holds more arrows than a threshold
                        // and a second roll exceeds its limit.
                        if ((_mobGeneratorInfo.bigWavePhaseCount >= bigWavePhaseCount) && Random.Range(0, probabilityHigh) < bigWaveProbability)
                        {
                            bigWave = true;
                        }
                        else if (InGameMgr.instance.GetHaveArrowCount() > DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.PhaseInfo, (int)DefenceLevel2BalanceInfo.PhaseInfo.BigWaveByMaxArrowCountLow) &&
                                    Random.Range(0, DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.PhaseInfo, (int)DefenceLevel2BalanceInfo.PhaseInfo.BigWaveByMaxArrowCountProbabilityLow)) > DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.PhaseInfo, (int)DefenceLevel2BalanceInfo.PhaseInfo.BigWaveByMaxArrowCountHigh))
                        {
                            bigWave = true;
                        }

                        // Only a big wave resets the phase counter; the wave is marked by
                        // mobGenCount = 1, which UpdatePhase_Diff_1 reads to enlarge the wave and
                        // passes to the notice listeners.
                        if (bigWave)
                        {
                            _mobGeneratorInfo.bigWavePhaseCount = 0;
                            _mobGeneratorInfo.mobGenCount = 1;
                        }
                    }
                } 
                break;
        }
    }

    /// <summary>
    /// Shared spawn path for Hard-difficulty and gold mobs: pops a pooled object, gives it the next
    /// running ID, registers it with InGameMgr and activates it only after initialisation.
    /// </summary>
    private void CreateMob(DefenceMobType type, Vector3 pos, float speed, Vector3[] targetPosition, bool isGold)
    {
        GameObject mob = PopMob(type);

        mob.transform.parent = InGameMgr.instance._npcGroup.transform;

        NPCCtrl ctrl = mob.GetComponent<NPCCtrl>();
        // _totalGenCount grows by one per spawn and is never reset here, so IDs stay unique across
        // phases and revives.
        ctrl.SetID(_totalGenCount);

        InGameMgr.instance.AddNPCCtrlToList(ctrl);

        ctrl.InitDefenceModeNPC(pos, targetPosition, speed, isGold);
        mob.SetActive(true);

        ++_totalGenCount;
    }

    /// <summary>
    /// Rolls a value in [0, BaseRange) and scans the mob type table from BaseProbability in
    /// (threshold, type) pairs, returning the type of the first threshold not below the roll. With
    /// pairs (60, Normal), (90, Big), a roll of 75 returns Big.
    /// </summary>
    private DefenceMobType GetLevel2BaseMobType()
    {
        int probability = Random.Range(0, DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobTypeInfo, (int)DefenceLevel2BalanceInfo.MobTypeInfo.BaseRange));

        int size = DataMgr.Instance.GetDef2bDataLenth(DefenceLevel2BalanceInfo.DataType.MobTypeInfo);
        for (int i=(int)DefenceLevel2BalanceInfo.MobTypeInfo.BaseProbability; i< size; i+=2)
        {
            if (probability <= DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobTypeInfo, i))
            {
                return (DefenceMobType)DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobTypeInfo, i+1);
            }
        }

        // Reached when the roll is above every threshold in the table.
        return DefenceMobType.Normal;
    }

    // 금몹 생성
    private void GenerateGoldMob()
    {
        Vector3 pos;
        // Speed = MoveSpeed / 10 plus a random extra between RandomMoveSpeedLow / 10 and
        // RandomMoveSpeedHigh / 10.
        float speed = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.GoldMobInfo, (int)DefenceLevel2BalanceInfo.GoldMobInfo.MoveSpeed) * 0.1f + Random.Range(DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.GoldMobInfo, (int)DefenceLevel2BalanceInfo.GoldMobInfo.RandomMoveSpeedLow) * 0.1f, DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.GoldMobInfo, (int)DefenceLevel2BalanceInfo.GoldMobInfo.RandomMoveSpeedHigh) * 0.1f);

        int probability = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.GoldMobInfo, (int)DefenceLevel2BalanceInfo.GoldMobInfo.HaveGoldNomalGenMobGenRange);

        if (DataMgr.Instance.GetDefenceDifficulty() == (int)DefenceDifficulty.Normal)
        {
            probability = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.GoldMobInfo, (int)DefenceLevel2BalanceInfo.GoldMobInfo.NormalGenMobGenRange);
        }

        // On Easy the chance is scaled by GenRangeRatio percent; 400 × 50 × 0.01 gives 200.
        if (DataMgr.Instance.GetCurrentDifficulty() == (int)GameDifficult.Easy)
        {
            probability = (int)(probability * (DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.GoldMobInfo, (int)DefenceLevel2BalanceInfo.GoldMobInfo.GenRangeRatio) * 0.01f));
        }

        // The guaranteed first-play gold mob ignores the chance roll and spawns at the centre of
        // cells 1..12 in row 4; the method returns without also rolling for a normal gold mob.
        if (!_genFirstPlayGoldMob)
        {
            // 첫 플레이에서 가치있는 npc 소환
            _genFirstPlayGoldMob = true;

            pos = GetPositionInArea(1, 4, 12, 4);
            CreateMob(DefenceMobType.Normal, pos, DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.GoldMobInfo, (int)DefenceLevel2BalanceInfo.GoldMobInfo.FirstPlayGenMobMoveSpeed) * 0.1f, null, true);

            return;
        }

        // The gold mob appears when a roll in [0, GenMobLimitRange) is below the chosen chance
        // value.
        if (Random.Range(0,DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.GoldMobInfo, (int)DefenceLevel2BalanceInfo.GoldMobInfo.GenMobLimitRange)) < probability)
        {
            int randomIndex = Random.Range(0, DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.GoldMobInfo, (int)DefenceLevel2BalanceInfo.GoldMobInfo.LeftRightGenRange));
            int sectionCount = 3;
            // Each block of 300 in the roll picks one row of the table below; a roll of 650 gives
            // unit 2, while any unit of 3 or more falls through to the centre spawn.
            int randomUnit = randomIndex / 300;
            if (randomUnit < sectionCount)
            {
                // Each of the three units uses eight entries: the start cell rectangle (startX,
                // startY, endX, endY) followed by the target cell rectangle. Unit 1, for example,
                // reads entries 8 to 15.
                int[] startEnd = new int[12 * 2]{0, 12, 0, 13,
                                                13, 11, 13, 12,
                                                11, 7, 12, 8,
                                                0, 13, 1, 14,
                                                0, 8, 1, 9,
                                                11, 15, 12, 16};
                // The start position is the centre of the unit's start rectangle; the target
                // centre below is passed as the mob's single waypoint.
                pos = GetPositionInArea(startEnd[randomUnit * 8 + 0], startEnd[randomUnit * 8 + 1], startEnd[randomUnit * 8 + 2], startEnd[randomUnit * 8 + 3]);

                // npc 황금 왼 or 오른쪽 배치 -> 플레이어 반대쪽 이동
                Vector3 targetCenterPos = new Vector3[] { GetPositionInArea(startEnd[randomUnit * 8 + 4], startEnd[randomUnit * 8 + 5], startEnd[randomUnit * 8 + 6], startEnd[randomUnit * 8 + 7])} [0];
                // Side-spawned gold mobs have their speed multiplied by LeftRightMobSpeedRatio /
                // 10.
                speed *= DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.GoldMobInfo, (int)DefenceLevel2BalanceInfo.GoldMobInfo.LeftRightMobSpeedRatio) * 0.1f;

                CreateMob(DefenceMobType.Normal, pos, speed, new Vector3[] { targetCenterPos }, true);
            }
            else
            {
                // Same centre spawn as the first-play mob, but with the rolled speed and no
                // waypoint.
                pos = GetPositionInArea(1, 4, 12, 4);

                CreateMob(DefenceMobType.Normal, pos, speed, null, true);
            }
        }
    }

    /// <summary>
    /// Hard-difficulty driver: waits out the phase delay, then spawns the whole wave, the special
    /// mobs and a possible gold mob in one frame and loads the next phase. Phases are not wrapped
    /// here; currentPhaseIdx keeps growing and raises mob count and speed.
    /// </summary>
    private void UpdatePhase_Diff_1()
    {
        if (_mobGeneratorInfo.off)
        {
            return;
        }

        if (_mobGeneratorInfo.phaseDelayTimer > 0)
        {
            _mobGeneratorInfo.phaseDelayTimer -= InGameMgr.instance.GetInGameDeltaTime();

            // Listeners are told about the wave half a second before it spawns.
            if (!_mobGeneratorInfo.noticeMobGenFlag && _mobGeneratorInfo.phaseDelayTimer <= (float)0.5)
            {
                _mobGeneratorInfo.noticeMobGenFlag = true;

                if (_NoticeGenMob != null)
                {
                    _NoticeGenMob(_mobGeneratorInfo.mobGenCount);
                }
            }
        }

        // Runs in the same frame as the countdown, so a wave spawns on the frame its delay crosses
        // zero.
        if (_mobGeneratorInfo.phaseDelayTimer <= 0)
        {
            // Base count = AddMinMobPhase plus a random integer in [0, AddRandomMobPhaseRange).
            int numberOfMobs = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobCountInfo, (int)DefenceLevel2BalanceInfo.MobCountInfo.AddMinMobPhase);

            numberOfMobs += Random.Range(0, DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobCountInfo, (int)DefenceLevel2BalanceInfo.MobCountInfo.AddRandomMobPhaseRange));

            // Big wave scaling, e.g. 7 mobs with BigWaveRatio 15 gives (int)(7 × 1.5) = 10.
            if (_mobGeneratorInfo.mobGenCount == 1)
            {
                numberOfMobs = (int)(numberOfMobs * DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.PhaseInfo, (int)DefenceLevel2BalanceInfo.PhaseInfo.BigWaveRatio) * 0.1f);
            }

            // Adds phase × AddMobProgress percent, truncated; phase 4 with a value of 50 adds 2.
            numberOfMobs += (int)(_mobGeneratorInfo.currentPhaseIdx * DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobCountInfo, (int)DefenceLevel2BalanceInfo.MobCountInfo.AddMobProgress) * 0.01f);

            // 좌표 계산 시작
            float xStart = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobPositionInfo, (int)DefenceLevel2BalanceInfo.MobPositionInfo.MinXStart);
            xStart += Random.Range(DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobPositionInfo, (int)DefenceLevel2BalanceInfo.MobPositionInfo.RandomXStartMin), DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobPositionInfo, (int)DefenceLevel2BalanceInfo.MobPositionInfo.RandomXStartMax));
            float xLenth = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobPositionInfo, (int)DefenceLevel2BalanceInfo.MobPositionInfo.XLenth);
            // The x range is split into one equal slot per mob, and each mob is shifted by up to
            // RandomOffsetWidthRatio percent of a slot. With XLenth 120 and 12 mobs the slot is 10
            // and an offset ratio of 30 gives ±3.
            float interval = xLenth / numberOfMobs;
            float xRandomOffset = interval * DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobPositionInfo, (int)DefenceLevel2BalanceInfo.MobPositionInfo.RandomOffsetWidthRatio) * 0.01f;
            // 좌표 계산 끝

            // speed 계산 시작
            float speed = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobSpeedInfo, (int)DefenceLevel2BalanceInfo.MobSpeedInfo.Speed);
            Vector3 playerPos = InGameMgr.instance.GetPlayerTransform().position;

            // The Speed data value is used both as spawn distance from the player and as the
            // distance to cover; dividing by the travel time gives the base move speed, e.g. 20 /
            // 8 = 2.5.
            float totalTimeSec = speed / _mobGeneratorInfo.mobGenTimer;     // _mobGeneratorInfo.mobGenTimer는 이동속도(초)
            // GenTimeOffset percent of the base speed sets the random spread; 2.5 with 20 gives
            // 0.5, applied below as ±0.25.
            float randomSpeed = totalTimeSec * DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobSpeedInfo, (int)DefenceLevel2BalanceInfo.MobSpeedInfo.GenTimeOffset) * 0.01f;

            // Grows by SpeedMagnification thousandths per phase, e.g. 1 + 20 × 0.001 × 10 = 1.2 at
            // phase 10, plus a random amount up to phase ÷ (RandomSpeed / 10).
            float speedMagnification = 1.0f + DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobSpeedInfo, (int)DefenceLevel2BalanceInfo.MobSpeedInfo.SpeedMagnification) * 0.001f * _mobGeneratorInfo.currentPhaseIdx;
            speedMagnification += Random.Range(0, _mobGeneratorInfo.currentPhaseIdx / (DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobSpeedInfo, (int)DefenceLevel2BalanceInfo.MobSpeedInfo.RandomSpeed) * 0.1f));
            float maxSpeedMagnification = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobSpeedInfo, (int)DefenceLevel2BalanceInfo.MobSpeedInfo.MaxSpeedMagnification) * 0.1f;

            // The factor is capped at MaxSpeedMagnification / 10, so late phases stop getting
            // faster.
            if (speedMagnification > maxSpeedMagnification)
            {
                speedMagnification = maxSpeedMagnification;
            }
            // speed 계산 끝

            // 랜덤 거리 값 기획
            float randomLength = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.MobSpeedInfo, (int)DefenceLevel2BalanceInfo.MobSpeedInfo.RandomYLenth);

            // Each mob gets its own slot, jittered distance and speed, and a type drawn from
            // GetLevel2BaseMobType.
            for (int i = 0; i < numberOfMobs; ++i)
            {
                float rnadomAddRange = xStart + interval * i + Random.Range(-xRandomOffset, xRandomOffset);

                // Spawn distance in front of the offset direction is the Speed value plus a random
                // extra up to RandomYLenth.
                Vector3 offset = new Vector3(0, 0, speed + Random.Range(0, randomLength));

                Vector3 pos = playerPos + MyUtil.RotateVectorYAngle(offset, rnadomAddRange);
                // Per-mob speed = (base speed ± half the spread) × the phase factor, e.g. (2.5 +
                // 0.1) × 1.2 = 3.12.
                float moveSpeed = (totalTimeSec + Random.Range(-randomSpeed * 0.5f, randomSpeed * 0.5f)) * speedMagnification;

                DefenceMobType mobType = GetLevel2BaseMobType();
                CreateMob(mobType, pos, moveSpeed, null, false);
            }

            // 특수몹
            int specialMobCount = 1 + Random.Range(0, _mobGeneratorInfo.currentPhaseIdx / DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.SpecialMobInfo, (int)DefenceLevel2BalanceInfo.SpecialMobInfo.SpecialMobAppearPhaseRandomRange));

            // Special mob count starts at 1 plus a random integer below phase ÷
            // SpecialMobAppearPhaseRandomRange (integer division), and the roll below may add one
            // more.
            int probabilityHigh = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.SpecialMobInfo, (int)DefenceLevel2BalanceInfo.SpecialMobInfo.SpecialMonsterProbabilityRange);
            int probabilityLow = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.SpecialMobInfo, (int)DefenceLevel2BalanceInfo.SpecialMobInfo.SpecialMobAppearShapeProbability);

            if (Random.Range(0, probabilityHigh) < probabilityLow)
            {
                ++specialMobCount;
            }

            float specialMobSpeedlow = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.SpecialMobSpeedInfo, (int)DefenceLevel2BalanceInfo.SpecialMobSpeedInfo.MinSpeedMagnification) * 0.1f;
            float specialMobSpeedhigh = DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.SpecialMobSpeedInfo, (int)DefenceLevel2BalanceInfo.SpecialMobSpeedInfo.MaxSpeedMagnification) * 0.1f;

            for (int i=0; i<specialMobCount; ++i)
            {
                // The roll uses the integer overload of Random.Range, so the value is a whole
                // number in [0, range).
                float specialMobProbability = Random.Range(0, DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.SpecialMobInfo, (int)DefenceLevel2BalanceInfo.SpecialMobInfo.SpecialMonsterProbabilityRange)); 

                int lenth = DataMgr.Instance.GetDef2bDataLenth(DefenceLevel2BalanceInfo.DataType.SpecialMobInfo);

                // Same (threshold, type) pair scan as for base mobs, starting at
                // LeaderResurrectionMonsterMinProbability; if the roll is above every threshold no
                // special mob is spawned for this iteration.
                for(int j=(int)DefenceLevel2BalanceInfo.SpecialMobInfo.LeaderResurrectionMonsterMinProbability; j<lenth; j+=2)
                {
                    if (specialMobProbability <= DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.SpecialMobInfo, j))
                    {
                        float xPos = (float)(xStart + Random.Range(0, xLenth)); 
                        Vector3 offset = new Vector3(0, 0, speed + Random.Range(0, randomLength));
                        Vector3 pos = playerPos + MyUtil.RotateVectorYAngle(offset, xPos);

                        // Special mobs use their own random speed factor between the Min and Max
                        // magnification / 10 rather than the phase factor.
                        float moveSpeed = totalTimeSec * Random.Range(specialMobSpeedlow, specialMobSpeedhigh);


                        CreateMob((DefenceMobType)DataMgr.Instance.GetDef2BData(DefenceLevel2BalanceInfo.DataType.SpecialMobInfo, j + 1), pos, moveSpeed, null, false);

                        break;
                    }
                }
            }

            // 황금몹 생성
            GenerateGoldMob();

            // When the game has ended the spawner is switched off before the phase index advances,
            // so Continue reloads the same phase.
            if (InGameMgr.instance.GetInGameState() == InGameMgr.InGameState.Over)
            {
                _mobGeneratorInfo.off = true;
                return;
            }

            // Advancing the big-wave counter here lets SetPhase compare it against BigWaveMinPhase
            // for the next phase.
            ++_mobGeneratorInfo.currentPhaseIdx;
            ++_mobGeneratorInfo.bigWavePhaseCount;

            SetPhase();
        }
    }

    /// <summary>
    /// Normal-difficulty driver: waits out the phase delay, then spawns the phase's patterns either
    /// all at once or one per spawn timer, then spawns a possible gold mob and moves to the next
    /// phase.
    /// </summary>
    private void UpdatePhase_Diff_0()
    {
        if (_mobGeneratorInfo.off)
        {
            return;
        }

        // Each timer only counts down while positive; the spawn check below uses the value after
        // the decrement, so spawning can start in the same frame.
        if (_mobGeneratorInfo.phaseDelayTimer > 0)
        {
            _mobGeneratorInfo.phaseDelayTimer -= InGameMgr.instance.GetInGameDeltaTime();
        }
        
        if (_mobGeneratorInfo.phaseDelayTimer <= 0)
        {
            // The spawn timer only starts counting once the phase delay has reached zero.
            if (_mobGeneratorInfo.mobGenTimer > 0)
            {
                _mobGeneratorInfo.mobGenTimer -= InGameMgr.instance.GetInGameDeltaTime();
            }

            if (_mobGeneratorInfo.mobGenTimer <= 0)
            {
                DefenceModePhaseInfo.MobGenDelayType mobGenDelayType = _mobGeneratorInfo.currentPhaseInfo.mobGenDelayType;
                // With the All type every pattern spawns in this one frame and mobGenCount jumps
                // to the list length, which ends the phase immediately.
                if (mobGenDelayType == DefenceModePhaseInfo.MobGenDelayType.All)
                {
                    for(int i=0; i<_mobGeneratorInfo.currentPhaseInfo.mobPatternIDList.Length; ++i)
                    {
                        GenerateMob(_mobGeneratorInfo.currentPhaseInfo.mobPatternIDList[i].GetValue(), _mobGeneratorInfo.currentPhaseInfo.mobLevel.GetValue(), _mobGeneratorInfo.loofCount, _mobGeneratorInfo.currentPhaseInfo.mobGenSubMobType);
                    }

                    _mobGeneratorInfo.mobGenCount = _mobGeneratorInfo.currentPhaseInfo.mobPatternIDList.Length;
                }
                else
                {
                    // Otherwise the pattern at mobGenCount spawns and a fresh delay is drawn
                    // before the count advances.
                    GenerateMob(_mobGeneratorInfo.currentPhaseInfo.mobPatternIDList[_mobGeneratorInfo.mobGenCount].GetValue(), _mobGeneratorInfo.currentPhaseInfo.mobLevel.GetValue(), _mobGeneratorInfo.loofCount, _mobGeneratorInfo.currentPhaseInfo.mobGenSubMobType);

                    SetMobGenTimer();

                    ++_mobGeneratorInfo.mobGenCount;
                }

                // An empty pattern list ends the phase on its first spawn frame only for the All
                // type; for the other types the indexing above runs first.
                if (_mobGeneratorInfo.mobGenCount >= _mobGeneratorInfo.currentPhaseInfo.mobPatternIDList.Length)
                {
                    // 황금몹 생성
                    GenerateGoldMob();

                    if (InGameMgr.instance.GetInGameState() == InGameMgr.InGameState.Over)
                    {
                        _mobGeneratorInfo.off = true;
                        return;
                    }

                    ++_mobGeneratorInfo.currentPhaseIdx;

                    // After the last phase the index wraps to 0 and loofCount grows, so later
                    // loops replay the phases with faster mobs.
                    if (_mobGeneratorInfo.currentPhaseIdx >= _mobGeneratorInfo.phaseMax)
                    {
                        _mobGeneratorInfo.currentPhaseIdx = 0;
                        ++_mobGeneratorInfo.loofCount;
                    }

                    SetPhase();
                }
            }
        }
    }

    /// <summary>
    /// Converts an inclusive cell rectangle to a world position on the y = 0 plane, either its
    /// centre or a random point inside. With xStart 0 and w 1, cells 1..12 span x from 1 to 13 and
    /// the centre is 7.
    /// </summary>
    private Vector3 GetPositionInArea(int startX, int startY, int endX, int endY, bool bRandom = false)
    {
        Vector3 retValue = Vector3.zero;

        float xStart = (_mobGeneratorInfo.xStart + startX * _mobGeneratorInfo.w);
        // Adding one more cell width makes endX inclusive; the same is done for endY below.
        float xEnd = (_mobGeneratorInfo.xStart + endX * _mobGeneratorInfo.w) + _mobGeneratorInfo.w;

        float yStart = (_mobGeneratorInfo.yStart + startY * _mobGeneratorInfo.h);
        float yEnd = (_mobGeneratorInfo.yStart + endY * _mobGeneratorInfo.h) + _mobGeneratorInfo.h;

        if (bRandom)
        {
            retValue = new Vector3(Random.Range(xStart, xEnd), 0, Random.Range(yEnd, yStart));
        }
        else
        {
            // Centre of the rectangle; the vertical grid axis maps to world z.
            retValue = new Vector3(xStart + (xEnd - xStart) * 0.5f, 0, yStart + (yEnd - yStart) * 0.5f);
        }

        return retValue;
    }

    /// <summary>
    /// Turns one area entry of a pattern into a world position; Empty returns the origin.
    /// </summary>
    private Vector3 GetMobAreaPosition(DefenceModeAreaInfo areaInfo)
    {
        Vector3 retValue = Vector3.zero;

        switch (areaInfo.areaType)
        {
            case DefenceModeAreaInfo.AreaType.Empty:
                break;
            case DefenceModeAreaInfo.AreaType.Center:
                {
                    DefenceModeArea defenceArea = DataMgr.Instance.GetDefenceArea(areaInfo.areaTypeIdx[0].GetValue());
                    retValue = GetPositionInArea(defenceArea.startX.GetValue(), defenceArea.startY.GetValue(), defenceArea.endX.GetValue(), defenceArea.endY.GetValue());
                }
                break;
            case DefenceModeAreaInfo.AreaType.Random:
                {
                    // Random picks one of the listed areas and then a random point inside it;
                    // Center and WorldPosition only read the first index.
                    int index = Random.Range(0, areaInfo.areaTypeIdx.Length);

                    DefenceModeArea defenceArea = DataMgr.Instance.GetDefenceArea(areaInfo.areaTypeIdx[index].GetValue());

                    retValue = GetPositionInArea(defenceArea.startX.GetValue(), defenceArea.startY.GetValue(), defenceArea.endX.GetValue(), defenceArea.endY.GetValue(), true);
                }
                break;
            case DefenceModeAreaInfo.AreaType.WorldPosition:
                {
                    DefenceModeArea defenceArea = DataMgr.Instance.GetDefenceArea(areaInfo.areaTypeIdx[0].GetValue());

                    // WorldPosition stores coordinates in hundredths, so startX 250 and startY
                    // -100 give world (2.5, 0, -1).
                    retValue = new Vector3(defenceArea.startX.GetValue() / 100.0f, 0, defenceArea.startY.GetValue() / 100.0f);
                } 
                break;
        }

        return retValue;
    }

    /// <summary>
    /// Spawns one pattern in Normal difficulty; the first moving area gives the start position and
    /// every later area becomes a waypoint.
    /// </summary>
    private void GenerateMob(int mobPatternKey, int mobLevel, int loofCount, DefenceModePhaseInfo.MobGenSubMobType subMobType = DefenceModePhaseInfo.MobGenSubMobType.None)
    {
        DefenceMobPatternInfo mobPatternInfo = DataMgr.Instance.GetDefenceMobPatternInfo(mobPatternKey);

        // Start is computed once, so every sub-mob of this call is placed relative to the same
        // point.
        Vector3 startPos = GetMobAreaPosition(mobPatternInfo.movingAreaList[0]);
        
        float angle = 0;

        // Each i from 0 up to the numeric value of subMobType is cast back to MobGenSubMobType, so
        // a higher sub-type also spawns the mobs of every lower value, one mob per value.
        for (int i = 0; i <= (int)subMobType; ++i)
        {
            GameObject mob = PopMob(mobPatternInfo.defenceMobType);

            mob.transform.parent = InGameMgr.instance._npcGroup.transform;

            NPCCtrl ctrl = mob.GetComponent<NPCCtrl>();
            ctrl.SetID(_totalGenCount);

            InGameMgr.instance.AddNPCCtrlToList(ctrl);

            Vector3 pos = startPos;

            // None keeps the start position; the other cases rotate it around the player's
            // position.
            switch ((DefenceModePhaseInfo.MobGenSubMobType)i)
            {
                case DefenceModePhaseInfo.MobGenSubMobType.None:
                    break;
                case DefenceModePhaseInfo.MobGenSubMobType.Left:
                    {
                        angle = Random.Range(DataMgr.Instance.PCMultishoAngle() * 0.3f, DataMgr.Instance.PCMultishoAngle() + 1);

                        // The angle is random, between 30 percent of the multishot angle and that
                        // angle plus one, and the mob is placed on the negative side.
                        pos = MyUtil.RotateVectorYAngleWithCenter(InGameMgr.instance.GetPlayerTransform().position, startPos, -angle);
                    }
                    break;
                case DefenceModePhaseInfo.MobGenSubMobType.LR:
                    {
                        // LR reuses the angle set by the Left case earlier in this loop to place a
                        // mirrored mob on the positive side; it stays zero if no Left case has
                        // run.
                        pos = MyUtil.RotateVectorYAngleWithCenter(InGameMgr.instance.GetPlayerTransform().position, startPos, angle);
                    }
                    break;
            }

            Vector3[] movingAreaPosition = null;

            // Waypoints are rebuilt for every sub-mob, so Random areas can give each mob a
            // different path.
            if (mobPatternInfo.movingAreaList.Length > 1)
            {
                movingAreaPosition = new Vector3[mobPatternInfo.movingAreaList.Length - 1];

                for (int j = 0; j < (mobPatternInfo.movingAreaList.Length - 1); ++j)
                {
                    movingAreaPosition[j] = GetMobAreaPosition(mobPatternInfo.movingAreaList[j + 1]);
                }
            }

            // Speed factor = (loop × 0.15 + level × 0.25 + 1) × a random value in the pattern's
            // speed range. Loop 2 at level 1 gives 1.55 before the random part and the difficulty
            // ratio.
            float speedMagnification = (loofCount * 0.15f + mobLevel * 0.25f + 1) * Random.Range(mobPatternInfo.speedMin.GetValue(), mobPatternInfo.speedMax.GetValue());
            speedMagnification *= DataMgr.Instance.GetDifficultySpeedRatio();

            ctrl.InitDefenceModeNPC(pos, movingAreaPosition, speedMagnification);

            mob.SetActive(true);

            ++_totalGenCount;
        }
    }

    /// <summary>
    /// Shows a floating score at a world position, creating a new object when the pool is empty.
    /// </summary>
    public void CreateScore(Vector3 pos, int number, int multiply)
    {
        GameObject obj;
        if (_mobScorePool.Count == 0)
        {
            obj = CreateMobScoreObject();
        }
        else
        {
            obj = _mobScorePool.Pop();
        }

        obj.transform.position = pos;

        MobScoreCtrl scoreCtrl = obj.GetComponent<MobScoreCtrl>();
        // Multipliers below 2 are passed to SetNumber as 0.
        if(2 > multiply)
        {
            multiply = 0;
        }
        scoreCtrl.SetNumber(number, multiply);
        scoreCtrl.Reset();

        obj.SetActive(true);
    }

    /// <summary>
    /// Calls Off on the score before returning it to the pool for the next CreateScore.
    /// </summary>
    public void DeleteScore(GameObject obj)
    {
        MobScoreCtrl scoreCtrl = obj.GetComponent<MobScoreCtrl>();
        scoreCtrl.Off();

        _mobScorePool.Push(obj);
    }

    /// <summary>
    /// New score objects are parented to this manager and start inactive until CreateScore places
    /// them.
    /// </summary>
    public GameObject CreateMobScoreObject()
    {
        GameObject obj = GameObject.Instantiate(_mobScorePrefab);

        obj.transform.parent = this.gameObject.transform;
        obj.SetActive(false);

        return obj;
    }

    /// <summary>
    /// Prepares a mob for the pool: parked at the origin under _mobPosition, its type set from the
    /// prefab index, and left inactive.
    /// </summary>
    public void InitDefenceMob(GameObject obj, int typeIdx)
    {
        obj.transform.parent = _mobPosition.transform;
        obj.transform.position = Vector3.zero;

        NPCCtrl npcCtrl = obj.GetComponent<NPCCtrl>();
        npcCtrl.SetDefenceModeType((DefenceMobType)typeIdx);
        npcCtrl.InitForeverBloodEffect(false);

        obj.SetActive(false);
    }

    /// <summary>
    /// Returns an inactive, initialised mob of the given type; the caller must set its parent,
    /// position and active state.
    /// </summary>
    public GameObject PopMob(DefenceMobType mobType)
    {
        int typeIdx = (int)mobType;

        // When the stack is empty a new instance is made and returned directly without being
        // pushed, so the pool grows only when mobs are returned by PushMob.
        if (_mobPool[typeIdx].Count == 0)
        {
            GameObject obj = GameObject.Instantiate(_mobPrefab[typeIdx]);
            InitDefenceMob(obj, typeIdx);
            return obj;
        }

        return _mobPool[typeIdx].Pop();
    }

    /// <summary>
    /// The type passed in decides which stack receives the object, so it must match the mob's
    /// actual type or later pops of that type would return the wrong prefab.
    /// </summary>
    public void PushMob(GameObject mobObj, DefenceMobType mobType)
    {
        int typeIdx = (int)mobType;

        mobObj.transform.parent = _mobPosition.transform;
        mobObj.transform.position = Vector3.zero;
        mobObj.SetActive(false);

        _mobPool[typeIdx].Push(mobObj);

        // The mob is also taken out of InGameMgr's NPC list, undoing the AddNPCCtrlToList call
        // made at spawn.
        InGameMgr.instance.RemoveNPCCtrlInList(mobObj.GetComponent<NPCCtrl>());
    }

    /// <summary>
    /// Grants arrows each time the accumulated play time reaches _arrowGenDelay, only while the
    /// game state is Play.
    /// </summary>
    private void ArrowGen()
    {
        if (InGameMgr.instance.GetInGameState() == InGameMgr.InGameState.Play)
        {
            _arrowGenDelayCurrnetTime += InGameMgr.instance.GetInGameDeltaTime();

            // While paused the timer is not reset, so the grant happens on the first unpaused
            // frame past the interval.
            if (_arrowGenDelayCurrnetTime >= _arrowGenDelay)
            {
                if (!InGameMgr.instance.GetPause()) // 일시정지 중이 아니면
                {
                    int plusCount = 0;
                    // addIdx stays -1 unless the arrow buff is active, in which case it becomes 0
                    // and the item's bonus count is added.
                    int addIdx = -1; // 현재 소지 중일 때만 효과 적용
                    if (InGameMgr.instance.GetSpecialEffectBufEnable(SpecialEffectType.AddArrowGenCount))
                    {
                        plusCount = DataMgr.Instance.GetItemInfoValue1((int)InventoryItemInfo.InventoryItemValue.DefenseArrowGenPlus);
                        addIdx = 0;
                    }
                    // A negative use count adds arrows; a setting of 3 with a buff bonus of 2
                    // calls UseArrow(-5, 0).
                    InGameMgr.instance.UseArrow(-(DataMgr.Instance.GetGameSettingData((int)Setting.Setting_DefenceModeArrowGenCount) + plusCount), addIdx);
                    InGameMgr.instance.SyncPCArrow();
                    _arrowGenDelayCurrnetTime = 0;
                }
            }
        }
    }

    /// <summary>
    /// Progress toward the next arrow grant as a fraction of the interval, capped at 1; a timer of
    /// 5 with a 10 second interval gives 0.5.
    /// </summary>
    public float GetArrowGenTimeR()
    {
        float retValue = _arrowGenDelayCurrnetTime / _arrowGenDelay;
        if (retValue > 1)
        {
            retValue = 1;
        }

        return retValue;
    }

    /// <summary>
    /// Turning the effect on plays two sounds and restarts the particle system from time zero so a
    /// previous run does not carry over.
    /// </summary>
    public void SetPCRecoverEffect(bool active)
    {
        if (active)
        {
            SoundMgr.Instance.PlayFX(9, 1.0f);
            SoundMgr.Instance.PlayFX(11, 1.0f);

            _pcRecoverEffectParticle.Clear(true);
            _pcRecoverEffectParticle.time = 0.0f;
            _pcRecoverEffect.SetActive(true);
            _pcRecoverEffectParticle.Play();
        }
        else
        {
            _pcRecoverEffect.SetActive(false);
        }
    }

    /// <summary>
    /// A gold continue always runs the revive chain; a normal continue only runs when InGameMgr
    /// allows one, and consumes it before starting.
    /// </summary>
    public void StartDefenceContinue(bool isGoldContinue = false)
    {
        if (isGoldContinue)
        {
            StartCoroutine(DefenceContinueUseGold());
        }
        else
        {
            // When no continue is possible nothing happens and spawning stays off.
            if (InGameMgr.instance.PossibleContinue())
            {
                InGameMgr.instance.UseContinue();
                StartCoroutine(DefenceContinue());
            }
        }
 
    }

    /// <summary>
    /// Normal revive waits 4 seconds before the effect; with the following steps the sequence takes
    /// 4 + 0.2 + 0.7 + 1.1 = 6 seconds.
    /// </summary>
    IEnumerator DefenceContinue()
    {
        yield return new WaitForSeconds(4.0f);
        SetPCRecoverEffect(true);
        
        StartCoroutine(RecoverPlayer());
    }

    /// <summary>
    /// Gold revive waits only 1 second, so the whole sequence takes 3 seconds.
    /// </summary>
    IEnumerator DefenceContinueUseGold()
    {
        yield return new WaitForSeconds(1.0f);
        SetPCRecoverEffect(true);

        StartCoroutine(RecoverPlayer());
    }

    /// <summary>
    /// Restores the player shortly after the effect starts, then schedules the knock-back step.
    /// </summary>
    IEnumerator RecoverPlayer()
    {
        yield return new WaitForSeconds(0.2f);
        SoundMgr.Instance.PlayFX(12, 1.0f);
        InGameMgr.instance.RecoverPlayer();
        StartCoroutine(KillAllMonster());
    }

    /// <summary>
    /// Pushes NPCs away from the recover effect's position before play resumes.
    /// </summary>
    IEnumerator KillAllMonster()
    {
        yield return new WaitForSeconds(0.7f);
        SoundMgr.Instance.PlayFX(10, 1.0f);
        InGameMgr.instance.AddExplosionForce(5000, _pcRecoverEffect.transform.position, 1000, -1);
        StartCoroutine(CompleteContinue());
    }

    /// <summary>
    /// Last step: hides the effect, resumes the game in InGameMgr and only then restarts spawning
    /// through Continue.
    /// </summary>
    IEnumerator CompleteContinue()
    {
        yield return new WaitForSeconds(1.1f);
        SetPCRecoverEffect(false);
        InGameMgr.instance.ContinueGame();
        Continue();
    }
}
