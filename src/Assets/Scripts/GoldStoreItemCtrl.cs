/*
 * Fills one gold pack entry in a store list from its index: the icon, a size scaled by that index,
 * the gold amount, and the store's local price string. SetInfo places and fills the entry, and buy
 * clicks pass the index on to handlers added through AddNoticeBuyButton.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GoldStoreItemCtrl : MonoBehaviour {

    public GameObject _goldPackIconSpriteArr;
    GoldBuyItemIconArr _goldBuyItemIconArr;
    private int _goldItemIdx = 0;
    public GameObject _goldIcon;
    private Image _goldIconImage;
    public GameObject _priceTextObject;
    private Text _priceText;
    public GameObject _goldCountObject;
    private MyNumber _goldCountNumber;
    private RectTransform _rt;

    public GameObject _discountBanner;
    public GameObject _discountTextObject;
    private Text _discountText;

    private bool _isInit = false;

    public delegate void NoticeBuyButton(int goldIdx);
    private NoticeBuyButton _NoticeBuyButton;

    void Awake()
    {
        Init();
    }

    /// <summary>
    /// Looks up each display component from its assigned object; SetInfo calls this too, so an
    /// entry can be filled before Awake has run.
    /// </summary>
    void Init()
    {
        if (_isInit == false)
        {
            _goldBuyItemIconArr = _goldPackIconSpriteArr.GetComponent<GoldBuyItemIconArr>();
            _goldIconImage = _goldIcon.GetComponent<Image>();
            _priceText = _priceTextObject.GetComponent<Text>();
            _goldCountNumber = _goldCountObject.GetComponent<MyNumber>();
            _rt = this.gameObject.GetComponent<RectTransform>();
            _discountText = _discountTextObject.GetComponent<Text>();
        }
    }

    // Use this for initialization
    void Start () {

    }

    void Update () {

    }

    public void SetInfo(int idx, Vector2 position)
    {
        Init();

        _goldItemIdx                            = idx;
        _rt.anchoredPosition                    = position;
        _goldIconImage.sprite                   = _goldBuyItemIconArr.GetGoldIcon(_goldItemIdx);
        // Higher indexes get larger icons: index 0 gives 0.55, index 1 gives 0.85 and index 2
        // gives 1.15.
        _goldIcon.transform.localScale          = Vector3.one * (0.55f + (float)idx * 0.3f);
        _goldCountNumber.SetNumber( DataMgr.Instance.GetGoldPackGoldCount(_goldItemIdx), 0);
        // The pack's game id is used as the product id, so the price shown comes from the store in
        // the player's local currency.
        _priceText.text                         = SIS.IAPManager.GetProductLocalPriceString(DataMgr.Instance.GetGoldPackGameId(_goldItemIdx));
        _priceText.font                         = DataMgr.Instance._multiLangMgr.GetFont();        
    }

    public void AddNoticeBuyButton( NoticeBuyButton func)
    {
        _NoticeBuyButton += func;
    }

    public void OnClickBuyButton()
    {
        // A handler must have been added through AddNoticeBuyButton first, since the delegate is
        // called without a null check.
        _NoticeBuyButton( _goldItemIdx);
    }

    public RectTransform GetRT()
    {
        // Looks up the transform on demand, so callers can get it even before Init has run.
        if (_rt == null)
        {
            _rt = this.gameObject.GetComponent<RectTransform>();
        }
        return _rt;
    }
}
