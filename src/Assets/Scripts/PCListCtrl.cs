/*
 * Holds the target index of a skin carousel and moves it one step left or right with wraparound,
 * running a rotation timer that Update counts down before telling listeners the new index. The
 * target is read lazily from the skin DataMgr has selected. SetActiveList resets the target to
 * that skin before showing or hiding the models. Update also animates the selected-skin arrow's
 * scale through MyUtil's time-ratio helpers, which SetCurrentSelectedSkinArrowScale sets up.
 */
using System;
using UnityEngine;

//----------------------------------------
//  PCListCtrl: the skin carousel of the main menu
//----------------------------------------
public class PCListCtrl : MonoBehaviour
{
    public GameObject[] _pcList;                // a model a skin
    public GameObject[] _pcUnderShadowList;
    public GameObject _selectedSkinArrow;
    public float _rotationTime = 0.4f;

    /// <summary>
    /// -1 means the target has not been read yet; GetTargetIdx then fills it from DataMgr's
    /// selected skin.
    /// </summary>
    int _targetIdx = -1;
    float _rotationTimer;
    MyUtil.ChangeValueWithTimeRatioInfo _arrowScaleInfo;
    Action<int> _NoticeRotationEnd;

    public void AddNoticeRotationEnd(Action<int> func)
    {
        _NoticeRotationEnd += func;
    }

    public int GetTargetIdx()
    {
        if (_targetIdx == -1)
        {
            _targetIdx = DataMgr.Instance.GetSelectedSkin();
        }
        return _targetIdx;
    }

    public bool NowMoving()
    {
        return _rotationTimer > 0.0f;
    }

    public void SetActiveList(bool active)
    {
        _targetIdx = DataMgr.Instance.GetSelectedSkin();
        for (int i = 0; i < _pcList.Length; i++)
        {
            // When the list is hidden, the target skin's model stays visible, so it is the only
            // one shown.
            _pcList[i].SetActive(active || i == _targetIdx);
        }
    }

    public void SetPcListUnderShadow(bool active)
    {
        for (int i = 0; i < _pcUnderShadowList.Length; i++)
        {
            _pcUnderShadowList[i].SetActive(active);
        }
    }

    public void SetCurrentSelectedSkinArrowScale(float scale, float time)
    {
        MyUtil.InitValueWithTimeRatio(ref _arrowScaleInfo, _selectedSkinArrow.transform.localScale.x, scale, time);
        // A zero or negative time applies the scale at once and clears the changing flag, so
        // Update does not animate it.
        if (time <= 0.0f)
        {
            _selectedSkinArrow.transform.localScale = Vector3.one * scale;
            _arrowScaleInfo._isChanging = false;
        }
    }

    public void StartMoveLeft()
    {
        StartMove(-1);
    }

    public void StartMoveRight()
    {
        StartMove(1);
    }

    void StartMove(int direction)
    {
        int count = Mathf.Max(1, _pcList.Length);
        // Adding count before the modulo keeps the index non-negative: with 5 skins and target 0,
        // moving left gives (0 - 1 + 5) % 5 = 4. On an empty list, Max gives count 1 and the index
        // becomes 0.
        _targetIdx = (GetTargetIdx() + direction + count) % count;
        // A move started while one is running restarts the timer, so listeners hear only the last
        // target.
        _rotationTimer = _rotationTime;
    }

    void Update()
    {
        if (_arrowScaleInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _arrowScaleInfo, Time.deltaTime);
            _selectedSkinArrow.transform.localScale = Vector3.one * _arrowScaleInfo._currentV;
        }
        if (_rotationTimer > 0.0f)
        {
            _rotationTimer -= Time.deltaTime;
            // The notice fires once, on the frame the timer reaches zero, because the outer check
            // stops the countdown after that.
            if (_rotationTimer <= 0.0f && _NoticeRotationEnd != null)
            {
                _NoticeRotationEnd(_targetIdx);
            }
        }
    }
}
