/*
 * Loads every game table into arrays, lists and a dictionary, then answers the rest of the game's
 * questions about levels, stars, scores, skills, skins, shop products and saved progress through
 * one lazily created instance. InitDataMgr must run before the table and progress readers: it
 * fills the tables, builds the gold-pack, skin-product and skill-open-level indexes from them,
 * creates the language and replay managers, loads FileSaveData and derives the current level and
 * the skill levels. Many setters only change FileSaveData's fields; SaveAllGameData,
 * SaveCompleteLevel, SaveOption and SavePlayerData pass them to FileSaveData's save calls. Skill
 * levels are cached in _skillLevel, and CheckSkillLevel must run again whenever clears, skill
 * choices or the all-open purchase change.
 */
using System.Collections.Generic;
using UnityEngine;

//----------------------------------------
//  DataMgr: the game's tables and saved progress behind one class
//----------------------------------------
public class DataMgr
{
    //----------------------------------------
    //  Types
    //----------------------------------------
    public enum ClearLevelNewRecordType
    {
        /// <summary>
        /// SetClearLevelData returns New, All, Arrow, Time or NoRecord, and SetModeBestScore only
        /// New, All or NoRecord; neither of them returns None.
        /// </summary>
        NoRecord = 0,       // nothing better to save (or a replay)
        None,               // no record type
        New,                // the first clear
        Arrow,              // fewer arrows
        Time,               // a faster time
        All,                // both
    }

    /// <summary>
    /// These values are what FileSaveData.GetDifficulty returns and the first index of
    /// _arrLevelPlayData: Easy is 0, Hard is 1.
    /// </summary>
    public enum DifficultyType
    {
        Easy = 0,
        Hard,
    }

    public enum Difficulty
    {
        Easy = 0,
        Hard,
    }

    // rows of the game setting table (Data/s_gameSetting)
    public enum GameSettingData
    {
        AddGold = 1,
        RewardArrowCount = 2,
        MinimumIntervalCountForAds = 3,
        NotShowAdCount = 4,
        ShowFailholdCount = 5,
        LastLevelForShowReviewPopup = 6,
    }

    public static class GameSettingDataType
    {
        public const int DefenceModeActiveLevel = 0;
    }

    // ids of the string tables
    public static class GameString
    {
        public const int defence_mode_activate = 30040;
        public const int defence_mode_opened = 30041;
        public const int defence_mode_next_medal = 30042;
        public const int defence_mode_highest_medal = 30043;
        public const int story_mode_next_skill = 30044;
        public const int story_mode_star_info = 30045;
    }

    public struct InGameAbilityNItemInfo
    {
        public AbilityNItemButtonCtrl.ButtonType buttonType;
        public SInt abilityTableIdx;
        public SInt count;
        public SInt chargeMax;
        public SInt coolTime;
        public float currentCoolTime;
    }

    /// <summary>
    /// GetSkillOpenInfo fills this: when levelUp is true (no skill type, or more than one, opens at
    /// the clear level) skillType is EndIdx and skillLevel 0; otherwise they name the single skill
    /// type and the level it reaches there.
    /// </summary>
    public struct SkillOpenInfo
    {
        public bool levelUp;            // several skills open: one is chosen
        public int skillType;
        public int skillLevel;
    }

    //----------------------------------------
    //  Constants
    //----------------------------------------
    public static string _targetRangeSceneName = "scTarget_1";
    /// <summary>
    /// GetDefenceSceneName appends difficulty + 1: difficulty 0 gives scDefence_1, and 1 gives
    /// scDefence_2.
    /// </summary>
    const string _defenceSceneNameBase = "scDefence_";
    /// <summary>
    /// The number of EndIdx is the count of skill types; it sizes _skillLevel and bounds every loop
    /// over k, so the skill table must hold at least that many types.
    /// </summary>
    const int _skillTypeCount = (int)InGameMgr.SkillType.EndIdx;
    /// <summary>
    /// Sizes the defence records FileSaveData is built with and the medal loop in
    /// RefleshModeMedalViewInfo.
    /// </summary>
    const int _defenceLevelCount = 2;                   // normal, hard
    /// <summary>
    /// GetStageStarMax multiplies it by the level count, one difficulty's worth.
    /// </summary>
    const int _starMax = 3;
    const int _notBought = 333;                         // what FileSaveData keeps until bought
    /// <summary>
    /// Both bought markers are 777; NoAds and GetAllSkillOpen compare the stored number with them,
    /// so any other stored value, 333 included, reads as not bought.
    /// </summary>
    const int _noAdsBought = 777;
    const int _allSkillOpenBought = 777;
    const float _hardSpeedRatio = 1.3f;
    const float _skillActiveDelayTime = 0.3f;           // the slow motion's ease in and out
    const float _skillConcentrateSlowRatio = 0.3f;
    const float _multiShotAngle = 10.0f;
    /// <summary>
    /// GetArrowScore is 1000 minus 50 per arrow, floored at 0, and GetTimeScore 1000 minus 10 per
    /// whole second, also floored at 0.
    /// </summary>
    const int _clearScoreMax = 1000;
    const int _arrowScore = 50;                         // taken per arrow used
    const int _timeScore = 10;                          // taken per second
    const int _defenceRewardScore = 10;                 // score per gold
    const int _targetRangeArrowCount = 30;              // as InGameMgr gives the target range

    //----------------------------------------
    //  Variable
    //----------------------------------------
    static DataMgr _instance;

    public MultiLangMgr _multiLangMgr;
    public ReplayDataMgr _replayDataMgr;
    public bool _skillAllOpenButtonInfoPopup;

    /// <summary>
    /// Set only at the end of InitDataMgr; IsLoaded reports it.
    /// </summary>
    bool _isLoaded;
    /// <summary>
    /// Built in InitDataMgr and rebuilt by ResetFileSaveData; the progress getters and setters read
    /// it, so they throw NullReferenceException before InitDataMgr has run.
    /// </summary>
    FileSaveData _fileSaveData;

    LevelInfoData[] _arrLevelInfo;
    /// <summary>
    /// Returned by the level loader and kept apart from _arrLevelInfo.Length; _currentLevel is
    /// clamped to it and SetCurrentLevelNext stops at it.
    /// </summary>
    int _maxLevel;
    /// <summary>
    /// Exp needed at each player level; its last row is both the fallback of GetLevelUpExpWithLevel
    /// and the level cap in AddExp.
    /// </summary>
    SInt[] _arrLevelExp;
    SInt[] _arrGameSetting;
    /// <summary>
    /// Outer index a skill type, inner a skill level; an openClearLevel below 0 marks a level that
    /// never opens.
    /// </summary>
    SkillLevelInfo[][] _arrSkillInfo;
    /// <summary>
    /// The distinct clear levels, 0 or above, at which any skill opens, sorted rising by
    /// InitDataMgr.
    /// </summary>
    List<int> _skillOpenLevelList = new List<int>();
    /// <summary>
    /// Cached level of each skill type, -1 when closed; only CheckSkillLevel writes it, and
    /// CopySkillLevelArr and GetSkillLevel read it.
    /// </summary>
    int[] _skillLevel = new int[_skillTypeCount];
    TutorialData[] _arrTutorial;
    SInt[] _arrStoryRankScore;
    SInt[] _arrDefenceMobScore;
    /// <summary>
    /// Outer index a defence level, inner a rank; GetDefenceRankCount takes the rank count from
    /// level 0's row.
    /// </summary>
    SInt[][] _arrDefenceRankScore;
    DefenceModePhaseInfo[] _arrDefencePhase;
    Dictionary<int, DefenceMobPatternInfo> _dicDefencePattern;
    DefenceModeArea[] _arrDefenceArea;
    DefenceLevel2BalanceInfo _defenceBalance;
    IAPItem[] _arrIAPItem;
    /// <summary>
    /// Positions in _arrIAPItem of the rows with itemType 0 (gold packs) and 1 (skins), in table
    /// order; a skin's index is its place in _skinIAPList.
    /// </summary>
    List<int> _goldPackList = new List<int>();
    List<int> _skinIAPList = new List<int>();
    SkinInfo[] _arrSkin;
    AbilityInfo[] _arrAbility;
    ItemInfo[] _arrItem;
    DailyRewardInfo[] _arrDailyReward;

