/*
 * Moves a RectTransform's anchored position and uniform scale toward indexed targets, either at
 * once (SetPosition, SetScale) or over time (StartMove, StartScale). Changes over time are
 * advanced each Update by MyUtil's time-ratio helpers. A move blends from the captured start to
 * the target by a ratio set up to run from 0 to 1. A scale runs straight from the current scale to
 * the target, or in bounce mode swells from the starting scale and comes back. When a change
 * stops, the object can be deactivated, and the matching end notices are then called.
 */
using System;
using UnityEngine;

//----------------------------------------
//  UIMovingCtrl: moves its UI object between target positions and scales it between target scales
//----------------------------------------
public class UIMovingCtrl : MonoBehaviour
{
    public enum MovingState
    {
        Stop,
        Moving,
    }

    public static class ScaleAniType
    {
        public const int Bouncing = -1;     // swells by the elastic ratio and comes back
    }

    public Vector3[] _targetPosition;
    /// <summary>
    /// Index 0 is scale 0 and index 1 is full size, which is why _currentScale starts at 1.
    /// </summary>
    public float[] _targetScale = new float[] { 0.0f, 1.0f };
    public float _movingTime = 0.3f;
    public float _scaleTime = 0.3f;

    RectTransform _rt;
    int _currentPosition;
    int _currentScale = 1;
    bool _inactiveAtMoveEnd;
    bool _inactiveAtScaleEnd;
    /// <summary>
    /// Set once SetScale or a non-bouncing StartScale has chosen an index, so that Awake does not
    /// overwrite that index from the object's current size.
    /// </summary>
    bool _scaleSet;
    MyUtil.ChangeValueWithTimeRatioInfo _moveInfo;
    MyUtil.ChangeValueWithTimeRatioInfo _scaleInfo;
    Vector3 _moveFrom;
    Vector3 _moveTo;
    /// <summary>
    /// Holds the scale at which a bounce started. Any nonzero value puts UpdateScale in bounce
    /// mode. A bounce started at scale 0 leaves it at 0, so the plain 0-to-1 ratio is used as the
    /// scale instead.
    /// </summary>
    float _bounceBase;

    Action _NoticeMovingEnd;
    Action _NoticeScaleEnd;

    // the scale the object stands at is its current scale target, unless one was set before
    void Awake()
    {
        // Only the x scale is compared, and the last matching index wins. If no target matches,
        // the index stays at 1.
        for (int i = 0; !_scaleSet && _targetScale != null && i < _targetScale.Length; i++)
        {
            if (_targetScale[i] == GetRT().localScale.x)
            {
                _currentScale = i;
            }
        }
    }

    RectTransform GetRT()
    {
        if (_rt == null)
        {
            _rt = gameObject.GetComponent<RectTransform>();
        }
        return _rt;
    }

    //----------------------------------------
    //  Notices
    //----------------------------------------
    public void AddNoticeMovingEnd(Action func)
    {
        _NoticeMovingEnd += func;
    }

    public void DeleteNoticeMovingEnd(Action func)
    {
        _NoticeMovingEnd -= func;
    }

    public void AddNoticeScaleEnd(Action func)
    {
        _NoticeScaleEnd += func;
    }

    public void DeleteNoticeScaleEnd(Action func)
    {
        _NoticeScaleEnd -= func;
    }

    //----------------------------------------
    //  Targets
    //----------------------------------------
    // a position not set yet is where the object stands
    Vector3 GetTargetPosition(int idx)
    {
        // A null array or an out-of-range index falls back to the current position, so a move to
        // such an index ends where it began.
        if (_targetPosition != null && idx >= 0 && idx < _targetPosition.Length)
        {
            return _targetPosition[idx];
        }
        return GetRT().anchoredPosition3D;
    }

    float GetTargetScale(int idx)
    {
        if (_targetScale != null && idx >= 0 && idx < _targetScale.Length)
        {
            return _targetScale[idx];
        }
        return GetRT().localScale.x;
    }

    public void SetTargetPosition(int idx, Vector3 position)
    {
        // Grows the array to idx + 1. New slots are Vector3.zero; for example, a null array with
        // idx 2 gives a length of 3, with slots 0 and 1 at zero.
        if (_targetPosition == null || _targetPosition.Length <= idx)
        {
            Array.Resize(ref _targetPosition, idx + 1);
        }
        _targetPosition[idx] = position;
    }

    public int GetCurrentPosition()
    {
        return _currentPosition;
    }

    public int GetCurrentScaleIdx()
    {
        return _currentScale;
    }

    public float GetMovingTime()
    {
        return _movingTime;
    }

