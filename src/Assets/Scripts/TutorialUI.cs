/*
 * Shows a tutorial step with a dimming panel, an OK button, a touch guide and a centre container
 * holding one instantiated animation prefab. Awake records the panel alpha and the Y positions of
 * the OK button and centre, which OffAll restores. StartClose starts three timed MyUtil value
 * changes, and each frame Update applies them: the panel fades to zero while the centre moves up
 * and the OK button moves down. When the centre's change ends, Update calls the NoticeClosed
 * subscribers. The click handlers only forward to TutorialMgr.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialUI : MonoBehaviour
{
    public GameObject _panel;
    private Image _panelImg;
    private RectTransform _panelRT;
    /// <summary>
    /// Restored by OffAll, because the close animation fades the panel alpha to zero.
    /// </summary>
    private float _panelFirstAlpha;

    public GameObject _okButton;
    private RectTransform _okButtonRT;
    private float _okButtonFirstY;

    public GameObject _touchGuide;

    public GameObject _tutorialAniCenter;
    private RectTransform _aniCenterRT;
    private float _aniCenterFirstY;

    public GameObject[] _tutorialAniPrefabList;
    private GameObject _currentAniObject;
    
    const float _closeTime = 0.5f;
    /// <summary>
    /// The three animations start together in StartClose with the same duration, and Update
    /// advances them together, gated on the centre's _isChanging flag.
    /// </summary>
    MyUtil.ChangeValueWithTimeRatioInfo _closeAniInfo_Center;
    MyUtil.ChangeValueWithTimeRatioInfo _closeAniInfo_Panel;
    MyUtil.ChangeValueWithTimeRatioInfo _closeAniInfo_OkButton;

    /// <summary>
    /// -1 means no animation object exists yet; AddAnimation compares against this value to reuse
    /// the current instance.
    /// </summary>
    private int _currentAniIdx = -1;

    public delegate void NoticeClosed();
    private NoticeClosed _NoticeClosed;

    void Awake()
    {
        _panelImg = _panel.GetComponent<Image>();
        _panelFirstAlpha = _panelImg.color.a;
        _panelRT = _panel.GetComponent<RectTransform>();
        _okButtonRT = _okButton.GetComponent<RectTransform>();
        _okButtonFirstY = _okButtonRT.anchoredPosition3D.y;
        _aniCenterRT = _tutorialAniCenter.GetComponent<RectTransform>();
        _aniCenterFirstY = _aniCenterRT.anchoredPosition3D.y;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(_closeAniInfo_Center._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _closeAniInfo_Center, Time.deltaTime, true);
            MyUtil.UpdateValueWithTimeRatio(ref _closeAniInfo_Panel, Time.deltaTime, true);
            MyUtil.UpdateValueWithTimeRatio(ref _closeAniInfo_OkButton, Time.deltaTime, true);

            _panelImg.color = new Color(_panelImg.color.r, _panelImg.color.g, _panelImg.color.b, _closeAniInfo_Panel._currentV);

            _aniCenterRT.anchoredPosition3D = new Vector3(_aniCenterRT.anchoredPosition3D.x, _closeAniInfo_Center._currentV, _aniCenterRT.anchoredPosition3D.z);
            _okButtonRT.anchoredPosition3D = new Vector3(_okButtonRT.anchoredPosition3D.x, _closeAniInfo_OkButton._currentV, _okButtonRT.anchoredPosition3D.z);

            // Once _isChanging is false the outer check skips later frames, so the subscribers
            // fire once per close.
            if (!_closeAniInfo_Center._isChanging && _NoticeClosed != null)
            {
                _NoticeClosed();
            }

        }
    }

    public  bool StartClose()
    {
        if(_panel.activeSelf)
        {
            // The targets sit 50 units beyond half the panel height. For example, a panel 800 high
            // sends the centre to y = 450 and the OK button to y = -450.
            MyUtil.InitValueWithTimeRatio(ref _closeAniInfo_Center, _aniCenterRT.anchoredPosition3D.y, _panelRT.rect.height * 0.5f + 50.0f, _closeTime, 0.0f, - 0.1f, 0.4f);
            MyUtil.InitValueWithTimeRatio(ref _closeAniInfo_Panel, _panelImg.color.a, 0.0f, _closeTime, 0.0f, -0.1f, 0.4f);
            MyUtil.InitValueWithTimeRatio(ref _closeAniInfo_OkButton, _okButtonRT.anchoredPosition3D.y, -_panelRT.rect.height * 0.5f - 50.0f, _closeTime, 0.0f, -0.1f, 0.4f);
            return true;
        }

        // Returning false tells TutorialMgr to shut the step down at once, with no animation.
        return false;
    }

    public  void AddNoticeClosed(NoticeClosed func)
    {
        // Uses +=, so each call adds another subscription; TutorialMgr subscribes only once,
        // inside its init guard.
        _NoticeClosed += func;
    }

    public  void ActiveUI(bool active)
    {
        if (active)
        {
            // Stops any close animation still running, so Update neither moves elements nor fires
            // the close notice after the UI is shown again.
            _closeAniInfo_Center._isChanging = false;
            _closeAniInfo_Panel._isChanging = false;
            _closeAniInfo_OkButton._isChanging = false;
        }

        this.gameObject.SetActive(active);
    }

    public  void OffAll()
    {
        ActiveUI(false);
        SetActiveAniCenter(false);
        SetActivePanel(false);
        SetActiveOkButton(false);
        SetActiveTouchGuide(false);
        // Undoes the fade and the moves of the close animation, so the next step starts from the
        // layout recorded in Awake.
        _panelImg.color = new Color(_panelImg.color.r, _panelImg.color.g, _panelImg.color.b, _panelFirstAlpha);
        _aniCenterRT.anchoredPosition3D = new Vector3(_aniCenterRT.anchoredPosition3D.x, _aniCenterFirstY, _aniCenterRT.anchoredPosition3D.z);
        _okButtonRT.anchoredPosition3D = new Vector3(_okButtonRT.anchoredPosition3D.x, _okButtonFirstY, _okButtonRT.anchoredPosition3D.z);
    }

    public  void SetActiveAniCenter(bool active)
    {
        _tutorialAniCenter.SetActive(active);
        // The animation object is toggled with its container only after AddAnimation has created
        // one.
        if (_currentAniIdx != -1 && _currentAniObject != null)
        {
            _currentAniObject.SetActive(active);
        }
    }

    public  void SetActivePanel(bool active)
    {
        _panel.SetActive(active);
    }

    public  void SetActiveOkButton(bool active)
    {
        _okButton.SetActive(active);
    }

    public  void SetActiveTouchGuide(bool active)
    {
        _touchGuide.SetActive(active);
    }

    public  void AddAnimation(int aniPrefabIdx)
    {
        // A repeated index reuses the existing instance; a new index destroys the old object and
        // instantiates the prefab under the centre. The index must lie within
        // _tutorialAniPrefabList.
        if(_currentAniIdx != aniPrefabIdx)
        {
            _currentAniIdx = aniPrefabIdx;
            if (_currentAniObject != null)
            {
                _currentAniObject.SetActive(false);
                GameObject.Destroy(_currentAniObject);
            }
            _currentAniObject = Instantiate(_tutorialAniPrefabList[aniPrefabIdx], _tutorialAniCenter.transform);
        }

        SetActiveAniCenter(true);
    }

    //클릭하면
    public  void OnClickScreen()
    {
        // The manager ends the step only when the current entry's complete type is ScreenTouch.
        TutorialMgr.Instance.OnClickScreen();
    }

    public  void OnClickOkButton()
    {
        TutorialMgr.Instance.OnClickOkButton();
        SoundMgr.Instance.PlayFX(SoundInfo.SFX.BUTTON, 1f);
    }

}