    /// <summary>
    /// The story level to play: one past the last clear at load, clamped to 0.._maxLevel.
    /// </summary>
    int _currentLevel;
    /// <summary>
    /// Only the three play-count methods touch it and nothing here saves it, so a new DataMgr
    /// starts it at 0.
    /// </summary>
    int _inGamePlayCount;
    /// <summary>
    /// Set by ChangeDifficulty and cleared by the first NowDifficultyChageLoad that reads it.
    /// </summary>
    bool _difficultyChangeLoad;

    public static DataMgr Instance
    {
        // Creating the instance loads nothing; InitDataMgr must still be called before the tables
        // are read.
        get
        {
            if (_instance == null)
            {
                _instance = new DataMgr();
            }
            return _instance;
        }
    }

    //----------------------------------------
    //  Load and save
    //----------------------------------------
    public void InitDataMgr()
    {
        // A second call keeps the loaded tables and save data; a call that throws part way leaves
        // _isLoaded false, so the next call loads everything again.
        if (_isLoaded)
        {
            return;
        }
        // Each loader fills its array through ref; the level loader also returns the max level.
        _maxLevel = ResourceTableData.LoadLevelInfoData(ref _arrLevelInfo);
        ResourceTableData.LoadLevelExpData(ref _arrLevelExp);
        ResourceTableData.LoadGameSettingData(ref _arrGameSetting);
        // The loops below index _arrSkillInfo[k] for each k below _skillTypeCount, so this table
        // must provide that many skill types.
        ResourceTableData.LoadSkillInfoData(ref _arrSkillInfo, _skillTypeCount);
        ResourceTableData.LoadTutorialData(ref _arrTutorial);
        ResourceTableData.LoadStoryModeScoreTable(ref _arrStoryRankScore);
        ResourceTableData.LoadDefenceMobScoreData(ref _arrDefenceMobScore);
        ResourceTableData.LoadDefenceModeRankScore(ref _arrDefenceRankScore);
        ResourceTableData.LoadDefenceModePhaseInfo(ref _arrDefencePhase);
        ResourceTableData.LoadDefenceModePatternInfo(ref _dicDefencePattern);
        ResourceTableData.LoadDefenceModeAreaInfo(ref _arrDefenceArea);
        ResourceTableData.LoadDefenceLevel2Balance(ref _defenceBalance);
        ResourceTableData.LoadShotItemInfo(ref _arrIAPItem);
        ResourceTableData.LoadSkinTable(ref _arrSkin);
        ResourceTableData.LoadAbilityTable(ref _arrAbility);
        ResourceTableData.LoadItemTable(ref _arrItem);
        ResourceTableData.LoadDailyRewardTable(ref _arrDailyReward);

        // Both lists are rebuilt from _arrIAPItem in table order; a row whose itemType is neither
        // 0 nor 1 joins neither list.
        _goldPackList.Clear();
        _skinIAPList.Clear();
        for (int i = 0; i < _arrIAPItem.Length; i++)
        {
            if (_arrIAPItem[i].itemType == 0)
            {
                _goldPackList.Add(i);
            }
            else if (_arrIAPItem[i].itemType == 1)
            {
                _skinIAPList.Add(i);
            }
        }

        // Collects each distinct open level once and leaves out rows below 0. Example: one skill
        // opening at 4 and 9 and another at 4 and 14 gives [4, 9, 14].
        _skillOpenLevelList.Clear();
        for (int k = 0; k < _skillTypeCount; k++)
        {
            for (int i = 0; i < _arrSkillInfo[k].Length; i++)
            {
                int level = _arrSkillInfo[k][i].openClearLevel.GetValue();
                if (level >= 0 && !_skillOpenLevelList.Contains(level))
                {
                    _skillOpenLevelList.Add(level);
                }
            }
        }
        _skillOpenLevelList.Sort();

        _multiLangMgr = new MultiLangMgr();
        _multiLangMgr.InitMultiLangMgr();

        // FileSaveData and ReplayDataMgr are sized by the level table's row count, so they must
        // come after the table loads.
        _fileSaveData = new FileSaveData(_arrLevelInfo.Length, _defenceLevelCount, 1);
        _fileSaveData.LoadAllData();
        _replayDataMgr = new ReplayDataMgr(_arrLevelInfo.Length);

        // One past the last clear, clamped: a last clear of 5 gives level 6, and when the last
        // clear already equals _maxLevel the current level stays at _maxLevel.
        _currentLevel = System.Math.Clamp(GetLastClearLevel() + 1, 0, _maxLevel);
        // Skill levels depend on the loaded clears and skill choices, so this must follow
        // LoadAllData.
        CheckSkillLevel();
        _isLoaded = true;
    }

    public bool IsLoaded()
    {
        return _isLoaded;
    }

    public void SaveAllGameData()
    {
        // Writes both difficulties' level records, 0 (easy) then 1 (hard), followed by the options
        // and the player data.
        _fileSaveData.SaveAllGameData(0);
        _fileSaveData.SaveAllGameData(1);
        _fileSaveData.SaveOptionData();
        _fileSaveData.SavePlayerData();
    }

    // difficulty -1: the current one (defence and target range records go with hard, 1)
    public void SaveCompleteLevel(int level, int difficulty)
    {
        // Writes one difficulty's level records and the player data; the options are left
        // unwritten here.
        _fileSaveData.SaveAllGameData(difficulty == -1 ? GetCurrentDifficulty() : difficulty);
        _fileSaveData.SavePlayerData();
    }

    public void SaveOption()
    {
        _fileSaveData.SaveOptionData();
    }

    public void SavePlayerData()
    {
        _fileSaveData.SavePlayerData();
    }

    public void ResetFileSaveData()
    {
        // Deletes the save files, then loads a fresh FileSaveData so its defaults come from its
        // own loader; the current level goes to 0 and skill levels are recomputed against the
        // empty record.
        _fileSaveData.DeleteAllSaveFile();
        _fileSaveData = new FileSaveData(_arrLevelInfo.Length, _defenceLevelCount, 1);
        _fileSaveData.LoadAllData();
        _currentLevel = 0;
        CheckSkillLevel();
    }

    //----------------------------------------
    //  First run and cloud
    //----------------------------------------
    public bool GetIsFirstRun()
    {
        return _fileSaveData.GetIsFirstRun();
    }

    public void SetEndFirstRun()
    {
        _fileSaveData.EndFirstRun();
    }

    public bool GetIsFirstEasyMode()
    {
        return _fileSaveData.GetIsFirstEasyModeVersion();
    }

    public void EndFirstEasyModeVersion()
    {
        _fileSaveData.EndFirstEasyModeVersion();
    }

    public bool GetBeforeCloudVersion()
    {
        return _fileSaveData.GetBeforeCloudVersion();
    }

    public FileSaveData.CloudSyncType GetCloudSyncType()
    {
        // Stored as an int in FileSaveData and cast both ways.
        return (FileSaveData.CloudSyncType)_fileSaveData._cloudSync;
    }

