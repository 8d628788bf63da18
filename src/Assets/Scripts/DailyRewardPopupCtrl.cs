/*
 * Builds and runs the daily reward popup. On its first Init it lays out one slot per reward-table
 * row and fills the result panel with today's reward. Clicking a slot marks today's reward as
 * taken, pays gold or items, and scales the result panel in. Closing the panel scales it back to
 * 0, and its scale-end callback then reveals the close button and, when allowed, a bonus-gold ad
 * button. The ad flow pays the bonus only if the rewarded callback fired before the ad-close
 * callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardPopupCtrl : MonoBehaviour
{
    public GameObject _itemListCenter;
    public GameObject _itemCtrPrefab;

    public GameObject _resultPopup;
    UIMovingCtrl _resultPopupMovingCtrl;

    public GameObject _itemSpritePrefab;
    SpecialEffectIconListCtrl _iconListCtrl;

    public GameObject _countNumberObject;
    MyNumber _countNumberCtrl;

    public GameObject _iconImageObject;
    Image _iconImage;

    public GameObject _iconItemRect;

    public GameObject _textObject;
    Text _text;    
    System.Text.StringBuilder _uiTextBuilder = new System.Text.StringBuilder();

    public GameObject _rewardNotiSetXImage;

    public GameObject _bonusGoldAdsButton;
    UIMovingCtrl _bonusGoldAdsButtonMoving;
    public GameObject _bonusGoldNumber;
    MyNumber _bonusGoldNumberCtrl;

    /// <summary>
    /// Blocks repeated bonus clicks while an ad is showing or after the bonus is paid, and is
    /// cleared again whenever the ad cannot be shown or ends unrewarded.
    /// </summary>
    bool _bonusGoldGot = false;
    /// <summary>
    /// Set by the rewarded callback so that CompleteBonusGold, which runs when the ad closes, can
    /// tell a finished ad from one that was skipped.
    /// </summary>
    bool _bonusGoldAdEnd = false;

    /// <summary>
    /// Stays null when todayIdx is -1 or no slot reports itself as today, and NoticeRewardItemClick
    /// calls into it.
    /// </summary>
    DailyRewardItemCtrl _todayItemCtrl;

    public GameObject _closeButton;
    UIMovingCtrl _closeButtonMoving;

    void Awake()
    {
        Init();
    }    

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Init may run more than once, from Awake or from outside code, so this flag keeps the slots
    /// from being built twice.
    /// </summary>
    bool _isInit = false;
    public void Init()
    {
        if (!_isInit)
        {
            _isInit = true;
            _resultPopupMovingCtrl = _resultPopup.GetComponent<UIMovingCtrl>();
            _iconListCtrl = _itemSpritePrefab.GetComponent<SpecialEffectIconListCtrl>();
            _countNumberCtrl = _countNumberObject.GetComponent<MyNumber>();
            _iconImage = _iconImageObject.GetComponent<Image>();
            _text = _textObject.GetComponent<Text>();
            _bonusGoldAdsButtonMoving = _bonusGoldAdsButton.GetComponent<UIMovingCtrl>();
            _bonusGoldNumberCtrl = _bonusGoldNumber.GetComponent<MyNumber>();

            // The bonus shown here comes from game setting 24, the same value CompleteBonusGold
            // pays out.
            _bonusGoldNumberCtrl.SetNumber(0, DataMgr.Instance.GetGameSettingData(24));
            _closeButtonMoving = _closeButton.GetComponent<UIMovingCtrl>();
            // An index of -1 skips building the slots and filling the result panel.
            int todayIdx = PluginMgr.Instance.GetTodayRewardIdx();
            if (todayIdx > -1)
            {
                for (int i = 0; i < DataMgr.Instance.GetDailyRewardInfoLenth(); i++)
                {
                    GameObject itemCtrObj = Instantiate(_itemCtrPrefab, _itemListCenter.transform);
                    DailyRewardItemCtrl itemCtr = itemCtrObj.GetComponent<DailyRewardItemCtrl>();

                    // The slot for which SetInfo returns true becomes _todayItemCtrl. If several
                    // slots return true, the last one wins.
                    if (itemCtr.SetInfo(GetPosition(i), i, todayIdx, NoticeRewardItemClick))
                    {
                        _todayItemCtrl = itemCtr;
                    }
                }
                SetResultPopup(todayIdx);
            }

            // One scale-end callback serves both opening and closing, and NoticeResultPopupEnd
            // tells the two apart.
            _resultPopupMovingCtrl.AddNoticeScaleEnd(NoticeResultPopupEnd);
            _resultPopup.SetActive(false);

            // The X mark is visible while the notification setting is off.
            _rewardNotiSetXImage.SetActive(!DataMgr.Instance.GetDailyRewardNoti());

            _bonusGoldGot = false;
            _closeButton.SetActive(false);
            _bonusGoldAdsButton.SetActive(false);
        }
    }

    public void SetResultPopup(int dayIdx)
    {
        // Type 1 rewards show an item icon chosen by the row's type index. Every other type hides
        // the icon frame.
        if(DataMgr.Instance.GetDailyRewardInfoType(dayIdx) == 1)
        {
            _iconImage.sprite = _iconListCtrl.GetItemIcon(DataMgr.Instance.GetDailyRewardInfoTypeIdx(dayIdx));
            _iconItemRect.SetActive(true);
        }
        else
        {
            _iconItemRect.SetActive(false);
        }

        _countNumberCtrl.SetNumber(0, DataMgr.Instance.GetDailyRewardInfoCount(dayIdx));

        _uiTextBuilder.Remove(0, _uiTextBuilder.Length);
        // Text 30084 gets a 1-based day number, so dayIdx 0 displays as 1.
        _uiTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30084), dayIdx + 1);
        _text.text = _uiTextBuilder.ToString();
        _text.font = DataMgr.Instance._multiLangMgr.GetFont();
    }
    public void NoticeRewardItemClick(int tableIdx)
    {
        _todayItemCtrl.SetCompleteCheck();

        // The panel starts at scale 0 and grows to scale index 1.
        _resultPopupMovingCtrl.SetScale(0);
        _resultPopupMovingCtrl.StartScale(1, 0.0f, 0.07f, 0.6f, false);
        _resultPopup.SetActive(true);

        SoundMgr.Instance.PlayFX(SoundMgr.FxType.FX_TABLE_ITEM_GET);
        SoundMgr.Instance.PlayFX(SoundMgr.FxType.FX_TABLE_REWARD_GET_GOLD);

        // The reward is recorded as taken first, then paid. Type 0 adds gold and plays the gold
        // effect from the icon, while any other type adds items by type index.
        PluginMgr.Instance.SetTodayRewardGot();
        if(DataMgr.Instance.GetDailyRewardInfoType(tableIdx) == 0)
        {
            PluginMgr.Instance.AddGold(DataMgr.Instance.GetDailyRewardInfoCount(tableIdx));
            MainMenuMgr.instance.CreateGoldAddEffect(DataMgr.Instance.GetDailyRewardInfoCount(tableIdx), _iconImageObject.GetComponent<RectTransform>());
        }
        else
        {
            PluginMgr.Instance.AddItemCount(DataMgr.Instance.GetDailyRewardInfoTypeIdx(tableIdx), DataMgr.Instance.GetDailyRewardInfoCount(tableIdx));
        }
    }

    public void NoticeResultPopupEnd()
    {
        // Only the closing scale to index 0 hides the panel and moves on. The opening scale also
        // ends here and is ignored.
        if(_resultPopupMovingCtrl.GetCurrentScaleIdx() == 0)
        {
            _resultPopup.SetActive(false);
            CompleteMainReward();
        }
    }

    private void CompleteMainReward() {
        _closeButton.SetActive(true);
        _closeButtonMoving.SetScale(0);
        _closeButtonMoving.StartScale(1, 0.0f, 0.08f, 0.7f, false);
        //1단계 이상 클리어시
        if (DataMgr.Instance.GetTotalScore(0) == 0 || PluginMgr.Instance.RewardAdsReady() == false)
        {
            // The ad button stays hidden when total score 0 is zero or no rewarded ad is ready.
            _bonusGoldAdsButton.SetActive(false);
        }
        else
        {
            _bonusGoldAdsButton.SetActive(true);
            _bonusGoldAdsButtonMoving.SetScale(0);
            _bonusGoldAdsButtonMoving.StartScale(1, 0.0f, 0.08f, 0.7f, false);
        }
    }

    public Vector3 GetPosition(int idx)
    {
        float x = -230.0f;
        float xGap = 151.8f;
        float y = 105.0f;
        float yGap = 210.0f;

        // Slots sit in a grid of four columns. For example, idx 5 lands in column 1, row 1, giving
        // x = -230 + 151.8 = -78.2 and y = 105 - 210 = -105.
        return new Vector3(x + (idx % 4) * xGap, y - (idx / 4) * yGap, 0.0f);
    }

    public void OnClickResultPopupCheckButton()
    {
        // Scaling to index 0 fires NoticeResultPopupEnd, which hides the panel and shows the
        // follow-up buttons.
        _resultPopupMovingCtrl.StartScale(0, 0.0f, -0.04f, 0.4f, false);
    }

    public void OnClickRewardNotiSet()
    {
        // The stored flag is flipped first, so the reads that follow see the new value. Turning it
        // on schedules a notification for today's index, and turning it off deletes all local
        // notifications.
        DataMgr.Instance.SetDailyRewardNoti(!DataMgr.Instance.GetDailyRewardNoti());
        _rewardNotiSetXImage.SetActive(!DataMgr.Instance.GetDailyRewardNoti());

        if (DataMgr.Instance.GetDailyRewardNoti())
        {
            PluginMgr.Instance.SetDailyRewardNoti(PluginMgr.Instance.GetTodayRewardIdx());
        }
        else
        {
            PluginMgr.Instance.DeleteAllLocalNoti();
        }
    }

    public void OnClickBonusGoldButton()
    {
        if(_bonusGoldGot == false)
        {
            _bonusGoldGot = true;
            // The close callback is registered before the ad is shown, so it is in place whenever
            // the ad closes.
            PluginMgr.Instance.AddNoticeAdClose(CompleteBonusGold);
            bool ads = PluginMgr.Instance.AdMobShowRewardBasedVideo();

            if(ads) {
                _bonusGoldAdEnd = false;
                SoundMgr.Instance.StopFX();
                SoundMgr.Instance.StopBGM();
                PluginMgr.Instance.AddNoticeAdRewarded(BonusAdsEnd);
            }
            else {
                // If the ad could not be shown, the close callback is removed and the guard is
                // reset, so the player can tap again.
                PluginMgr.Instance.DeleteNoticeAdClose(CompleteBonusGold);
                _bonusGoldGot = false;
            }
        }
    }

    void AfterAd() {
        MainMenuMgr.instance.PlayMenuBGM();
    }

    public void BonusAdsEnd()
    {
        _bonusGoldAdEnd = true;
        // The handler removes itself, so it marks the flag at most once per registration.
        PluginMgr.Instance.DeleteNoticeAdRewarded(BonusAdsEnd);
    }

    public void CompleteBonusGold()
    {
        AfterAd();

        // Both callbacks are removed whatever the result, so the next ad starts with a clean set.
        PluginMgr.Instance.DeleteNoticeAdClose(CompleteBonusGold);
        PluginMgr.Instance.DeleteNoticeAdRewarded(BonusAdsEnd);

        if (_bonusGoldAdEnd)
        {
            PluginMgr.Instance.AddGold(DataMgr.Instance.GetGameSettingData(24));
            MainMenuMgr.instance.CreateGoldAddEffect(DataMgr.Instance.GetGameSettingData(24), _bonusGoldAdsButton.GetComponent<RectTransform>());
            _bonusGoldAdsButtonMoving.SetScale(1);
            _bonusGoldAdsButtonMoving.StartScale(0, 0.0f, -0.1f, 0.3f, true);            
        }
        else
        {
            // An ad closed without the rewarded callback pays nothing and leaves the button usable
            // again.
            _bonusGoldGot = false;
        }

    }

    public void OnClickClose()
    {
        MainMenuMgr.instance.CloseCurrentPopup();
    }
}
