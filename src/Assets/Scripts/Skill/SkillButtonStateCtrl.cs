/*
 * Runs a skill button's progress bar as a countdown from full to empty over a given time,
 * advancing each frame by the in-game delta time, and refills the bar once the countdown ends.
 * Init is guarded by _isInit, so repeated calls do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using static MyUtil;

public class SkillButtonStateCtrl : MonoBehaviour
{
    public GameObject _progressBarObject;
    private Image _progressBarImage;
    public GameObject _gaugeObject;

    private ChangeValueWithTimeRatioInfo _progressBarAniInfo;

    private bool _isInit = false;
    // Use this for initialization
    void Awake()
    {
        Init();
    }

    private void Init()
    {
        if (_isInit == false)
        {
            _isInit = true;
            _progressBarImage = _progressBarObject.GetComponent<Image>();

            // The bar stays idle until SetProgressBarTimer is called.
            _progressBarAniInfo._isChanging = false;
        }
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if(_progressBarAniInfo._isChanging == true)
        {
            UpdateValueWithTimeRatio(ref _progressBarAniInfo, InGameMgr.instance.GetInGameDeltaTime(false), false);
            SetFillProgressBar(_progressBarAniInfo._currentV);

            // On the frame the countdown finishes, the bar snaps back to full.
            if (_progressBarAniInfo._isChanging == false)
                _progressBarImage.fillAmount = 1f;
        }
    }

    public void SetProgressBarTimer(float time)
    {
        InitValueWithTimeRatio(ref _progressBarAniInfo, 1f, 0f, time);
    }
    /// <summary>
    /// Returns true only when the fill amount actually changed.
    /// </summary>
    public bool SetFillProgressBar(float fill)
    {
        float prev = _progressBarImage.fillAmount;
        _progressBarImage.fillAmount = fill;
        if (prev != fill)
            return true;
        else
            return false;
    }

    public void SetActiveGauge(bool active)
    {
        _gaugeObject.SetActive(active);
    }
}