    public void SetCloudSyncType(FileSaveData.CloudSyncType type)
    {
        // Saved at once with the options.
        _fileSaveData._cloudSync = (int)type;
        SaveOption();
    }

    //----------------------------------------
    //  Game settings
    //----------------------------------------
    public int GetGameSettingData(int idx)
    {
        // An index past the game-setting table throws IndexOutOfRangeException.
        return _arrGameSetting[idx].GetValue();
    }

    //----------------------------------------
    //  Levels
    //----------------------------------------
    public int GetMaxLevel()
    {
        return _maxLevel;
    }

    public int GetCurrentLevel()
    {
        return _currentLevel;
    }

    public void SetCurrentLevel(int level)
    {
        // Not clamped; GetInGameSceneName indexes _arrLevelInfo with it, so a value outside the
        // table throws there.
        _currentLevel = level;
    }

    // false after the last level
    public bool SetCurrentLevelNext()
    {
        // With _maxLevel 19: at 19 it returns false and stays, at 18 it moves to 19 and returns
        // true.
        if (_currentLevel >= _maxLevel)
        {
            return false;
        }
        _currentLevel++;
        return true;
    }

    public string GetInGameSceneName()
    {
        return _arrLevelInfo[_currentLevel]._sSceneName;
    }

    public string GetDefenceSceneName(int difficulty)
    {
        return _defenceSceneNameBase + (difficulty + 1);
    }

    public int GetLastClearLevel()
    {
        return _fileSaveData._levelPlayDataHead._nLastClearLevel.GetValue();
    }

    // the last clear level follows the records
    public void CheckLevelClearCount()
    {
        // Passes each cleared level of easy, then of hard, to SetLasteClearLevel in rising order.
        for (int d = 0; d < 2; d++)
        {
            for (int i = 0; i < _arrLevelInfo.Length; i++)
            {
                if (_fileSaveData._arrLevelPlayData[d][i]._nStageState.GetValue() == (int)FileSaveData.StageState.Clear)
                {
                    _fileSaveData.SetLasteClearLevel(i);
                }
            }
        }
    }

    public int GetCurrentDifficulty()
    {
        return _fileSaveData.GetDifficulty();
    }

    // switches easy and hard; the main menu reloads with it
    public void ChangeDifficulty()
    {
        // Flips 0 and 1 and saves the options at once; the flag tells the next main-menu load that
        // it follows a difficulty change.
        _fileSaveData.SetDifficulty(GetCurrentDifficulty() == (int)DifficultyType.Easy ? (int)DifficultyType.Hard : (int)DifficultyType.Easy);
        SaveOption();
        _difficultyChangeLoad = true;
    }

    public bool NowDifficultyChageLoad()
    {
        // Read and clear: the first call after ChangeDifficulty returns true, any later call false
        // until the next change.
        bool load = _difficultyChangeLoad;
        _difficultyChangeLoad = false;
        return load;
    }

    public float GetDifficultySpeedRatio()
    {
        return GetCurrentDifficulty() == (int)DifficultyType.Hard ? _hardSpeedRatio : 1.0f;
    }

    // easy gives half the arrows again; a mode's level (InGameMgr.InGameMode) has the mode's arrows
    public int GetMaxArrowCountInLevel(int level, int difficulty)
    {
        // A level number equal to (int)InGameMode.Defence or TargetRange returns that mode's arrow
        // count, and the difficulty is not applied to it.
        if (level == (int)InGameMgr.InGameMode.Defence)
        {
            return GetGameSettingData((int)GameConstData.GameSettingData.Defence_firstArrow);
        }
        if (level == (int)InGameMgr.InGameMode.TargetRange)
        {
            return _targetRangeArrowCount;
        }
        int count = _arrLevelInfo[level]._nArrowCount.GetValue();
        // Integer half: 9 arrows on easy give 9 + 4 = 13, while hard keeps 9.
        return difficulty == (int)DifficultyType.Easy ? count + count / 2 : count;
    }

    public int GetStageVersion(int level)
    {
        return _arrLevelInfo[level]._version;
    }

    public int GetStagePreVersion(int level)
    {
        return _arrLevelInfo[level]._version - 1;
    }

    public int GetStageNewMobType(int level)
    {
        return _arrLevelInfo[level]._newMobType;
    }

    public int GetStageStarConditionUseArrowCount(int level)
    {
        return _arrLevelInfo[level]._starConditionUseArrow.GetValue();
    }

    // a mode's level (below 0) has no time condition
    public int GetStageStarConditionPlaySecond(int level)
    {
        // With 0 for a mode's level, only a play time of 0 or less earns the time star.
        return level < 0 ? 0 : _arrLevelInfo[level]._starConditionPlaySecond.GetValue();
    }

    // a clear is one star; the arrow and time conditions add one each
    public int GetStageAddStarCount(int level, int useArrow, float playTime)
    {
        // Both limits are inclusive. Example: a 5-arrow, 60-second condition met with 5 arrows in
        // 72.4 seconds adds 1 (arrows only), so SetClearLevelData gives 2 stars.
        int add = 0;
        if (useArrow <= GetStageStarConditionUseArrowCount(level))
        {
            add++;
        }
        if (playTime <= GetStageStarConditionPlaySecond(level))
        {
            add++;
        }
        return add;
    }

    LevelPlayData GetLevelPlayData(int level, int difficulty)
    {
        // -1 stands for the current difficulty; LevelPlayData is a struct, so the caller gets a
        // copy, not the stored record.
        return _fileSaveData._arrLevelPlayData[difficulty == -1 ? GetCurrentDifficulty() : difficulty][level];
    }

    public FileSaveData.StageState GetLevelClearState(int level)
    {
        return (FileSaveData.StageState)GetLevelPlayData(level, -1)._nStageState.GetValue();
    }

    public int GetStageStarCount(int level, int difficulty)
    {
        // difficulty -1 means the current one, as in GetLevelPlayData.
        return GetLevelPlayData(level, difficulty)._nStarCount.GetValue();
    }

    public int GetUseArrow(int level, int difficulty)
    {
        return GetLevelPlayData(level, difficulty)._nUseArrowCount.GetValue();
    }

    public float GetClearTime(int level, int difficulty)
    {
        return GetLevelPlayData(level, difficulty)._fClearTime.GetValue();
    }

    public int GetStageStarMax()
    {
        // Counts one difficulty: 30 levels give 90, which matches GetStageStarSum for one
        // difficulty.
        return _arrLevelInfo.Length * _starMax;
    }

    public int GetStageStarSum(int difficulty)
    {
        int sum = 0;
        for (int i = 0; i < _arrLevelInfo.Length; i++)
        {
            sum += GetStageStarCount(i, difficulty);
        }
        return sum;
    }

    // keeps the better record of a clear; the record type says what got better
    public ClearLevelNewRecordType SetClearLevelData(int level, int useArrow, float playTime)
    {
        return SetClearLevelData(level, useArrow, playTime, GetCurrentDifficulty());
    }

