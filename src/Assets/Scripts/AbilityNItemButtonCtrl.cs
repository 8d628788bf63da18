/*
 * Drives the visuals of one ability-or-item button. Init caches the components of the assigned
 * child objects once, and it runs from both Awake and SetType, so SetType works even before Awake
 * has run. SetType asks DataMgr for an icon index by table ID, then picks the ability or item
 * sprite, background and scale, and copies the result onto the optional progress image. The other
 * public methods toggle or set the progress fill, the count and charge numbers and the button
 * component, or start a bounce scale animation through UIMovingCtrl.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityNItemButtonCtrl : MonoBehaviour
{
    public GameObject _iconListCtrlPrefab;
    private SpecialEffectIconListCtrl _iconListCtrl;

    public GameObject _iconImageObject;
    private Image _iconImage;

    /// <summary>
    /// Optional; Init and SetType skip it when unassigned.
    /// </summary>
    public GameObject _iconProgressImageObject;
    private Image _iconProgressImage;

    public GameObject _rectImageObject;
    private Image _rectImage;

    public GameObject _countNumber;
    private MyNumber _countNumberCtrl;

    /// <summary>
    /// Optional; when assigned, Init caches its MyNumber and hides it.
    /// </summary>
    public GameObject _chargeNumber;
    private MyNumber _chargeNumberCtrl;

    public enum ButtonType
    {
        Ability,
        Item,
    }
    private ButtonType _buttonType;
    public GameObject _buttonObject;
    private Button _buttonCtrl;

    private UIMovingCtrl _uiMovingCtrl;

    private int tableID;
    

    /// <summary>
    /// Makes Init idempotent, because it is reached from Awake and again from every SetType call.
    /// </summary>
    private bool isInit = false;
    

    void Awake()
    {
        Init();
    }

    void Init()
    {
        if(!isInit)
        {
            _iconListCtrl = _iconListCtrlPrefab.GetComponent<SpecialEffectIconListCtrl>();
            _iconImage = _iconImageObject.GetComponent<Image>();
            if(_iconProgressImageObject != null)
            {
                _iconProgressImage = _iconProgressImageObject.GetComponent<Image>();
            }
            _rectImage = _rectImageObject.GetComponent<Image>();
            _countNumberCtrl = _countNumber.GetComponent<MyNumber>();

            _buttonCtrl = _buttonObject.GetComponent<Button>();


            _uiMovingCtrl = gameObject.GetComponent<UIMovingCtrl>();

            // The count starts hidden, and SetCount shows it again.
            _countNumber.SetActive(false);
            if(_chargeNumber != null)
            {
                _chargeNumberCtrl = _chargeNumber.GetComponent<MyNumber>();
                _chargeNumber.SetActive(false);
            }

            isInit = true;
        }

        
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    
    public void SetType(ButtonType type, int tableID)
    {
        // Awake does not run while a GameObject is inactive, so calling Init here keeps the cached
        // references valid for a button that was configured before it was activated.
        Init();
        int iconIdx = DataMgr.Instance.GetAbilityIconID(tableID);
        switch (type)
        {
            case ButtonType.Ability:
                _iconImage.sprite = _iconListCtrl.GetAbilityIcon(iconIdx);
                _rectImage.sprite = _iconListCtrl.GetAbilityBG();
                _iconImageObject.transform.localScale = Vector3.one;
                break;

            case ButtonType.Item:
                // Item icons are drawn at 90% scale, and the Ability branch resets the scale to
                // one, so a button reused across types never keeps the smaller size.
                _iconImageObject.transform.localScale = Vector3.one * 0.9f;
                _iconImage.sprite = _iconListCtrl.GetItemIcon(iconIdx);
                _rectImage.sprite = _iconListCtrl.GetItemBG();
                break;
        }

        // Runs after the switch so the progress image gets the final sprite and scale, and the two
        // images stay identical.
        if(_iconProgressImageObject != null)
        {
            _iconProgressImage.sprite = _iconImage.sprite;
            _iconProgressImageObject.transform.localScale = _iconImageObject.transform.localScale;
        }
    }

    public void SetActiveIconProgress(bool active)
    {
        _iconProgressImageObject.SetActive(active);
    }

    public void SetIconProgressFill(float fill)
    {
        // Unity clamps fillAmount to 0–1.
        _iconProgressImage.fillAmount = fill;
    }

    public void SetActiveNumber(bool active)
    {
        _countNumber.SetActive(active);
    }

    /// <summary>
    /// Showing the number is a side effect here, so SetActiveNumber(false) is the only way to hide
    /// it again.
    /// </summary>
    public void SetCount(int number)
    {
        _countNumber.SetActive(true);
        _countNumberCtrl.SetNumber(number, 0);
    }

    public void SetActiveChargeNumber(bool active)
    {
        _chargeNumber.SetActive(active);
    }

    public void SetChargeNumber(int charge)
    {
        // Uses the controller's own GetMultiplyNumber result as the second argument of the
        // two-argument overload.
        SetChargeNumber(charge, _chargeNumberCtrl.GetMultiplyNumber());
    }

    public void SetChargeNumber(int charge, int max)
    {
        _chargeNumberCtrl.SetNumber(charge, max);
    }

    public void SetActiveButton(bool active)
    {
        // Only the Button component is toggled, so the object stays visible but stops reacting to
        // clicks.
        _buttonCtrl.enabled = active;
    }

    public void StartEnableAni()
    {
        // Needs a UIMovingCtrl on this same GameObject; Init fetched it, and the call fails
        // without one.
        _uiMovingCtrl.StartScale(UIMovingCtrl.ScaleAniType.Bouncing, 0.0f, 0.3f, 0.5f, false);
    }

    public void OnClickButtonInGame()
    {

    }

    public void OnClicButtonMainMenu()
    {

    }
}
