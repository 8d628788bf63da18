/*
 * Keeps the player's gold, item counts and per-level star gold in one text file and daily reward
 * progress in another, rewriting the wallet file on every change. It wires ad, purchase,
 * notification, sign-in and cloud key-value services to game callbacks, to DataMgr, and to
 * StoreMgr or MainMenuMgr. Cloud use runs in order: InitNPCloud synchronises, OnCloudInit records
 * the result and reads a summary of the cloud record, then NPCloudSaveAllData pushes this device's
 * data or MergeNPCloudData pulls the cloud's in. Gold changes are pushed to the cloud as well
 * whenever the sync type is Use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.Analytics;
using Services;
using VoxelBusters.NativePlugins;

//----------------------------------------
//  PluginMgr: the wallet, items and daily reward, and the services behind the game
//  (ads, sign-in, notifications, cloud save, purchases, analytics)
//----------------------------------------
public class PluginMgr
{
    //----------------------------------------
    //  Types
    //----------------------------------------
    public enum CloudInitState
    {
        None = 0,
        /// <summary>
        /// Set by InitNPCloud while the synchronise is pending; OnCloudInit replaces it with
        /// success or failure.
        /// </summary>
        RequestInit,
        InitSuccess,
        InitFailed,
    }

    /// <summary>
    /// Chooses which cloud keys SaveNPCloudData writes; Option writes only the gold.
    /// </summary>
    public enum SaveCloudType
    {
        LastClearLevel = 0,
        Option,
        Skin,
        SurvivalRecord,
    }

    public enum UseGoldType
    {
        Item = 0,
        Skin,
        Continue,
    }

    public delegate void NoticeAdClose();

    // this device's or the cloud's record, compared when choosing which to keep
    public class CloudDataInfo
    {
        /// <summary>
        /// Stays -1 when the cloud has no lastLevel key, as CreateCloudDataInfo reads it.
        /// </summary>
        public int lastLevel = -1;
        public int starCount;
        public int survivalBest;
        public int gold;
    }

    //----------------------------------------
    //  Variable
    //----------------------------------------
    static PluginMgr _instance;

    /// <summary>
    /// Built once, when the type is first used, under Unity's persistent data path.
    /// </summary>
    static string _sWalletFileName = Application.persistentDataPath + "/" + "GI.dat";
    static string _sDailyRewardFileName = Application.persistentDataPath + "/" + "DR.dat";
    const string _dateFormat = "yyyyMMdd";
    const int _maxLevelCount = 100;

    int _gold;
    Dictionary<int, int> _itemCount = new Dictionary<int, int>();
    /// <summary>
    /// Row index is difficulty 0 or 1, column is level 0 to 99; each row becomes one
    /// comma-separated line of the wallet file.
    /// </summary>
    int[,] _storyGoldReward = new int[2, _maxLevelCount];

    int _dailyRewardDay;                // days claimed in this round
    string _dailyRewardDate = "";       // the day of the last claim

    CloudInitState _cloudInitState = CloudInitState.None;
    CloudDataInfo _cloudDataInfo = new CloudDataInfo();

    NoticeAdClose _NoticeAdClose;
    Action _NoticeAdRewarded;
    Action<bool> _NoticeCloudInitResult;

    /// <summary>
    /// Created on first access; InitPluginMgr must still run to load the wallet and hook the
    /// service events.
    /// </summary>
    public static PluginMgr Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new PluginMgr();
            }
            return _instance;
        }
    }

    //----------------------------------------
    //  Init
    //----------------------------------------
    public void InitPluginMgr()
    {
        LoadWallet();
        // Each handler is removed before it is added, so calling InitPluginMgr again does not
        // subscribe it twice and run rewards or purchase results twice.
        AdService.Rewarded -= OnAdRewarded;
        AdService.Rewarded += OnAdRewarded;
        AdService.Closed -= OnAdClosed;
        AdService.Closed += OnAdClosed;
        SIS.IAPManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
        SIS.IAPManager.purchaseSucceededEvent += OnPurchaseSucceeded;
        SIS.IAPManager.purchaseFailedEvent -= OnPurchaseFailed;
        SIS.IAPManager.purchaseFailedEvent += OnPurchaseFailed;
    }

    void OnPurchaseSucceeded(string productID)
    {
        OnPurchaseResult(true, productID, null);
    }

    void OnPurchaseFailed(string productID, string error)
    {
        OnPurchaseResult(false, productID, error);
    }

    // a purchase's result: gold packs answer to the store, restore and the others to the main menu
    void OnPurchaseResult(bool success, string productID, string error)
    {
        for (int i = 0; i < DataMgr.Instance.GetGoldPackListCount(); i++)
        {
            if (DataMgr.Instance.GetGoldPackID(i) == productID)
            {
                StoreMgr.Instance.ResultBuyGold(success, error);
                return;
            }
        }
        // With no main menu loaded there is no receiver, so results that are not gold packs are
        // dropped.
        if (MainMenuMgr.instance == null)
        {
            return;
        }
        if (productID == "restore")
        {
            MainMenuMgr.instance.OpenRestoreResultPopup(success, -1);
        }
        else
        {
            MainMenuMgr.instance.OpenPurchaseResult(success, productID);
        }
    }

    //----------------------------------------
    //  Wallet: gold, items, star gold
    //----------------------------------------
    void LoadWallet()
    {
        // Starting from an empty wallet means a missing file leaves zero gold, no items and no
        // star gold.
        _gold = 0;
        _itemCount.Clear();
        Array.Clear(_storyGoldReward);
        if (!File.Exists(_sWalletFileName))
        {
            return;
        }
        string[] lines = File.ReadAllLines(_sWalletFileName);
        _gold = int.Parse(lines[0]);
        foreach (string pair in lines[1].Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] kv = pair.Split(':');
            _itemCount[int.Parse(kv[0])] = int.Parse(kv[1]);
        }
        for (int d = 0; d < 2; d++)
        {
            string[] stars = lines[2 + d].Split(',', StringSplitOptions.RemoveEmptyEntries);
            // Values past the 100th are ignored and missing ones stay 0.
            for (int i = 0; i < stars.Length && i < _maxLevelCount; i++)
            {
                _storyGoldReward[d, i] = int.Parse(stars[i]);
            }
        }
    }

    void SaveWallet()
    {
        List<string> items = new List<string>();
        foreach (KeyValuePair<int, int> pair in _itemCount)
        {
            items.Add(pair.Key + ":" + pair.Value);
        }
        string[] stars = new string[2];
        for (int d = 0; d < 2; d++)
        {
            List<string> row = new List<string>();
            for (int i = 0; i < _maxLevelCount; i++)
            {
                row.Add(_storyGoldReward[d, i].ToString());
            }
            stars[d] = string.Join(",", row);
        }
        // The whole file is rewritten each time, in the four-line layout LoadWallet reads.
        File.WriteAllLines(_sWalletFileName, new string[] { _gold.ToString(), string.Join(",", items), stars[0], stars[1] });
    }

    // the first run starts with the setting's gold and no items
    public void FirstSetGoldItem()
    {
        _gold = DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSettingData.AddGold);
        _itemCount.Clear();
        SaveWallet();
    }

    public int GetGoldSum()
    {
        return _gold;
    }

    public void AddGold(int gold)
    {
        _gold += gold;
        SaveWallet();
        // SaveNPCloudData writes nothing unless the cloud sync type is Use.
        SaveNPCloudData(SaveCloudType.Option);
    }

    public void UseGold(int gold)
    {
        // Spending goes through AddGold, so it is saved and synced to the cloud the same way.
        AddGold(-gold);
    }

    public int GetItemCountSum(int itemIdx)
    {
        int count;
        // An item never added reads as 0.
        return _itemCount.TryGetValue(itemIdx, out count) ? count : 0;
    }

    public void AddItemCount(int itemIdx, int count)
    {
        _itemCount[itemIdx] = GetItemCountSum(itemIdx) + count;
        SaveWallet();
    }

    // a game uses one of each item in the slots
    public void UseSelectedItems()
    {
        for (int i = 0; i < DataMgr.Instance.GetItemSlotCount(); i++)
        {
            int itemIdx = DataMgr.Instance.GetItemSlotInfo(i);
            // A slot holding -1 is empty, and an item with no stock is skipped, so counts do not
            // drop below zero here.
            if (itemIdx > -1 && GetItemCountSum(itemIdx) > 0)
            {
                _itemCount[itemIdx] = GetItemCountSum(itemIdx) - 1;
            }
        }
        SaveWallet();
    }

    // the stars already paid in gold at a level
    public int GetStoryModeGoldRewardInfo(int difficulty, int level)
    {
        // difficulty must be 0 or 1 and level below 100, the array's bounds.
        return _storyGoldReward[difficulty, level];
    }

    public void SetStoryModeGoldRewardInfo(int difficulty, int level, int star)
    {
        _storyGoldReward[difficulty, level] = star;
        SaveWallet();
    }

    public void UnityAnalytics_GoldUse(UseGoldType type, int idx, int gold)
    {
        Analytics.CustomEvent("GoldUse", new Dictionary<string, object> { { "type", type.ToString() }, { "idx", idx }, { "gold", gold } });
    }

    //----------------------------------------
    //  Daily reward: a reward a day, day after day through the table
    //----------------------------------------
    static string Today()
    {
        // The invariant culture and yyyyMMdd give a fixed eight-digit local date, so stored and
        // current dates compare as plain strings in any locale.
        return DateTime.Today.ToString(_dateFormat, CultureInfo.InvariantCulture);
    }

    public void InitDailyRewardState()
    {
        _dailyRewardDay = 0;
        _dailyRewardDate = "";
        SaveDailyRewardState();
    }

    public void LoadDailyRewardState()
    {
        if (!File.Exists(_sDailyRewardFileName))
        {
            InitDailyRewardState();
            return;
        }
        // The file holds day,date; after InitDailyRewardState it reads 0, and the date comes back
        // empty, so no day matches it.
        string[] values = File.ReadAllText(_sDailyRewardFileName).Split(',');
        _dailyRewardDay = int.Parse(values[0]);
        _dailyRewardDate = values[1].Trim();
    }

    void SaveDailyRewardState()
    {
        File.WriteAllText(_sDailyRewardFileName, _dailyRewardDay + "," + _dailyRewardDate);
    }

    // a new round begins once the whole table is claimed and a new day comes
    public void CheckDailyLogin()
    {
        // With a 7-row table and day 7 claimed yesterday, today resets the round to 0; if day 7
        // was claimed today, the reset waits for tomorrow so today still reads as claimed.
        if (_dailyRewardDay >= DataMgr.Instance.GetDailyRewardInfoLenth() && _dailyRewardDate != Today())
        {
            _dailyRewardDay = 0;
            SaveDailyRewardState();
        }
    }

    // today's row of the table; -1 when today's reward is claimed
    public int GetTodayRewardIdx()
    {
        if (_dailyRewardDate == Today())
        {
            return -1;
        }
        // The modulo keeps the row inside the table even before CheckDailyLogin resets the round:
        // day 7 with 7 rows gives row 0.
        return _dailyRewardDay % DataMgr.Instance.GetDailyRewardInfoLenth();
    }

    public bool GotDailyReward(int idx)
    {
        // Rows below the count of claimed days read as got; after a round resets to 0, every row
        // reads as not got.
        return idx < _dailyRewardDay;
    }

    public void SetTodayRewardGot()
    {
        // A second claim on the same day is ignored, so the day count rises at most once a day.
        if (GetTodayRewardIdx() == -1)
        {
            return;
        }
        _dailyRewardDay++;
        _dailyRewardDate = Today();
        SaveDailyRewardState();
    }

    //----------------------------------------
    //  Notifications
    //----------------------------------------
    // tomorrow's reward is announced: the day after today's (-1: today's is claimed, the next is due)
    public void SetDailyRewardNoti(int todayIdx)
    {
        // With todayIdx 2 unclaimed, tomorrow is row 3; with todayIdx -1 and 3 days claimed, it is
        // row 3; with 7 rows and 7 claimed, it wraps to row 0. The message shows the row plus one.
        int nextIdx = (todayIdx == -1 ? _dailyRewardDay : todayIdx + 1) % DataMgr.Instance.GetDailyRewardInfoLenth();
        // Cancelling first leaves this as the only pending notification, set for tomorrow's
        // midnight in local time.
        NotificationService.CancelAll();
        NotificationService.Schedule(DateTime.Today.AddDays(1), DataMgr.Instance._multiLangMgr.GetString(30084).Replace("{0}", (nextIdx + 1).ToString()));
    }

    public void DeleteAllLocalNoti()
    {
        NotificationService.CancelAll();
    }

    public void ClearRecievedNoti()
    {
        NotificationService.ClearReceived();
    }

    //----------------------------------------
    //  Ads
    //----------------------------------------
    public void AdMobRequestRewardBasedVideo()
    {
        // A rewarded ad is requested only when none is loaded.
        if (!AdService.IsRewardedReady())
        {
            AdService.RequestRewarded();
        }
    }

    public void AdMobRequestInterstitial()
    {
        // With NoAds on, interstitials are never requested; rewarded ads are not affected.
        if (!DataMgr.Instance.NoAds() && !AdService.IsInterstitialReady())
        {
            AdService.RequestInterstitial();
        }
    }

    public bool RewardAdsReady()
    {
        return AdService.IsRewardedReady();
    }

    public bool InterstiltialReady()
    {
        return !DataMgr.Instance.NoAds() && AdService.IsInterstitialReady();
    }

    public bool AdMobShowRewardBasedVideo()
    {
        return AdService.ShowRewarded();
    }

    public bool AdMobShowInterstitial()
    {
        // With NoAds on, ShowInterstitial is not called and false is returned.
        return !DataMgr.Instance.NoAds() && AdService.ShowInterstitial();
    }

    public void AddNoticeAdClose(NoticeAdClose func)
    {
        _NoticeAdClose += func;
    }

    public void DeleteNoticeAdClose(NoticeAdClose func)
    {
        _NoticeAdClose -= func;
    }

    public void AddNoticeAdRewarded(Action func)
    {
        _NoticeAdRewarded += func;
    }

    public void DeleteNoticeAdRewarded(Action func)
    {
        _NoticeAdRewarded -= func;
    }

    void OnAdRewarded()
    {
        if (_NoticeAdRewarded != null)
        {
            _NoticeAdRewarded();
        }
    }

    void OnAdClosed()
    {
        // A new rewarded ad is requested before the close listeners run, so one can be loading
        // when they next ask.
        AdMobRequestRewardBasedVideo();
        if (_NoticeAdClose != null)
        {
            _NoticeAdClose();
        }
    }

    //----------------------------------------
    //  Sign-in
    //----------------------------------------
    public void InitPF()
    {
        SignInService.SignIn();
    }

    public bool GetLoginComplete()
    {
        return SignInService.signedIn;
    }

    public string GetUserID()
    {
        // A null user id is returned as an empty string.
        return SignInService.userID ?? "";
    }

    //----------------------------------------
    //  Cloud save
    //----------------------------------------
    public CloudInitState GetNPCloudInitState()
    {
        return _cloudInitState;
    }

    public void AddNoticeCloudInitResult(Action<bool> func)
    {
        _NoticeCloudInitResult += func;
    }

    public void DeleteNoticeCloudInitResult(Action<bool> func)
    {
        _NoticeCloudInitResult -= func;
    }

    public void InitNPCloud()
    {
        _cloudInitState = CloudInitState.RequestInit;
        CloudServices.KeyValueStoreDidSynchroniseEvent += OnCloudInit;
        CloudServices.Synchronise();
    }

    void OnCloudInit(bool success)
    {
        // The handler removes itself on the first result, so later NPCloudSync calls do not re-run
        // this init.
        CloudServices.KeyValueStoreDidSynchroniseEvent -= OnCloudInit;
        _cloudInitState = success ? CloudInitState.InitSuccess : CloudInitState.InitFailed;
        if (success)
        {
            // The summary is read before listeners are told, so they can compare it through
            // GetCurrentCloudDataInfo.
            CreateCloudDataInfo();
        }
        if (_NoticeCloudInitResult != null)
        {
            _NoticeCloudInitResult(success);
        }
    }

    // the choice is asked for while none is made and the cloud holds a record
    public bool CheckCloudState()
    {
        // The gold key is written by every Option save, so its presence stands for a cloud record.
        return DataMgr.Instance.GetCloudSyncType() == FileSaveData.CloudSyncType.NoneSelect
            && _cloudInitState == CloudInitState.InitSuccess
            && CloudServices.HasKey("gold");
    }

    static int CloudInt(string key, int defaultValue)
    {
        string value = CloudServices.GetString(key);
        // A missing key gives the default; a non-numeric value makes int.Parse throw.
        return value == null ? defaultValue : int.Parse(value);
    }

    public void CreateCloudDataInfo()
    {
        _cloudDataInfo = new CloudDataInfo();
        _cloudDataInfo.gold = CloudInt("gold", 0);
        _cloudDataInfo.lastLevel = CloudInt("lastLevel", -1);
        _cloudDataInfo.starCount = CloudInt("starCount", 0);
        _cloudDataInfo.survivalBest = CloudInt("survivalBest", 0);
    }

    public CloudDataInfo GetCurrentCloudDataInfo()
    {
        return _cloudDataInfo;
    }

    // keeps a part of this device's data in the cloud, when the cloud is used
    public void SaveNPCloudData(SaveCloudType type, int option = -1)
    {
        // Nothing is written while the sync type is NoneSelect or any other value but Use.
        if (DataMgr.Instance.GetCloudSyncType() != FileSaveData.CloudSyncType.Use)
        {
            return;
        }
        switch (type)
        {
            case SaveCloudType.LastClearLevel:
                CloudServices.SetString("lastLevel", DataMgr.Instance.GetLastClearLevel().ToString());
                CloudServices.SetString("starCount", DataMgr.Instance.GetStageStarSum(-1).ToString());
                break;
            case SaveCloudType.Option:
                CloudServices.SetString("gold", _gold.ToString());
                break;
            case SaveCloudType.Skin:
                CloudServices.SetString("skin", DataMgr.Instance.GetSelectedSkin().ToString());
                break;
            case SaveCloudType.SurvivalRecord:
                // survivalBest is overwritten on each call with the given mode's score, while
                // survival_ keeps one key per mode; NPCloudSaveAllData writes the current defence
                // difficulty last, so survivalBest ends as its score.
                CloudServices.SetString("survivalBest", DataMgr.Instance.GetDefenceLevelScore(option).ToString());
                CloudServices.SetString("survival_" + option, DataMgr.Instance.GetDefenceLevelScore(option).ToString());
                break;
        }
    }

    public void SaveNPCloudDataStoryLevelClearInfo(int difficulty, int level)
    {
        if (DataMgr.Instance.GetCloudSyncType() != FileSaveData.CloudSyncType.Use)
        {
            return;
        }
        // a level not cleared is an empty record
        CloudServices.SetString("level_" + difficulty + "_" + level, DataMgr.Instance.GetStageStarCount(level, difficulty) == 0 ? ""
            : DataMgr.Instance.GetUseArrow(level, difficulty) + ";" + DataMgr.Instance.GetClearTime(level, difficulty).ToString(CultureInfo.InvariantCulture));
    }

    // this device's whole record goes to the cloud, every level's
    public void NPCloudSaveAllData()
    {
        for (int d = 0; d < 2; d++)
        {
            // The bound is inclusive, so level GetMaxLevel is written too, for each of the two
            // difficulties.
            for (int i = 0; i <= DataMgr.Instance.GetMaxLevel(); i++)
            {
                SaveNPCloudDataStoryLevelClearInfo(d, i);
            }
        }
        for (int i = 0; i < DataMgr.Instance.GetDefenceModeLevelCount(); i++)
        {
            SaveNPCloudData(SaveCloudType.SurvivalRecord, i);
        }
        SaveNPCloudData(SaveCloudType.SurvivalRecord, DataMgr.Instance.GetDefenceDifficulty());
        SaveNPCloudData(SaveCloudType.LastClearLevel);
        SaveNPCloudData(SaveCloudType.Option);
        SaveNPCloudData(SaveCloudType.Skin);
    }

    public void NPCloudSync()
    {
        CloudServices.Synchronise();
    }

    // the cloud's record replaces this device's: its gold, skin, level clears and defence bests
    public void MergeNPCloudData()
    {
        // The cloud gold replaces the local gold only when the key exists; otherwise the local
        // value is kept.
        _gold = CloudInt("gold", _gold);
        SaveWallet();
        int skin = CloudInt("skin", -1);
        // -1 from a missing skin key leaves the local skin as it is.
        if (skin >= 0)
        {
            DataMgr.Instance.AddSkinOpen(skin);
            DataMgr.Instance.SetSelectedSkinIdx(skin);
        }
        for (int d = 0; d < 2; d++)
        {
            for (int i = 0; i <= DataMgr.Instance.GetMaxLevel(); i++)
            {
                string record = CloudServices.GetString("level_" + d + "_" + i);
                // Empty records, written for levels with no stars, are skipped, so they do not
                // clear local data.
                if (!string.IsNullOrEmpty(record))
                {
                    string[] values = record.Split(';');
                    // values[0] is the arrow count and values[1] the clear time, as
                    // SaveNPCloudDataStoryLevelClearInfo joined them.
                    DataMgr.Instance.SetClearLevelData(i, int.Parse(values[0]), float.Parse(values[1], CultureInfo.InvariantCulture), d);
                }
            }
        }
        for (int i = 0; i < DataMgr.Instance.GetDefenceModeLevelCount(); i++)
        {
            int score = CloudInt("survival_" + i, 0);
            // A score of 0 or a missing key is not applied.
            if (score > 0)
            {
                DataMgr.Instance.SetDefenceLevelBestScore(i, score);
            }
        }
        // After the merge the skill level is checked again, all game data is saved, and the cloud
        // summary is read again so it matches what was merged.
        DataMgr.Instance.CheckSkillLevel();
        DataMgr.Instance.SaveAllGameData();
        CreateCloudDataInfo();
    }
}