    public ClearLevelNewRecordType SetClearLevelData(int level, int useArrow, float playTime, int difficulty)
    {
        // LevelPlayData is a struct, so data is a copy; the write-back below stores it into the
        // save array.
        LevelPlayData data = _fileSaveData._arrLevelPlayData[difficulty][level];
        int star = 1 + GetStageAddStarCount(level, useArrow, playTime);
        ClearLevelNewRecordType type;
        // A first clear takes this run's arrows and time as the record, whatever they are.
        if (data._nStageState.GetValue() != (int)FileSaveData.StageState.Clear)
        {
            type = ClearLevelNewRecordType.New;
            data._nUseArrowCount.SetValue(useArrow);
            data._fClearTime.SetValue(playTime);
        }
        else
        {
            // Strictly fewer or strictly faster: equal values keep the old record and give
            // NoRecord. Example: record 7 arrows in 40 seconds, run 6 arrows in 45 seconds gives
            // Arrow, and only the arrow count changes.
            bool arrow = useArrow < data._nUseArrowCount.GetValue();
            bool time = playTime < data._fClearTime.GetValue();
            type = arrow && time ? ClearLevelNewRecordType.All : arrow ? ClearLevelNewRecordType.Arrow : time ? ClearLevelNewRecordType.Time : ClearLevelNewRecordType.NoRecord;
            if (arrow)
            {
                data._nUseArrowCount.SetValue(useArrow);
            }
            if (time)
            {
                data._fClearTime.SetValue(playTime);
            }
        }
        data._nStageState.SetValue((int)FileSaveData.StageState.Clear);
        // Stars never drop: a 1-star replay leaves a saved 3 at 3.
        data._nStarCount.SetValue(Mathf.Max(star, data._nStarCount.GetValue()));
        _fileSaveData._arrLevelPlayData[difficulty][level] = data;
        // Runs on every clear, replay or not; how a lower level compares with the saved last clear
        // is left to SetLasteClearLevel.
        _fileSaveData.SetLasteClearLevel(level);
        return type;
    }

    //----------------------------------------
    //  Fail and cancel counts
    //----------------------------------------
    public int GetFailCount(int level)
    {
        return GetLevelPlayData(level, -1)._nFailCount.GetValue();
    }

    public int GetCancelCount(int level)
    {
        return GetLevelPlayData(level, -1)._nCancelCount.GetValue();
    }

    public int GetFailCancelSum(int level)
    {
        return GetLevelPlayData(level, -1)._nFailCancelCountSum.GetValue();
    }

    /// <summary>
    /// Each fail or cancel adds to its own count and to the shared sum; ResetFailCancelCount clears
    /// the two counts but keeps the sum, which only ResetFailCancelSum clears.
    /// </summary>
    public void AddFailCount(int level)
    {
        int d = GetCurrentDifficulty();
        // Indexes the saved array directly, so the stored record changes in place rather than a
        // copy.
        _fileSaveData._arrLevelPlayData[d][level]._nFailCount.AddValue(1);
        _fileSaveData._arrLevelPlayData[d][level]._nFailCancelCountSum.AddValue(1);
    }

    public void AddCancelCount(int level)
    {
        int d = GetCurrentDifficulty();
        _fileSaveData._arrLevelPlayData[d][level]._nCancelCount.AddValue(1);
        _fileSaveData._arrLevelPlayData[d][level]._nFailCancelCountSum.AddValue(1);
    }

    public void ResetFailCancelCount(int level)
    {
        int d = GetCurrentDifficulty();
        _fileSaveData._arrLevelPlayData[d][level]._nFailCount.SetValue(0);
        _fileSaveData._arrLevelPlayData[d][level]._nCancelCount.SetValue(0);
    }

    public void ResetFailCancelSum(int level)
    {
        _fileSaveData._arrLevelPlayData[GetCurrentDifficulty()][level]._nFailCancelCountSum.SetValue(0);
    }

    //----------------------------------------
    //  Scores and ranks
    //----------------------------------------
    public float GetArrowScore(int useArrow)
    {
        // 8 arrows give 1000 - 400 = 600; 20 or more give 0.
        return Mathf.Max(0, _clearScoreMax - useArrow * _arrowScore);
    }

    public float GetTimeScore(float clearTime)
    {
        // The cast truncates the seconds first: 12.9 seconds scores 1000 - 120 = 880.
        return Mathf.Max(0, _clearScoreMax - (int)clearTime * _timeScore);
    }

    // the scores of the cleared levels from that level on, both difficulties
    public int GetTotalScore(int fromLevel)
    {
        // Both difficulties add up, so a level cleared on easy and on hard counts twice. Example:
        // 6 arrows in 30.5 seconds scores 700 + 700 = 1400.
        int sum = 0;
        for (int d = 0; d < 2; d++)
        {
            for (int i = fromLevel; i < _arrLevelInfo.Length; i++)
            {
                LevelPlayData data = _fileSaveData._arrLevelPlayData[d][i];
                if (data._nStageState.GetValue() == (int)FileSaveData.StageState.Clear)
                {
                    sum += (int)GetArrowScore(data._nUseArrowCount.GetValue()) + (int)GetTimeScore(data._fClearTime.GetValue());
                }
            }
        }
        return sum;
    }

    public int GetStoryRankCount()
    {
        return _arrStoryRankScore.Length;
    }

    public int GetStoryRankScore(int rank)
    {
        // Clamped into range: a rank past the end reads the last row and a negative rank row 0; an
        // empty table throws.
        return _arrStoryRankScore[Mathf.Max(0, rank < _arrStoryRankScore.Length ? rank : _arrStoryRankScore.Length - 1)].GetValue();
    }

    // the rank of a total score; -1: of the saved total
    public int GetStoryRank(int score = -1)
    {
        // -1 is the sentinel for the saved total, which sums from level 0 over both difficulties.
        return RankOfScore(_arrStoryRankScore, score == -1 ? GetTotalScore(0) : score);
    }

    // the highest rank whose score the score reaches
    static int RankOfScore(SInt[] rankScores, int score)
    {
        // Keeps the last index whose threshold the score reaches, so thresholds are read as
        // rising; a score below all of them still gets rank 0. Example: thresholds 0, 500, 1200
        // and a score of 900 give rank 1.
        int rank = 0;
        for (int i = 0; i < rankScores.Length; i++)
        {
            if (score >= rankScores[i].GetValue())
            {
                rank = i;
            }
        }
        return rank;
    }

    public int GetDefenceRankCount()
    {
        // Counts level 0's ranks only.
        return _arrDefenceRankScore[0].Length;
    }

    public int GetDefenceRankScore(int rank, int level)
    {
        // No clamping: a rank past the level's row throws.
        return _arrDefenceRankScore[level][rank].GetValue();
    }

    // the rank of a defence score at a level; -1: of the saved best
    public int GetDefenceRank(int score, int level)
    {
        return RankOfScore(_arrDefenceRankScore[level], score == -1 ? GetDefenceLevelScore(level) : score);
    }

    public int GetDefenceMobScore(int mobType)
    {
        return _arrDefenceMobScore[mobType].GetValue();
    }

    // -1: the current defence difficulty
    public int GetDefenceLevelScore(int level)
    {
        // -1 means the selected defence difficulty, so defence levels and defence difficulties
        // share one index.
        return _fileSaveData._arrDefencePlayData[level == -1 ? GetDefenceDifficulty() : level]._nScore.GetValue();
    }

    public ClearLevelNewRecordType SetDefenceLevelBestScore(int level, int score)
    {
        // ref passes the array element itself, so SetModeBestScore changes the stored record in
        // place.
        return SetModeBestScore(ref _fileSaveData._arrDefencePlayData[level], score);
    }

    public int GetTargetRangeScore(int level)
    {
        return _fileSaveData._arrTargetRangePlayData[level]._nScore.GetValue();
    }

    public ClearLevelNewRecordType SetTargetRangeLevelBestScore(int level, int score)
    {
        return SetModeBestScore(ref _fileSaveData._arrTargetRangePlayData[level], score);
    }