    public float GetScaleTime()
    {
        return _scaleTime;
    }

    public MovingState GetState()
    {
        return _moveInfo._isChanging || _scaleInfo._isChanging ? MovingState.Moving : MovingState.Stop;
    }

    //----------------------------------------
    //  Set at once
    //----------------------------------------
    public void SetPosition(int idx)
    {
        // Stops a running move without deactivating the object or calling the end notices.
        _moveInfo._isChanging = false;
        _currentPosition = idx;
        GetRT().anchoredPosition3D = GetTargetPosition(idx);
    }

    public void SetScale(int idx)
    {
        _scaleSet = true;
        _scaleInfo._isChanging = false;
        _currentScale = idx;
        GetRT().localScale = Vector3.one * GetTargetScale(idx);
    }

    //----------------------------------------
    //  Change over time
    //----------------------------------------
    public void StartMove(int idx, float delay = 0.0f, float elasticRatio = 0.0f, float elasticTiming = 0.0f, bool inactiveAtEnd = false)
    {
        // Set at the start, so GetCurrentPosition reports the destination while the move is still
        // running.
        _currentPosition = idx;
        _inactiveAtMoveEnd = inactiveAtEnd;
        // Starts from where the object stands, so restarting mid-move carries on from the present
        // spot.
        _moveFrom = GetRT().anchoredPosition3D;
        _moveTo = GetTargetPosition(idx);
        MyUtil.InitValueWithTimeRatio(ref _moveInfo, 0.0f, 1.0f, _movingTime, delay, elasticRatio, elasticTiming);
    }

    public void StartScale(int idx, float delay = 0.0f, float elasticRatio = 0.0f, float elasticTiming = 0.0f, bool inactiveAtEnd = false)
    {
        _inactiveAtScaleEnd = inactiveAtEnd;
        float current = GetRT().localScale.x;
        // A bounce leaves _currentScale and _scaleSet untouched, because the object returns to its
        // starting size.
        if (idx == ScaleAniType.Bouncing)
        {
            _bounceBase = current;
            MyUtil.InitValueWithTimeRatio(ref _scaleInfo, 0.0f, 1.0f, _scaleTime, delay, elasticRatio, elasticTiming);
            return;
        }
        _currentScale = idx;
        _scaleSet = true;
        // Clearing this makes UpdateScale use the ratio value directly as the scale.
        _bounceBase = 0.0f;
        MyUtil.InitValueWithTimeRatio(ref _scaleInfo, current, GetTargetScale(idx), _scaleTime, delay, elasticRatio, elasticTiming);
    }

    void Update()
    {
        if (_moveInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _moveInfo, Time.deltaTime);
            GetRT().anchoredPosition3D = _moveFrom + (_moveTo - _moveFrom) * _moveInfo._currentV;
            if (!_moveInfo._isChanging)
            {
                // Runs only on the frame when _isChanging turns false.
                EndChange(_inactiveAtMoveEnd, _NoticeMovingEnd);
            }
        }
        if (_scaleInfo._isChanging)
        {
            UpdateScale();
            if (!_scaleInfo._isChanging)
            {
                EndChange(_inactiveAtScaleEnd, _NoticeScaleEnd);
            }
        }
    }

    void UpdateScale()
    {
        MyUtil.UpdateValueWithTimeRatio(ref _scaleInfo, Time.deltaTime);
        float scale = _scaleInfo._currentV;
        if (_bounceBase != 0.0f)
        {
            // up to the elastic ratio at its timing, then back
            float t = _scaleInfo._isChanging ? _scaleInfo._currentTime / _scaleInfo._targetTime : 1.0f;
            // An elastic timing outside (0, 1) falls back to 0.5. After the change stops, t is 1,
            // so the bounce ends at the base scale.
            float timing = _scaleInfo._elasticTiming > 0.0f && _scaleInfo._elasticTiming < 1.0f ? _scaleInfo._elasticTiming : 0.5f;
            float swell = t < timing ? t / timing : (1.0f - t) / (1.0f - timing);
            // Example with base 1, ratio 0.2 and timing 0.5: at t = 0.25, swell is 0.5 and the
            // scale is 1.1; at t = 0.5 the scale is 1.2; at t = 1 it is 1.
            scale = _bounceBase * (1.0f + _scaleInfo._elasticRatio * Mathf.Abs(swell));
        }
        GetRT().localScale = Vector3.one * scale;
    }

    void EndChange(bool inactive, Action notice)
    {
        // The object is deactivated before the notice runs, so handlers already see it inactive.
        if (inactive)
        {
            gameObject.SetActive(false);
        }
        if (notice != null)
        {
            notice();
        }
    }
}
