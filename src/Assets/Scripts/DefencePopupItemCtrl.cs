/*
 * Drives one item slot in a popup: it shows an item type's icon, localized name and owned count,
 * and plays scale animations and sounds on the slot. Component references are cached once by Init,
 * which Awake and Reset both call, so Reset works even if it runs before Awake. Reset sets the
 * item type that all later calls use. Buy clicks are checked against the player's gold, and icon
 * clicks are forwarded to the listeners added through AddNoticeClickedItem.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DefencePopupItemCtrl : MonoBehaviour {

    public GameObject _itemIconListPrefab;
    SpecialEffectIconListCtrl _itemIconListCtrl;

    public GameObject _nameObject;
    private Text _nameText;
    public GameObject _itemIcon;
    private Image _itemIconImage;
    public GameObject _countNumberObject;
    private MyNumber _countNumberCtrl;


    private UIMovingCtrl _uiMovingCtrl;

    /// <summary>
    /// Starts at -1, so the first Reset with any real type counts as a change and fills the slot.
    /// </summary>
    private int _itemType = -1;
    public delegate void NoticeClickedItem(int typeIdx);
    private NoticeClickedItem _NoticeClickedItem;

    private bool _isInit = false;

    // Use this for initialization
    void Awake () {

        Init();
    }

    public void Init()
    {
        // The flag lets Awake and Reset both call Init while the component lookups run only once.
        if (_isInit == false)
        {
            _isInit = true;
            _nameText = _nameObject.GetComponent<Text>();
            _itemIconImage = _itemIcon.GetComponent<Image>();
            _countNumberCtrl = _countNumberObject.GetComponent<MyNumber>();
            _itemIconListCtrl = _itemIconListPrefab.GetComponent<SpecialEffectIconListCtrl>();
            _uiMovingCtrl = this.gameObject.GetComponent<UIMovingCtrl>();

        }
    }

    // Use this for initialization
    void Start () {
    }

    void Update () {
    }

    public void Reset(int itemType)
    {
        Init();

        // 현재 아이템이랑 다른 아이템이면
        if (_itemType != itemType)
        {
            _itemType                       = itemType;

            _itemIconImage.sprite           = _itemIconListCtrl.GetItemIcon(_itemType);

            _nameText.text                  = DataMgr.Instance.GetItemName(_itemType);
            _nameText.font                  = DataMgr.Instance._multiLangMgr.GetFont();

            RefleshCountNumber();
        }
    }

    public void RefleshCountNumber()
    {
        // Reads the current total from PluginMgr each time, so it can be called alone after a
        // purchase without a full Reset.
        _countNumberCtrl.SetNumber(0, PluginMgr.Instance.GetItemCountSum(_itemType));
    }

    public void AddNoticeClickedItem(NoticeClickedItem func)
    {
        _NoticeClickedItem += func;
    }

    public Sprite GetIconSprite()
    {
        return _itemIconImage.sprite;
    }

    public void SetPosition( Vector3 pos)
    {
        RectTransform rt                = this.gameObject.GetComponent<RectTransform>();
        // The cast to Vector2 drops pos.z; only x and y place the slot.
        rt.anchoredPosition              = (Vector2)pos;
    }

    public void SetFocus(bool focus)
    {
        if (focus == true)
        {
            _uiMovingCtrl.StartScale(2, 0.0f, 0.05f);
        }
        else
        {
            _uiMovingCtrl.StartScale(1, 0.0f, 0.05f);
        }
    }

    public void SetNomalSize()
    {
        _uiMovingCtrl.StartScale(0, 0.0f, -0.05f, 0.4f);
    }
    
    // 외부에서 숫자 갱신으로 숫자 커지는 이펙트
    public void CountAddEffect()
    {
        _uiMovingCtrl.StartScale(0, 0.3f, 0.5f, 0.5f);
        SoundMgr.Instance.PlayFX((int)SoundListFX.UseMedicine);
        SoundMgr.Instance.PlayFX((int)SoundListFX.ButtonClick);
    }

    public void OnClickBuyItem()
    {        
        // 골드보유량 충분
        if ( DataMgr.Instance.GetItemPrice(_itemType) <= PluginMgr.Instance.GetGoldSum() )
        {
            MainMenuMgr.instance.OpenCheckGoldUsePopup(GoldBuyItemType.InGameItem, _itemType);            
        }
        // 골드 부족
        else
        {
            StoreMgr.Instance.OpenNotEnoughGold();
        }
    }

    public void OnClickItemIcon()
    {
        // At least one handler must have been added through AddNoticeClickedItem before the icon
        // is clicked, since the delegate is called without a null check.
        _NoticeClickedItem(_itemType);
    }
}