    ClearLevelNewRecordType SetModeBestScore(ref ModePlayData data, int score)
    {
        // The first save stores the score even when it is 0; later ones store only a strictly
        // higher score and then return All, so All here means a new best.
        bool first = data._nStageState.GetValue() != (int)FileSaveData.StageState.Clear;
        data._nStageState.SetValue((int)FileSaveData.StageState.Clear);
        if (first || score > data._nScore.GetValue())
        {
            data._nScore.SetValue(score);
            return first ? ClearLevelNewRecordType.New : ClearLevelNewRecordType.All;
        }
        return ClearLevelNewRecordType.NoRecord;
    }

    public int GetDefenceReward(int score)
    {
        // Integer division: a score of 95 gives 9 gold.
        return score / _defenceRewardScore;
    }

    public int GetDefenceDifficulty()
    {
        return _fileSaveData._selectedDefenceDifficulty;
    }

    public void SetDefenceDifficulty(int difficulty)
    {
        // Not saved here; SaveOption is left to the caller.
        _fileSaveData._selectedDefenceDifficulty = difficulty;
    }

    public int GetDefenceDifficultyLevelMax()
    {
        return _defenceLevelCount;
    }

    public int GetDefenceModeLevelCount()
    {
        return _defenceLevelCount;
    }

    //----------------------------------------
    //  Medals last seen on the main menu
    //----------------------------------------
    public int GetLastViewMainmenuStoryRank()
    {
        return _fileSaveData.GetLastViewStoryRank();
    }

    public int GetLastViewMainMenuDefenceRank(int level)
    {
        return _fileSaveData.GetLastViewDefenceRank(level);
    }

    public bool ChangedMainMenuStoryMedal()
    {
        // Compares the rank now with the rank stored when the menu last showed it;
        // RefleshModeMedalViewInfo updates the stored ranks.
        return GetStoryRank(-1) != GetLastViewMainmenuStoryRank();
    }

    public bool ChangedMainMenuDefenceMedal()
    {
        return GetDefenceRank(-1, GetDefenceDifficulty()) != GetLastViewMainMenuDefenceRank(GetDefenceDifficulty());
    }

    public void RefleshModeMedalViewInfo()
    {
        // Stores the current story rank and every defence level's rank, then saves the options.
        _fileSaveData.StoryModeRankView(GetStoryRank(-1));
        for (int i = 0; i < _defenceLevelCount; i++)
        {
            _fileSaveData.DefenceRankView(GetDefenceRank(-1, i), i);
        }
        SaveOption();
    }

    //----------------------------------------
    //  Defence tables
    //----------------------------------------
    public int GetDefenceModePhaseMax()
    {
        return _arrDefencePhase.Length;
    }

    public DefenceModePhaseInfo GetDefenceModePhaseInfo(int idx)
    {
        // Wraps around: with 20 phases, phase 23 reads row 3; an empty table throws
        // DivideByZeroException.
        return _arrDefencePhase[idx % _arrDefencePhase.Length];
    }

    public DefenceMobPatternInfo GetDefenceMobPatternInfo(int key)
    {
        // A key absent from the pattern table throws KeyNotFoundException.
        return _dicDefencePattern[key];
    }

    public DefenceModeArea GetDefenceArea(int idx)
    {
        return _arrDefenceArea[idx];
    }

    public int GetDef2BData(DefenceLevel2BalanceInfo.DataType type, int idx)
    {
        // type picks the row of the balance table and idx the column; the column enums of
        // DefenceLevel2BalanceInfo give idx.
        return _defenceBalance.dataInfo[(int)type][idx].GetValue();
    }

    public int GetDef2bDataLenth(DefenceLevel2BalanceInfo.DataType type)
    {
        // The row's length; a column index passed to GetDef2BData must stay below it.
        return _defenceBalance.dataInfo[(int)type].Length;
    }

    //----------------------------------------
    //  Player level
    //----------------------------------------
    public int GetPCLevel()
    {
        return _fileSaveData._pcData._nLevel.GetValue();
    }

    public int GetPCExp()
    {
        return _fileSaveData._pcData._nExp.GetValue();
    }

    public float GetLevelUpExpWithLevel(int level)
    {
        // Clamped like GetStoryRankScore: levels past the table read the last row.
        return _arrLevelExp[Mathf.Max(0, level < _arrLevelExp.Length ? level : _arrLevelExp.Length - 1)].GetValue();
    }

    // exp past a level's need carries into the next level
    public void AddExp(int exp)
    {
        int level = GetPCLevel();
        int total = GetPCExp() + exp;
        // Carries over level by level and stops at the last row's level, where exp keeps growing.
        // Example: level 2 needs 100 and holds 80; adding 150 gives 230, so level 3 with 130, and
        // the loop tests level 3's need next.
        while (total >= GetLevelUpExpWithLevel(level) && level < _arrLevelExp.Length - 1)
        {
            total -= (int)GetLevelUpExpWithLevel(level);
            level++;
        }
        _fileSaveData._pcData._nLevel.SetValue(level);
        _fileSaveData._pcData._nExp.SetValue(total);
    }

    // a new clear gives the level's exp, a replay its replay exp; other modes the first level's replay exp
    public int GetGameClearExp(InGameMgr.InGameMode mode, int level, bool firstClear)
    {
        // Defence and target range both take row 0's replay exp, whatever level is passed.
        if (mode != InGameMgr.InGameMode.Story)
        {
            return _arrLevelInfo[0]._replayExp.GetValue();
        }
        return firstClear ? _arrLevelInfo[level]._exp.GetValue() : _arrLevelInfo[level]._replayExp.GetValue();
    }

    //----------------------------------------
    //  Skills
    //----------------------------------------
    public int GetSkillInfoDataLength()
    {
        return _skillTypeCount;
    }

    public int GetSkillInfoDataLenthWithSkillType(int skillType)
    {
        // Counts the levels that ever open (openClearLevel 0 or above), not those already opened.
        int count = 0;
        for (int i = 0; i < _arrSkillInfo[skillType].Length; i++)
        {
            if (_arrSkillInfo[skillType][i].openClearLevel.GetValue() >= 0)
            {
                count++;
            }
        }
        return count;
    }

    public int GetSkillOpenLevelListCount()
    {
        return _skillOpenLevelList.Count;
    }

    // the idx-th clear level that opens skills; with a skill type, the clear level of its level idx
    public int GetSkillOpenLevel(int idx, int skillLevel = -1)
    {
        // Without skillLevel, idx is a place in the sorted open-level list; with it, idx is a
        // skill type.
        if (skillLevel == -1)
        {
            return _skillOpenLevelList[idx];
        }
        return _arrSkillInfo[idx][skillLevel].openClearLevel.GetValue();
    }

    public int GetNextSkillOpenLevel(int level)
    {
        for (int i = 0; i < _skillOpenLevelList.Count; i++)
        {
            if (_skillOpenLevelList[i] > level)
            {
                return _skillOpenLevelList[i];
            }
        }
        // Past the last open level it returns that last level; an empty list throws.
        return _skillOpenLevelList[_skillOpenLevelList.Count - 1];
    }

    // the level of a skill that opens at a clear level (-1 none)
    public int GetOpenSkillLevelInClearLevel(int clearLevel, int skillType)
    {
        for (int i = 0; i < _arrSkillInfo[skillType].Length; i++)
        {
            // The first matching row wins, so two levels of one skill on the same clear level
            // report the lower.
            if (_arrSkillInfo[skillType][i].openClearLevel.GetValue() == clearLevel)
            {
                return i;
            }
        }
        return -1;
    }

