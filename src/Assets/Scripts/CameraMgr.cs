/*
 * Runs timed zoom, shake and light effects for an orthographic camera. The owner must call Update
 * once per frame; each step uses InGameMgr's in-game delta time, so the effects follow game time
 * rather than real time. The constructor records the camera's size, position and rotation, after
 * the size is enlarged for tall screens, and these become the baseline: zoom targets are ratios of
 * the first size, and shake offsets are added to the first position. The Set methods only store
 * targets and timers; Update moves toward them and snaps to the end value when the time is up.
 */
using UnityEngine;
using System;

public class CameraMgr  
{
    public enum ZoomPattern
    {
        Sin,
        Linear
    }

    public enum ShakeDecreaseType
    {
        None,
        Sin,
        Linear,
        Random
    }

    public enum ShakePattern
    {
        Width,
        Height,
        Mix
    }

    private const float _workWidthPixel = 1080.0f;
    private const float _workHeightPixel = 1920.0f;

    Camera _camera;

    /// <summary>
    /// Baseline values captured once in the constructor. Zoom ratios and shake amplitudes are
    /// measured against these, so they never drift, whatever the current zoom or shake state.
    /// </summary>
    private float _firstSize;
    private Vector3 _firstPosition;
    private Quaternion _firstRotation;

    //Zoom
    bool _bZoom;
    bool _bZoomStop;
    ZoomPattern _eMovePattern;

    float _targetRatio;
    float _targetSize;
    float _targetGap;
    float _startSize;

    float _zoomTargetTime;
    float _zoomCurrentTime;

    //shake
    bool _bShake;
    ShakePattern _eShakePattern;
    ShakeDecreaseType _eShakeDecreaseType;

    float _shakeSizeX;
    float _shakeSizeY;
    /// <summary>
    /// Each shake cycle moves from _shakeStartOffset to _shakeTargetOffset; _shakeOffSetGap is
    /// their difference and is scaled by the cycle's progress in Update.
    /// </summary>
    Vector3 _shakeStartOffset;
    Vector3 _shakeOffSetGap;
    Vector3 _shakeTargetOffset;
    int _shakeCycleCount;
    int _shakeCurrentCount;
    float _shakeOneCycleTime;
    float _shakeCurrentCycleTime;

    float _shakeTargetTime;
    float _shakeCurrentTime;

    //Light
    Light _mainLight;
    Color _lightStartColor;
    float _lightIntensity;
    /// <summary>
    /// Color uses a ratio that multiplies _lightStartColor, so 1 means the original color.
    /// Intensity is stored as an absolute value.
    /// </summary>
    MyUtil.ChangeValueWithTimeRatioInfo _lightColorEffectInfo;
    MyUtil.ChangeValueWithTimeRatioInfo _lightIntensityEffectInfo;

    public CameraMgr(Camera camera,Light mainLight =null)
    {
        if (camera != null)
        {
            _camera = camera;
            // Runs before _firstSize is read, so the enlarged size becomes the baseline for every
            // zoom and shake.
            SetScreenRatio();
            _firstSize = camera.orthographicSize;
            _firstPosition = camera.transform.position;
            _firstRotation = camera.transform.rotation;
        }
        else
        {
            Debug.Log("InGame Camera mgr Err!!");
        }

        InitZoom();
        InitShake();

        //light
        if (mainLight != null)
        {
            _mainLight = mainLight;

            _lightStartColor = _mainLight.color;
            _lightIntensity = _mainLight.intensity;

            // These are only set when a light is given; Update skips all light work when
            // _mainLight is null.
            _lightColorEffectInfo._isChanging = false;
            _lightColorEffectInfo._currentV = 1f;

            _lightIntensityEffectInfo._isChanging = false;
            _lightIntensityEffectInfo._currentV = _lightIntensity;
        }
    }

    //work Size 1080*1920 (9:16). Screens taller than that get a larger orthographic size.
    private void SetScreenRatio()
    {
        float setRatio = 1920.0f / 1080.0f;
        float chkRatio = ((float)Screen.height / (float)Screen.width);
        if (chkRatio > setRatio)
        {
            // Scales the size by how much taller the screen is than 16:9. For example, on a
            // 1080x2340 screen chkRatio is about 2.167, so a size of 10 becomes 10 / 1.778 *
            // 2.167, about 12.19. The visible width then stays as it was at 16:9. Wider screens
            // keep their size.
            _camera.orthographicSize = _camera.orthographicSize / setRatio * chkRatio;
        }
    }

    void InitZoom()
    {
        _bZoom = false;
        _bZoomStop = false;

        _targetRatio = 0.0f;
        _targetSize = _firstSize;
        _targetGap = 0f;
        _startSize = _firstSize;

        _zoomTargetTime = 0f;
        _zoomCurrentTime = 0f;
    }

