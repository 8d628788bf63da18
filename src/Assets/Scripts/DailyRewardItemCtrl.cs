/*
 * Shows one day of a daily reward table: its localized day label, reward count and, for item
 * rewards, an item icon. SetInfo places the item, then marks it as the current day, a past day
 * claimed or missed, or a future day. Clicks on the current day are passed to a callback with the
 * row index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardItemCtrl : MonoBehaviour
{
    public GameObject _itemSpritePrefab;
    SpecialEffectIconListCtrl _iconListCtrl;

    public GameObject _countNumberObject;
    MyNumber _countNumberCtrl;

    public GameObject _iconImageObject;
    Image _iconImage;

    public GameObject _iconItemRect;

    public GameObject _completeCheck;
    public GameObject _failedCheck;

    public GameObject _selectArrow;

    public GameObject _dayTextObject;
    Text _dayText;
    System.Text.StringBuilder _uiTextBuilder = new System.Text.StringBuilder();

    /// <summary>
    /// Holds -1 until SetInfo assigns the table row; SetDayText shows it as a 1-based day.
    /// </summary>
    int _tableIdx = -1;

    bool _isInit = false;

    Button _buttonComponent;

    NoticeRewardItemClick _NoticeRewardItemClick;
    public delegate void NoticeRewardItemClick(int idx);

    void Start()
    {

    }

    public void Init()
    {
        // SetInfo calls Init itself, so an item can be filled before Unity runs Start. The flag
        // keeps the component lookups to a single run.
        if (!_isInit)
        {
            _isInit = true;
            _iconListCtrl = _itemSpritePrefab.GetComponent<SpecialEffectIconListCtrl>();
            _countNumberCtrl = _countNumberObject.GetComponent<MyNumber>();
            _iconImage = _iconImageObject.GetComponent<Image>();

            _dayText = _dayTextObject.GetComponent<Text>();            

            _buttonComponent = gameObject.GetComponent<Button>();
        }
    }
    // Update is called once per frame
    void Update()
    {

    }

    // pos : 들어갈 위치
    // idx : 테이블에 몇번째인지
    // currentDay : 현재 몇일차인지
    public bool SetInfo(Vector3 pos, int idx, int currentDay, NoticeRewardItemClick notiFunc)
    {
        bool ret = false;

        Init();

        gameObject.transform.localPosition = pos;

        _tableIdx = idx;
        // The callback is added with +=, so each SetInfo call on the same item adds another
        // subscriber.
        _NoticeRewardItemClick += notiFunc;

        _countNumberCtrl.SetNumber(0, DataMgr.Instance.GetDailyRewardInfoCount(idx));

        // SetDayText reads _tableIdx, so it must come after the assignment above.
        SetDayText();

        // Type 1 rows show an item icon, looked up in the sprite list by the row's type index;
        // other types hide the icon frame.
        if (DataMgr.Instance.GetDailyRewardInfoType(idx) == 1)
        {
            _iconImage.sprite = _iconListCtrl.GetItemIcon(DataMgr.Instance.GetDailyRewardInfoTypeIdx(idx));
            _iconItemRect.SetActive(true);
        }
        else
        {
            _iconItemRect.SetActive(false);
        }
        
        // Only the current day keeps its button enabled, shows the arrow and makes SetInfo return
        // true. For example, with currentDay 2, row 2 returns true while rows 0, 1 and 3 have
        // their buttons disabled.
        if(idx == currentDay)
        {
            _selectArrow.SetActive(true);

            ret = true;
        }
        else
        {
            _buttonComponent.enabled = false;
            _selectArrow.SetActive(false);
        }

        // Past days show a complete check if the reward was received and a failed check otherwise;
        // today and later days show neither.
        if (idx < currentDay)
        {
            if (PluginMgr.Instance.GotDailyReward(idx))
            {
                _completeCheck.SetActive(true);
                _failedCheck.SetActive(false);
            }
            else
            {
                _completeCheck.SetActive(false);
                _failedCheck.SetActive(true);
            }
        }
        else
        {
            _completeCheck.SetActive(false);
            _failedCheck.SetActive(false);
        }
        return ret;
    }

    public void SetCompleteCheck()
    {
        _completeCheck.SetActive(true);        
        _selectArrow.SetActive(false);

        _buttonComponent.enabled = false;
    }

    public void SetDayText()
    {
        _uiTextBuilder.Remove(0, _uiTextBuilder.Length);
        // For example, _tableIdx 0 fills the localized pattern with 1.
        _uiTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30085), _tableIdx + 1);
        
        _dayText.text = _uiTextBuilder.ToString();
        _dayText.font = DataMgr.Instance._multiLangMgr.GetFont();
    }


    public void OnClick()
    {
        // A callback must already be registered through SetInfo; it receives this item's table
        // row.
        _NoticeRewardItemClick(_tableIdx);
    }

}