    int GetOpenSkillCountInClearLevel(int clearLevel)
    {
        int count = 0;
        for (int k = 0; k < _skillTypeCount; k++)
        {
            if (GetOpenSkillLevelInClearLevel(clearLevel, k) >= 0)
            {
                count++;
            }
        }
        return count;
    }

    // the one skill that opens at a clear level; EndIdx when none or several (one is chosen)
    public int GetOpenSkillInClearLevel(int clearLevel)
    {
        // No skill type, or more than one, gives EndIdx, so the loop below only runs when exactly
        // one matches.
        if (GetOpenSkillCountInClearLevel(clearLevel) != 1)
        {
            return (int)InGameMgr.SkillType.EndIdx;
        }
        for (int k = 0; k < _skillTypeCount; k++)
        {
            if (GetOpenSkillLevelInClearLevel(clearLevel, k) >= 0)
            {
                return k;
            }
        }
        return (int)InGameMgr.SkillType.EndIdx;
    }

    // a skill's first level opens by itself; a later one that opens with others is chosen
    bool IsSelectSkillLevel(int skillType, int skillLevel)
    {
        // Level 0 never needs a choice; a later level does when another skill type opens on the
        // same clear. Example: clear level 9 opens MultiShot level 1 and Penetrate level 0, so
        // MultiShot's level 1 must be chosen and Penetrate's level 0 opens by itself.
        return skillLevel > 0 && GetOpenSkillCountInClearLevel(_arrSkillInfo[skillType][skillLevel].openClearLevel.GetValue()) > 1;
    }

    // whether a clear level opens skills to choose from
    public bool GetSelectSkillInClearLevel(int clearLevel)
    {
        for (int k = 0; k < _skillTypeCount; k++)
        {
            int level = GetOpenSkillLevelInClearLevel(clearLevel, k);
            if (level >= 0 && IsSelectSkillLevel(k, level))
            {
                return true;
            }
        }
        return false;
    }

    public bool IsOnlyOneSkillInClearLevel(InGameMgr.SkillType type, int clearLevel)
    {
        // True when the clear level opens exactly one skill type and it is this one.
        return GetOpenSkillCountInClearLevel(clearLevel) == 1 && GetOpenSkillLevelInClearLevel(clearLevel, (int)type) >= 0;
    }

    public SkillOpenInfo GetSkillOpenInfo(int clearLevel)
    {
        SkillOpenInfo info = new SkillOpenInfo();
        info.levelUp = GetOpenSkillCountInClearLevel(clearLevel) != 1;
        info.skillType = GetOpenSkillInClearLevel(clearLevel);
        info.skillLevel = info.skillType < _skillTypeCount ? GetOpenSkillLevelInClearLevel(clearLevel, info.skillType) : 0;
        return info;
    }

    public bool IsSelectedSkill(int skillType, int clearLevel)
    {
        // _skillSelectInfo[skillType] holds the clear levels at which that skill was chosen.
        return _fileSaveData._skillSelectInfo[skillType].Contains(clearLevel);
    }

    public InGameMgr.SkillType SelectedSkillInOpenLevel(int clearLevel)
    {
        for (int k = 0; k < _skillTypeCount; k++)
        {
            if (IsSelectedSkill(k, clearLevel))
            {
                return (InGameMgr.SkillType)k;
            }
        }
        return InGameMgr.SkillType.EndIdx;
    }

    // choosing a skill at a clear level drops the others chosen there
    public void ChangeSelectSkillInClearLevel(int skillType, int clearLevel, bool select)
    {
        // The clear level is taken from every skill first, so at most one skill holds the choice
        // there; select false just clears it. Skill levels are then recomputed.
        for (int k = 0; k < _skillTypeCount; k++)
        {
            _fileSaveData._skillSelectInfo[k].Remove(clearLevel);
        }
        if (select)
        {
            _fileSaveData._skillSelectInfo[skillType].Add(clearLevel);
        }
        CheckSkillLevel();
    }

    // a cleared level with a choice that is not made yet
    public bool CheckNoSelectSkill()
    {
        for (int i = 0; i < _skillOpenLevelList.Count; i++)
        {
            int level = _skillOpenLevelList[i];
            // With all skills bought open, uncleared levels count as well.
            if ((level <= GetLastClearLevel() || GetAllSkillOpen()) && GetSelectSkillInClearLevel(level) && SelectedSkillInOpenLevel(level) == InGameMgr.SkillType.EndIdx)
            {
                return true;
            }
        }
        return false;
    }

    // a skill's level: its levels opened by cleared levels (the chosen one where there is a choice); -1 none
    public void CheckSkillLevel()
    {
        for (int k = 0; k < _skillTypeCount; k++)
        {
            // Starts at -1 and takes the highest row that passes, since rows are walked upward; a
            // row skipped as unopened or unchosen leaves the previous level. Example: levels
            // opening at 3, 8 and 15 with a last clear of 10 give level 1.
            _skillLevel[k] = -1;
            for (int i = 0; i < _arrSkillInfo[k].Length; i++)
            {
                int level = _arrSkillInfo[k][i].openClearLevel.GetValue();
                if (level < 0 || (level > GetLastClearLevel() && !GetAllSkillOpen()))
                {
                    continue;
                }
                if (IsSelectSkillLevel(k, i) && !IsSelectedSkill(k, level))
                {
                    continue;
                }
                _skillLevel[k] = i;
            }
        }
    }

    public void CopySkillLevelArr(ref int[] arr)
    {
        // Hands back a copy, so changes to arr leave the cache as it is.
        arr = (int[])_skillLevel.Clone();
    }

    // while a replay plays, the skill levels it was recorded with
    public int GetSkillLevel(InGameMgr.SkillType type)
    {
        // During a replay the replay head's skill levels win, so the replayed run uses the skill
        // set it was recorded with.
        return _replayDataMgr.NowReplaying() ? _replayDataMgr.GetDataHead().skillLevelArr[(int)type] : _skillLevel[(int)type];
    }

    public bool GetSkillEnable(InGameMgr.SkillType type)
    {
        return GetSkillLevel(type) >= 0;
    }

    int GetSkillAttribute(InGameMgr.SkillType type, int level)
    {
        // A closed skill (level below 0) gives 0, so GetSkillActiveTime, GetSkillMultiShotCount
        // and GetSkillPenetrateMaxCount all read 0 for it.
        return level < 0 ? 0 : _arrSkillInfo[(int)type][level].attribute.GetValue();
    }

    public float GetSkillCoolTime(InGameMgr.SkillType type)
    {
        int level = GetSkillLevel(type);
        // A closed skill has no cool time.
        return level < 0 ? 0.0f : _arrSkillInfo[(int)type][level].coolTime.GetValue();
    }

    public float GetSkillActiveTime(InGameMgr.SkillType type)
    {
        return GetSkillAttribute(type, GetSkillLevel(type));
    }

    public float GetSkillActiveDelayTime(InGameMgr.SkillType type)
    {
        return _skillActiveDelayTime;
    }

    public float GetSkillConcentrateSlowRatio()
    {
        return _skillConcentrateSlowRatio;
    }

    public int GetSkillMultiShotCount(int level = -2)
    {
        // -2 is the default because -1 already means closed, and level -1 returns 0.
        return GetSkillAttribute(InGameMgr.SkillType.MultiShot, level == -2 ? GetSkillLevel(InGameMgr.SkillType.MultiShot) : level);
    }

    public int GetSkillPenetrateMaxCount()
    {
        return GetSkillAttribute(InGameMgr.SkillType.Penetrate, GetSkillLevel(InGameMgr.SkillType.Penetrate));
    }