    void InitShake()
    {
        _bShake = false;
        _eShakePattern = ShakePattern.Mix;
        _shakeCycleCount = 0;
        _shakeOneCycleTime = 0f;
        _shakeCurrentCycleTime = 0f;

        _shakeTargetTime = 0f;
        _shakeCurrentTime = 0.0f;
    }

    public void Update()
    {
        if (_bZoom && !_bZoomStop)
        {
            _zoomCurrentTime += InGameMgr.instance.GetInGameDeltaTime();
            if (_zoomCurrentTime >= _zoomTargetTime)
            {
                _camera.orthographicSize = _targetSize;

                // Resets _targetRatio to 0, so a later SetZoom with the same ratio is no longer
                // ignored as a duplicate.
                InitZoom();
            }
            else
            {
                float move = 0.0f;
                switch (_eMovePattern)
                {
                    case ZoomPattern.Sin:
                        {
                            move = MyUtil.GetSignPatternValue(_zoomCurrentTime / _zoomTargetTime);
                        }
                        break;
                    case ZoomPattern.Linear:
                        {
                            move = (_zoomCurrentTime / _zoomTargetTime);
                        }
                        break;
                }

                // Linear example: first size 5, r = 0.2, so the target is 6 and the gap is 1.
                // Halfway through the time the size is 5.5.
                _camera.orthographicSize = _startSize + (_targetGap * move);
            }
        }

        if (_bShake)
        {
            _shakeCurrentTime += InGameMgr.instance.GetInGameDeltaTime();
            if (_shakeCurrentTime >= _shakeTargetTime)
            {
                // Setting the position from _firstPosition each frame overrides any other camera
                // movement while a shake runs.
                _camera.transform.position = _firstPosition;

                InitShake();
            }
            else
            {
                _shakeCurrentCycleTime += InGameMgr.instance.GetInGameDeltaTime();

                float moveRatio = (_shakeCurrentCycleTime/ _shakeOneCycleTime);
                // A frame's delta can overshoot the cycle, so the ratio is clamped to keep the
                // camera from passing the cycle target.
                if (moveRatio > 1f) moveRatio = 1f;
                _camera.transform.position = _firstPosition + _shakeStartOffset + (_shakeOffSetGap * moveRatio);

                if (_shakeCurrentCycleTime >= _shakeOneCycleTime)
                {
                    // The overshoot carries into the next cycle instead of being dropped, so the
                    // total timing stays even.
                    _shakeCurrentCycleTime -= _shakeOneCycleTime;

                    _shakeCurrentCount++;
                    SetShakeOneCicleTarget(_shakeCurrentCount);
                }
            }
        }

        //light
        if (_mainLight != null)
        {
            if (_lightColorEffectInfo._isChanging)
            {
                MyUtil.UpdateValueWithTimeRatio(ref _lightColorEffectInfo, InGameMgr.instance.GetInGameDeltaTime());
                // Scales the captured start color, so a ratio of 0.5 gives half of each original
                // channel.
                _mainLight.color = _lightStartColor * _lightColorEffectInfo._currentV;
            }
            if (_lightIntensityEffectInfo._isChanging)
            {
                MyUtil.UpdateValueWithTimeRatio(ref _lightIntensityEffectInfo, InGameMgr.instance.GetInGameDeltaTime());
                _mainLight.intensity = _lightIntensityEffectInfo._currentV;
            }
        }
    }

    public void SetBaseZoom(float r,float time)
    {
    }

    public void SetZoom(float time, float r, ZoomPattern pattern = ZoomPattern.Sin)
    {
        _bZoomStop = false;

        _eMovePattern = pattern;

        //이미 사이즈해당 사이즈로 진행중이면 진행하지 않는다.
        if (_bZoom && _targetRatio == r) return;

        _targetRatio = r;
        // The target is relative to the first size, not the current one. r = 0 returns to the base
        // size, and r = -0.5 halves it.
        _targetSize = _firstSize + (_firstSize * r);
        // Starting from the current size lets a zoom that interrupts another continue without a
        // jump. A time of 0 snaps on the next Update.
        _startSize = _camera.orthographicSize;
        _targetGap = _targetSize - _startSize;

        _zoomTargetTime = time;
        _zoomCurrentTime = 0.0f;

        _bZoom = true;
    }

    public void SetZoomStop(bool stop)
    {
        // Pausing freezes the elapsed time. Clearing the pause resumes from where it stopped.
        _bZoomStop = stop;
    }

