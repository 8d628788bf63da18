/*
 * Drives the gold counter in the UI and the coin effects that fly into it. CreateGoldGetEffect
 * starts a coin effect measured from the gold icon's screen position, records how long the coins
 * fly and refreshes the total. The counter's count-up then waits for that flight time, and each
 * arriving coin calls InsertCoin for a pulse and a sound. SetUIInfo must run first so the icon's
 * screen position is known.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GoldCointUICtrl : MonoBehaviour
{
    UIMovingCtrl _movingCtrl;

    public GameObject _addGoldButton;
    public GameObject _goldNumber;
    public GameObject _goldIcon;
    RectTransform _goldIconRT;
    MyNumber _goldNumberCtrl;

    public GameObject[] _goldGetEffectObjects;
    GoldGetEffectCtrl[] _goldGetEffectCtrls;

    Camera _camera;
    Vector2 _panelSize;
    Vector3 _goldIconScreenPos;

    /// <summary>
    /// Passed to SetChangeTargetNumber as the speed and maximum duration of the count-up;
    /// SetGoldNumberSpeed replaces them.
    /// </summary>
    float _goldNumberSpeed = 100.0f;
    float _goldNumberChangeMaxTime = 0.3f;

    int _currentNumber = 0;
    /// <summary>
    /// Set by CreateGoldGetEffect to the effect's fly time, so the counter waits for the coins to
    /// land.
    /// </summary>
    float _goldUpAniDelay = 0.0f;

    void Awake()
    {
        Init();
    }

    // Start is called before the first frame update
    void Start()
    {
        // The array was sized in Awake by Init. Each effect is wired to call InsertCoin when a
        // coin arrives.
        for(int i = 0; i < _goldGetEffectCtrls.Length; i++) {
            _goldGetEffectCtrls[i] = _goldGetEffectObjects[i].GetComponent<GoldGetEffectCtrl>();
            _goldGetEffectCtrls[i].AddNoticeFlyGoldEvent(InsertCoin);
        }

        // If the shown number differs from _currentNumber, it is corrected without animation.
        if(_goldNumberCtrl.GetNumber() != _currentNumber) {
            _goldNumberCtrl.SetNumber(_currentNumber, 0);
        }
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    bool _isInit = false;
    private void Init()
    {
        if (!_isInit)
        {            
            _isInit = true;
            _movingCtrl = gameObject.GetComponent<UIMovingCtrl>();
            _goldNumberCtrl = _goldNumber.GetComponent<MyNumber>();
            _goldIconRT = _goldIcon.GetComponent<RectTransform>();

            _goldGetEffectCtrls = new GoldGetEffectCtrl[_goldGetEffectObjects.Length];
        }
    }

    public void SetUIInfo(Camera camera, float panelW, float panelH)
    {
        _camera = camera;
        _panelSize = new Vector2(panelW, panelH);
        // Cached for CreateGoldGetEffect; until this runs, the position is the zero vector.
        _goldIconScreenPos = MyUtil.GetScreenPosition(_camera, _goldIconRT, _panelSize.x, _panelSize.y);
    }


    public void InsertCoin()
    {
        _movingCtrl.StartScale(0, 0.0f, 0.1f, 0.5f, false);
        SoundMgr.Instance.PlayFX(SoundMgr.FxType.FX_GOLD_INSERT);
    }

    public void SetActiveAddButton(bool active)
    {
        _addGoldButton.SetActive(active);
    }

    public void SetGoldNumber(int num)
    {
        if(_goldNumberCtrl != null)
        {
            _goldNumberCtrl.SetNumber(num, 0);
        }
        _currentNumber = num;
    }

    public void SetGoldNumberSpeed(float speed, float maxTime) {
        _goldNumberSpeed = speed;
        _goldNumberChangeMaxTime = maxTime;
    }

    public void SetGoldNumberWithAni(int num)
    {
        if (_goldNumberCtrl != null)
        {
            // When no count-up is running, a new one starts after _goldUpAniDelay; a running one
            // is retargeted with no delay.
            if (!_goldNumberCtrl.ChangingNumber())
            {
                _goldNumberCtrl.SetChangeTargetNumber(num, 
                    _goldNumberSpeed,
                    _goldNumberChangeMaxTime,
                    _goldUpAniDelay);     
            }
            else
            {
                _goldNumberCtrl.SetChangeTargetNumber(num,
                    _goldNumberSpeed,
                    _goldNumberChangeMaxTime,
                    0.0f);
            }
        }
        _currentNumber = num;
    }

    public void Reflesh()
    {
        _currentNumber = PluginMgr.Instance.GetGoldSum();
        SetGoldNumberWithAni(PluginMgr.Instance.GetGoldSum());
    }



    public void CreateGoldGetEffect(Vector3 startPositionInScreen, int goldNum, int effectIdx = 0, float scale =1)
    {        
        // An effectIdx outside the array is ignored.
        if(effectIdx < _goldGetEffectCtrls.Length) {
            _goldUpAniDelay = _goldGetEffectCtrls[effectIdx].GetFlyGoldIconEndTime();
            // One icon per 5 gold, with at least one. For example, 23 gold gives 4 icons, and 3
            // gold gives 0, which becomes 1.
            int iconNum = goldNum / 5;
            if(iconNum < 1)
                iconNum = 1;

            // The start position is passed relative to the gold icon's screen position.
            _goldGetEffectCtrls[effectIdx].SetEffect(startPositionInScreen - _goldIconScreenPos, 
                goldNum, 
                iconNum, scale);

            // Reflesh runs after _goldUpAniDelay is set, so the count-up waits for the coins.
            Reflesh();
            SoundMgr.Instance.PlayFX(SoundMgr.FxType.FX_GOLD_GET);
        }
    }

    public void DelayCreateGoldGetEffect(Vector3 startPositionInScreen, int goldNum, float delay, int effectIdx = 0)
    {
        StartCoroutine(WaitCreateGoldGetEffect(startPositionInScreen, goldNum, delay, effectIdx));
        
    }

    IEnumerator WaitCreateGoldGetEffect(Vector3 startPositionInScreen, int goldNum, float delay, int effectIdx = 0)
    {
        yield return new WaitForSeconds(delay);

        // The scale argument is left at its default of 1. If the object is deactivated during the
        // wait, Unity stops the coroutine and no effect is created.
        CreateGoldGetEffect(startPositionInScreen, goldNum, effectIdx);
    }
}