    // a multishot arrow goes through one less
    public int GetSkillPenetrateMaxCount_MultiShotArrow()
    {
        // Floored at 0: a penetrate count of 3 gives 2, and 0 stays 0.
        return Mathf.Max(0, GetSkillPenetrateMaxCount() - 1);
    }

    public float PCMultishoAngle()
    {
        return _multiShotAngle;
    }

    public bool GetAllSkillOpen()
    {
        // Only the exact bought marker counts.
        return _fileSaveData.GetAllSkillOpen() == _allSkillOpenBought;
    }

    public void SetAllSkillOpen(bool open)
    {
        // Saves the options at once and recomputes skill levels, since all-open lifts the
        // clear-level limit in CheckSkillLevel.
        _fileSaveData.SetAllSkilOpen(open ? _allSkillOpenBought : _notBought);
        SaveOption();
        CheckSkillLevel();
    }

    //----------------------------------------
    //  Skill buttons and options
    //----------------------------------------
    public int GetSkillSelectSlot(int skillIdx)
    {
        return _fileSaveData.GetSkillSelectSlot(skillIdx);
    }

    public void SetSkillSelectSlot(int skillIdx, int slotID)
    {
        _fileSaveData.SetSkillSelectSlot(skillIdx, slotID);
    }

    public float GetSkillButtonScale()
    {
        return _fileSaveData.GetSkillButtonScale();
    }

    public void SetSkillButtonScale(float scale)
    {
        _fileSaveData.SetSkillButtonScale(scale);
    }

    public bool GetDetaileButtonHold()
    {
        return _fileSaveData.GetDetaileButtonHold();
    }

    public void SetDetaileButtonHold(bool hold)
    {
        _fileSaveData.SetDetaileButtonHold(hold);
    }

    public void ResetSkillButtonOption()
    {
        _fileSaveData.ResetSkillButtonOption();
    }

    public bool GetBGMFlag()
    {
        return _fileSaveData.GetBGMFlag();
    }

    public bool SwitchBGMFlag()
    {
        // Flips the flag and returns the new state read back from the save data.
        _fileSaveData.SetBGMFlag(!GetBGMFlag());
        return GetBGMFlag();
    }

    public bool GetFXFlag()
    {
        return _fileSaveData.GetFXFlag();
    }

    public bool SwitchFXFlag()
    {
        _fileSaveData.SetFXFlag(!GetFXFlag());
        return GetFXFlag();
    }

    public bool GetShadowFlag()
    {
        return _fileSaveData.GetShadowFlag();
    }

    public void SwitchShadowFlag()
    {
        _fileSaveData.SetShadowFlag(!GetShadowFlag());
    }

    public bool GetBloodEffectFlag()
    {
        return _fileSaveData.GetBloodEffectFlag();
    }

    public void SetBloodEffectFlag(bool flag)
    {
        _fileSaveData.SetBloodEffectFlag(flag);
    }

    public float GetJosystickSensitivity()
    {
        return _fileSaveData.GetJoystickSensitivity();
    }

    public void SetJoystickSensitivity(float sensitivity)
    {
        _fileSaveData.SetJoystickSensitivity(sensitivity);
    }

    public float GetJoystickScale()
    {
        return _fileSaveData.GetJoystickScale();
    }

    public void SetJoystickScale(float scale)
    {
        _fileSaveData.SetJoystickScale(scale);
    }

    public bool GetShowReviewPopup()
    {
        return _fileSaveData.GetReviewPopupShow();
    }

    public void SaveShowReviewPopup()
    {
        // Marks the review popup as shown and saves the options.
        _fileSaveData.ShowReviewPopup();
        SaveOption();
    }

    public bool GetDailyRewardNoti()
    {
        return _fileSaveData._dailyRewardNoti;
    }

    public void SetDailyRewardNoti(bool noti)
    {
        // Saved at once with the options.
        _fileSaveData._dailyRewardNoti = noti;
        SaveOption();
    }

    //----------------------------------------
    //  Plays between ads
    //----------------------------------------
    public void AddInGamePlayCount()
    {
        _inGamePlayCount++;
    }

    public void InitInGamePlayCount()
    {
        _inGamePlayCount = 0;
    }

    public int GetInGamePlayCount()
    {
        return _inGamePlayCount;
    }

    //----------------------------------------
    //  Tutorials
    //----------------------------------------
    // a level's tutorial is done once the level is cleared
    public bool TutorialComplete(int idx)
    {
        // _nLevelIdx indexes the level records, so it must be a valid level; a clear on either
        // difficulty completes the tutorial.
        int level = _arrTutorial[idx]._nLevelIdx;
        for (int d = 0; d < 2; d++)
        {
            if (_fileSaveData._arrLevelPlayData[d][level]._nStageState.GetValue() == (int)FileSaveData.StageState.Clear)
            {
                return true;
            }
        }
        return false;
    }

    //----------------------------------------
    //  Skins
    //----------------------------------------
    public int GetSelectedSkin()
    {
        return _fileSaveData._pcData._selectedSkinIdx.GetValue();
    }

    public void SetSelectedSkinIdx(int idx)
    {
        _fileSaveData._pcData._selectedSkinIdx.SetValue(idx);
    }

    public bool GetSkinOpen(int idx)
    {
        // Linear search comparing each open skin's value with idx.
        foreach (SInt skin in _fileSaveData._pcData._openSkinList)
        {
            if (skin.GetValue() == idx)
            {
                return true;
            }
        }
        return false;
    }

    public void AddSkinOpen(int idx)
    {
        // Never adds a duplicate, so each call grows the open list by at most one.
        if (!GetSkinOpen(idx))
        {
            _fileSaveData._pcData._openSkinList.Add(new SInt(idx));
        }
    }

    public int GetSkinOpenCount()
    {
        return _fileSaveData._pcData._openSkinList.Count;
    }

    public int GetSkinGrade(int idx)
    {
        // The skin getters index _arrSkin[idx] with no bounds check.
        return _arrSkin[idx].grade.GetValue();
    }

    public string GetSkinNameText(int idx)
    {
        return _multiLangMgr.GetString(_arrSkin[idx].nameTextID);
    }

    public int GetSkinGoldPrice(int idx)
    {
        return _arrSkin[idx].goldPrice.GetValue();
    }

    public float GetSkinMoveSpeed(int idx)
    {
        return _arrSkin[idx].movingSpeed.GetValue();
    }

    public int GetSkinMoveSpeedUI(int idx)
    {
        return _arrSkin[idx].speedUI;
    }

    public float GetSkinReloadSpeed(int idx)
    {
        return _arrSkin[idx].reloadSpeed.GetValue();
    }

    public int GetSkinReloadSpeedUI(int idx)
    {
        return _arrSkin[idx].reloadUI;
    }

    public float GetSkinShotSpeed(int idx)
    {
        return _arrSkin[idx].shotSpeed.GetValue();
    }

    public int GetSkinAbilityCount(int idx)
    {
        return _arrSkin[idx].skillList.Length;
    }

    public int GetSkinAbility(int idx, int abilityIdx)
    {
        return _arrSkin[idx].skillList[abilityIdx].GetValue();
    }

    // a skin's product is the skin products' row of the same place
    IAPItem GetSkinIAPItem(int idx)
    {
        // idx is a place among the skin rows, not a row of _arrIAPItem: with rows [gold, skin,
        // gold, skin], skin 1 is row 3.
        return _arrIAPItem[_skinIAPList[idx]];
    }

    public string GetSkinMarketID(int idx)
    {
        return GetSkinIAPItem(idx).ingameProductID;
    }