    public void SetShake(float time,int count,float r,ShakePattern ePattern = ShakePattern.Mix, ShakeDecreaseType eDecrease = ShakeDecreaseType.None)
    {
        _eShakePattern = ePattern;
        _eShakeDecreaseType = eDecrease;
        // Amplitudes are fractions of the full view: the height is 2 * size, and the width is that
        // times aspect. With size 5, aspect 0.5625 and r = 0.01, X is about 0.056 and Y is 0.1.
        _shakeSizeX = 2f * _firstSize * _camera.aspect * r;
        _shakeSizeY = 2f * _firstSize * r;
        _shakeTargetOffset = Vector3.zero;
        _shakeStartOffset = Vector3.zero;

        // One extra cycle is added for the final return to zero. For example, time 0.5 with count
        // 4 gives 5 cycles of 0.1 s each.
        _shakeCycleCount = count+1;
        _shakeCurrentCount = 0;
        _shakeOneCycleTime = time/ (float)_shakeCycleCount;

        _shakeTargetTime = time;
        _shakeCurrentTime = 0.0f;

        //최초 시작
        SetShakeOneCicleTarget(_shakeCurrentCount);

        _bShake = true;
    }


    public void SetShakeOneCicleTarget(int currentCount)
    {
        // Each cycle starts where the previous one aimed, which keeps the motion continuous
        // between cycles.
        _shakeStartOffset = _shakeTargetOffset;

        //마지막인경우 원상복귀
        if (currentCount == _shakeCycleCount - 1)
        {
            _shakeTargetOffset = Vector3.zero;
        }
        else
        {
            //방향만 구한다.
            Vector2 nv = new Vector2(MyUtil.GetNomalizeV(_shakeTargetOffset.x), MyUtil.GetNomalizeV(_shakeTargetOffset.y));

            float chkCount = currentCount;
            float maxCount = _shakeCycleCount;
            float r = 1.0f;

            switch (_eShakeDecreaseType)
            {
                case ShakeDecreaseType.None:
                    break;
                case ShakeDecreaseType.Sin:
                    r = 1.0f - MyUtil.GetSignPatternValue(chkCount / maxCount);
                    break;
                case ShakeDecreaseType.Linear:
                    // Linear decay example: cycle 2 of 5 cycles gives r = 1 - 2/5 = 0.6. Sin uses
                    // MyUtil's curve on the same fraction.
                    r = 1.0f - (chkCount / maxCount);
                    break;
                case ShakeDecreaseType.Random:
                    r = UnityEngine.Random.Range(0.5f, 1.0f);
                    break;
            }

            if (_eShakePattern == ShakePattern.Width || _eShakePattern == ShakePattern.Mix)
            {
                _shakeTargetOffset.x = _shakeSizeX * r;
            }
            else
            {
                _shakeTargetOffset.x = 0f;
            }
            if (_eShakePattern == ShakePattern.Height || _eShakePattern == ShakePattern.Mix)
            {
                _shakeTargetOffset.y = _shakeSizeY * r;
            }
            else
            {
                _shakeTargetOffset.y = 0f;
            }

            if (currentCount == 0)
            {
                // The first swing picks its signs at random: values below 50 flip x, and odd
                // values flip y, so all four diagonal directions are possible.
                int chkHash = UnityEngine.Random.Range(0, 100);
                if (chkHash < 50)
                {
                    _shakeTargetOffset.x *= -1f;
                }
                if (chkHash % 2 == 1)
                {
                    _shakeTargetOffset.y *= -1f;
                }
            }
            else
            {
                // Later swings multiply by the negated value derived from the previous offset, so
                // x keeps reversing direction.
                _shakeTargetOffset.x *= nv.x * -1f;

                if (_eShakePattern == ShakePattern.Mix)
                {
                    // In Mix, y reverses only on odd cycles, so the two axes fall out of step and
                    // the path is not a straight diagonal.
                    if (currentCount % 2 == 1)
                        _shakeTargetOffset.y *= nv.y * -1f;
                    else
                        _shakeTargetOffset.y *= nv.y;
                }
                else
                {
                    _shakeTargetOffset.y *= nv.y * -1f;
                }
            }
        }

        _shakeOffSetGap = _shakeTargetOffset - _shakeStartOffset;
    }

    public void StopShake()
    {
        _camera.transform.position = _firstPosition;
        // Rotation is restored here as well, though Update's shake only changes position.
        _camera.transform.rotation = _firstRotation;

        InitShake();
    }

    public void SetLightColorRatio(float r,float time)
    {
        // Starts a transition from whatever ratio is currently applied, so a call made during a
        // running change continues from its present value.
        MyUtil.InitValueWithTimeRatio(ref _lightColorEffectInfo, _lightColorEffectInfo._currentV, r, time);
    }

    public void SetLightIntensity(float intensity, float time)
    {
        MyUtil.InitValueWithTimeRatio(ref _lightIntensityEffectInfo, _lightIntensityEffectInfo._currentV, intensity, time);
    }

    public void ResetLightSetting(float time)
    {
        SetLightColorRatio(1f, time);
        // Returns to the intensity captured at construction and to color ratio 1, which is the
        // original color.
        SetLightIntensity(_lightIntensity, time);
    }

    public Camera GetCamere()
    {
        return _camera;
    }
}