    public bool GetSkinShopEvent(int idx)
    {
        // A skin shows a shop event when its eventTextID is above 0.
        return GetSkinIAPItem(idx).eventTextID > 0;
    }

    public string GetSkinEventText(int idx)
    {
        return _multiLangMgr.GetString(GetSkinIAPItem(idx).eventTextID);
    }

    public int GetSkinShopEventOption1(int idx)
    {
        return GetSkinIAPItem(idx).eventOption1;
    }

    public int GetSkinShopEventOption2(int idx)
    {
        return GetSkinIAPItem(idx).eventOption2.GetValue();
    }

    //----------------------------------------
    //  In-app products
    //----------------------------------------
    public int GetIAPCount()
    {
        return _arrIAPItem.Length;
    }

    public string GetIAPProductID(int idx)
    {
        return _arrIAPItem[idx].ingameProductID;
    }

    public int GetIAPItemIdxWithProductID(string productID)
    {
        // Linear search by exact, case-sensitive match; -1 when the id is absent.
        for (int i = 0; i < _arrIAPItem.Length; i++)
        {
            if (_arrIAPItem[i].ingameProductID == productID)
            {
                return i;
            }
        }
        return -1;
    }

    public string GetIAPNameText(int idx)
    {
        return _multiLangMgr.GetString(_arrIAPItem[idx].nameTextID);
    }

    public int GetRemoveAdsShopIdx()
    {
        // Looked up by its fixed product id on each call, so -1 when the table lacks it.
        return GetIAPItemIdxWithProductID("removeAds");
    }

    public int GetAllOpenSkillIdx()
    {
        return GetIAPItemIdxWithProductID("allopenskill");
    }

    public bool isAllOpenSkillID(int idx)
    {
        return idx == GetAllOpenSkillIdx();
    }

    // a product found bought (a restore) is granted again
    public void SetOpenIAPItem(int idx)
    {
        // Checked in order: the remove-ads row, the all-skills row, then a skin row, which opens
        // the skin at its place in _skinIAPList; a gold pack or unknown index grants nothing.
        if (idx == GetRemoveAdsShopIdx())
        {
            SetNoAds(true);
        }
        else if (isAllOpenSkillID(idx))
        {
            SetAllSkillOpen(true);
        }
        else if (_skinIAPList.Contains(idx))
        {
            AddSkinOpen(_skinIAPList.IndexOf(idx));
        }
    }

    public bool NoAds()
    {
        return _fileSaveData.GetNoAds() == _noAdsBought;
    }

    public void SetNoAds(bool noAds)
    {
        // Stores the bought marker or the not-bought one and saves the options at once.
        _fileSaveData.SetNoAds(noAds ? _noAdsBought : _notBought);
        SaveOption();
    }

    public int GetGoldPackListCount()
    {
        return _goldPackList.Count;
    }

    public string GetGoldPackID(int idx)
    {
        // idx counts gold packs only: the n-th row with itemType 0.
        return _arrIAPItem[_goldPackList[idx]].ingameProductID;
    }

    public string GetGoldPackGameId(int idx)
    {
        return GetGoldPackID(idx);
    }

    public string GetGoldPackName(int idx)
    {
        return _multiLangMgr.GetString(_arrIAPItem[_goldPackList[idx]].nameTextID);
    }

    public int GetGoldPackGoldCount(int idx)
    {
        // A gold pack's gold amount is its eventOption2.
        return _arrIAPItem[_goldPackList[idx]].eventOption2.GetValue();
    }

    //----------------------------------------
    //  Abilities
    //----------------------------------------
    public SpecialEffectUseType GetAbilityUseType(int idx)
    {
        return _arrAbility[idx].useType;
    }

    public SpecialEffectType GetAbilityEffecType(int idx)
    {
        return _arrAbility[idx].effectType;
    }

    public int GetAbilityIconID(int idx)
    {
        return _arrAbility[idx].iconID;
    }

    public int GetAbilityNameID(int idx)
    {
        return _arrAbility[idx].nameTextID;
    }

    public int GetAbilityInfoID(int idx)
    {
        return _arrAbility[idx].infoTextID;
    }

    public int GetAbilityValue1(int idx)
    {
        return _arrAbility[idx].value1.GetValue();
    }

    public int GetAbilityValue2(int idx)
    {
        return _arrAbility[idx].value2.GetValue();
    }

    public int GetAbilityCount(int idx)
    {
        return _arrAbility[idx].count.GetValue();
    }

    public int GetAbilityCoolTime(int idx)
    {
        return _arrAbility[idx].coolTime.GetValue();
    }

    public float GetAbilityEffectTime(int idx)
    {
        return _arrAbility[idx].effectTime;
    }

    public int GetAbilityEffectSoundID(int idx)
    {
        return _arrAbility[idx].soundID;
    }

    //----------------------------------------
    //  Items: an item is an ability bought with gold
    //----------------------------------------
    public int GetItemTypeCount()
    {
        return _arrItem.Length;
    }

    public int GetItemAbilityIdx(int idx)
    {
        // An item points at a row of the ability table; the item getters below read that row.
        return _arrItem[idx].abilityIdx.GetValue();
    }

    public int GetItemPrice(int idx)
    {
        return _arrItem[idx].goldPrice.GetValue();
    }

    public string GetItemName(int idx)
    {
        return _multiLangMgr.GetString(GetAbilityNameID(GetItemAbilityIdx(idx)));
    }

    public string GetItemInfoText(int idx)
    {
        return _multiLangMgr.GetString(GetAbilityInfoID(GetItemAbilityIdx(idx)));
    }

    public SpecialEffectUseType GetItemUseType(int idx)
    {
        return GetAbilityUseType(GetItemAbilityIdx(idx));
    }

    public int GetItemInfoValue1(int idx)
    {
        return GetAbilityValue1(GetItemAbilityIdx(idx));
    }

    public int GetItemInfoValue2(int idx)
    {
        return GetAbilityValue2(GetItemAbilityIdx(idx));
    }

    public int GetItemInfoCount(int idx)
    {
        return GetAbilityCount(GetItemAbilityIdx(idx));
    }

    public int GetItemInfoCoolTime(int idx)
    {
        return GetAbilityCoolTime(GetItemAbilityIdx(idx));
    }

    public int GetItemSlotCount()
    {
        return _fileSaveData._itemSlotInfo.Length;
    }

    public int GetItemSlotInfo(int slot)
    {
        // A slot holds an item index; GetItemSlotIdxWithItem returns the first slot holding one,
        // or -1.
        return _fileSaveData._itemSlotInfo[slot];
    }

    public void SetItemSlotInfo(int slot, int itemIdx)
    {
        // Not saved here.
        _fileSaveData._itemSlotInfo[slot] = itemIdx;
    }

    public int GetItemSlotIdxWithItem(int itemIdx)
    {
        for (int i = 0; i < _fileSaveData._itemSlotInfo.Length; i++)
        {
            if (_fileSaveData._itemSlotInfo[i] == itemIdx)
            {
                return i;
            }
        }
        return -1;
    }

    //----------------------------------------
    //  Daily reward
    //----------------------------------------
    public int GetDailyRewardInfoLenth()
    {
        return _arrDailyReward.Length;
    }

    public int GetDailyRewardInfoType(int day)
    {
        // Indexed by day from 0 with no clamping: a day past the table throws.
        return _arrDailyReward[day].type.GetValue();
    }

    public int GetDailyRewardInfoTypeIdx(int day)
    {
        return _arrDailyReward[day].typeIdx.GetValue();
    }

    public int GetDailyRewardInfoCount(int day)
    {
        return _arrDailyReward[day].count.GetValue();
    }
}
