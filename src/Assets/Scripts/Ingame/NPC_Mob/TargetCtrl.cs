/*
 * Moves a target object each frame in up to four ways: a rod that rises and falls by animation,
 * straight travel through a list of waypoints, travel along a chain of Bezier segments, and
 * spinning around a center object. Awake fires the rod's opening animation trigger, passes the
 * up/down timing to the rod's TargetRodCtrl and resets the path state. Update then runs the
 * straight, curve and rotation steps in that order, all driven by InGameMgr's in-game delta time.
 * Start registers ChangeGameSpeed with InGameMgr so the rod animator follows the game speed. The
 * curve step is skipped whenever straight movement is enabled, so only one path mode moves the
 * object at a time.
 */
using UnityEngine;
using static TargetCtrl;

public class TargetCtrl : MonoBehaviour
{
    public GameObject _RodRotationPivot;
    public GameObject _targetRodPivot;

    private TargetRodCtrl _targetRodCtrl;
    private Animator _targetRodPivotAnim;
    /// <summary>
    /// Rod animator speed before game-speed scaling; ChangeGameSpeed multiplies it by the current
    /// game speed, so it must hold the unscaled value.
    /// </summary>
    private float _beforeAnimSpeed;

    public UpDownState _startUpDownState;
    public bool _upDownEnable;
    public UpDownInfo _upDownInfo;
    public enum TargetState
    {
        Idle,
        Awake,
        HitWating,
        Down
    }
    public enum UpDownState
    {
        Down,
        Rise,
        Up,
        Fall
    }
    [System.Serializable]
    public struct UpDownInfo
    {
        public float speed;
        public bool repeat;
        public float upTime;
        public float downTime;
        [HideInInspector]
        public UpDownState state;
        [HideInInspector]
        public float _currentStateTime;
    }

    public bool _movingEnable;
    public MovingInfo _movingInfo;
    [System.Serializable]
    public struct MovingInfo
    {
        /// <summary>
        /// A null or empty array makes UpdateMoving do nothing.
        /// </summary>
        public GameObject[] pointArr;
        public float speed;
        public bool repeat;
        [HideInInspector]
        public int currentPointIdx;
        [HideInInspector]
        public bool goEnd;
        [HideInInspector]
        public bool complete;
    }


    // 베지어 곡선 2차 이동정보
    public bool _curveEnable;
    public CurveInfo _curveInfo;
    [System.Serializable]
    public struct CurveInfo
    {
        public GameObject[] bezierPointsArr;
        /// <summary>
        /// Seconds to traverse each segment, indexed in step with bezierPointsArr, so it needs at
        /// least as many entries.
        /// </summary>
        public float[] moveTimeArr;
        public bool repeat;
        [HideInInspector]
        public MyBezier[] myBezier;
        [HideInInspector]
        public float currentTime;
        [HideInInspector]
        public int currentPointIdx;
        [HideInInspector]
        public bool goEnd;
        [HideInInspector]
        public bool complete;
    }

    // 회전정보
    public bool _rotationEnable;
    public GameObject _rotationCenter;
    public float _rotationSpeed;
    public GameObject _LookAtPivot;
    private void Awake()
    {
        _targetRodPivotAnim = _targetRodPivot.GetComponent<Animator>();
        // Down and Fall fire no trigger and leave the animator in its default state; Rise fires
        // "tUp" and Up fires "tDirectUp".
        switch(_startUpDownState)
        {           
            case UpDownState.Down:
                break;
            case UpDownState.Rise:
                _targetRodPivotAnim.SetTrigger("tUp");
                break;
            case UpDownState.Up:
                _targetRodPivotAnim.SetTrigger("tDirectUp");
                break;
            case UpDownState.Fall:
                break;
        }

        _targetRodCtrl = _targetRodPivot.GetComponent<TargetRodCtrl>();
        // 상하
        if (_upDownEnable && _upDownInfo.speed > 0)
        {
            _targetRodPivotAnim.speed = _upDownInfo.speed;
            _beforeAnimSpeed = _upDownInfo.speed;
            _targetRodCtrl.Init(
                _upDownInfo.repeat,
                _upDownInfo.upTime,
                _upDownInfo.downTime
                );
        }

        // 직선 이동
        InitMovingInfo();

        // 베지어 곡선 이동
        InitCurveInfo();
    }

    // Start is called before the first frame update
    void Start()
    {
        InGameMgr.instance.AddNoticeChangeGameSpeed(ChangeGameSpeed);
    }
    /// <summary>
    /// Restarts the straight path at the first point, heading forward. Awake calls it whether or
    /// not straight movement is enabled.
    /// </summary>
    public void InitMovingInfo()
    {
        _movingInfo.currentPointIdx = 0;
        _movingInfo.goEnd = true;
        _movingInfo.complete = false;
    }

    public void InitCurveInfo()
    {
        // 베지어 곡선 이동
        if (_curveEnable)
        {
            _curveInfo.currentPointIdx = 0;
            _curveInfo.goEnd = true;
            _curveInfo.complete = false;
            _curveInfo.currentTime = 0f;

            // The array is rebuilt on each call, so calling this again picks up changes to
            // bezierPointsArr.
            _curveInfo.myBezier = new MyBezier[_curveInfo.bezierPointsArr.Length];

            for (int i = 0; i < _curveInfo.myBezier.Length; i++)
            {
                _curveInfo.myBezier[i] = _curveInfo.bezierPointsArr[i].GetComponent<MyBezier>();
            }
        }

    }
        // Update is called once per frame
    void Update()
    {
        UpdateMoving();
        UpdateCurve();
        UpdateRotation();
    }

    /// <summary>
    /// Stores the unscaled speed for later game-speed changes, then applies it scaled by the
    /// current game speed.
    /// </summary>
    private void SetAnimationSpeed(float speed)
    {
        _beforeAnimSpeed = speed;
        _targetRodPivotAnim.speed = speed * InGameMgr.instance.GetGameSpeed();

    }
    /// <summary>
    /// Reads the game speed from InGameMgr rather than using the argument. Example:
    /// _beforeAnimSpeed 1.5 at game speed 2 gives an animator speed of 3.
    /// </summary>
    public void ChangeGameSpeed(float speed)
    {
        // 상하
        if (_upDownEnable && _upDownInfo.speed > 0)
        {
            _targetRodPivotAnim.speed = _beforeAnimSpeed * InGameMgr.instance.GetGameSpeed();
        }
    }

    private void UpdateMoving()
    {
        if (_movingEnable)
        {
            if (!_movingInfo.complete)
            {
                if (_movingInfo.pointArr != null && _movingInfo.pointArr.Length > 0)
                {
                    // MoveTowards never overshoots, so the exact equality check below becomes true
                    // on the frame the point is reached.
                    this.transform.position = Vector3.MoveTowards(this.transform.position, _movingInfo.pointArr[_movingInfo.currentPointIdx].transform.position, _movingInfo.speed * InGameMgr.instance.GetInGameDeltaTime(false));
                    if (this.transform.position == _movingInfo.pointArr[_movingInfo.currentPointIdx].transform.position)
                    {
                        if (_movingInfo.goEnd)
                        {
                            // With repeat the path ping-pongs. For 3 points it goes 0→1→2, then
                            // flips at 2 to head for 1, back to 0, then flips again to head for 1.
                            // With a single point the index stays 0 and the direction flips each
                            // frame.
                            if (_movingInfo.currentPointIdx < _movingInfo.pointArr.Length - 1)
                            {
                                _movingInfo.currentPointIdx++;
                            }
                            else
                            {
                                if (_movingInfo.repeat)
                                {
                                    _movingInfo.goEnd = false;
                                    _movingInfo.currentPointIdx = Mathf.Max(_movingInfo.currentPointIdx - 1, 0);
                                }
                                else
                                {
                                    _movingInfo.complete = true;
                                }
                            }
                        }
                        else
                        {
                            if (_movingInfo.currentPointIdx > 0)
                            {
                                _movingInfo.currentPointIdx--;
                            }
                            else
                            {
                                if (_movingInfo.repeat)
                                {
                                    _movingInfo.goEnd = true;
                                    _movingInfo.currentPointIdx = Mathf.Min(_movingInfo.currentPointIdx + 1, _movingInfo.pointArr.Length - 1);
                                }
                                else
                                {
                                    _movingInfo.complete = true;
                                }
                            }
                        }
                    }
                }

            }
        }
    }

    private void UpdateCurve()
    {
        if (_curveEnable)
        {
            if (!_movingEnable)
            {
                if (!_curveInfo.complete)
                {
                    if (_curveInfo.goEnd)
                    {
                        _curveInfo.currentTime += InGameMgr.instance.GetInGameDeltaTime(false);
                        // Fraction of the current segment covered. Example: moveTime 2 s and
                        // currentTime 1.5 s give t = 0.75. It is clamped to 1 so the equality test
                        // below can fire.
                        float t = _curveInfo.currentTime / _curveInfo.moveTimeArr[_curveInfo.currentPointIdx];
                        if (t > 1)
                        {
                            t = 1;
                        }
                        this.transform.position = _curveInfo.myBezier[_curveInfo.currentPointIdx].GetPoint(t);
                        if (t == 1)
                        {
                            if (_curveInfo.currentPointIdx < _curveInfo.bezierPointsArr.Length - 1)
                            {
                                // Time past the segment end is dropped; the next segment starts
                                // from its own beginning.
                                _curveInfo.currentPointIdx++;
                                _curveInfo.currentTime = 0f;
                            }
                            else
                            {
                                if (_curveInfo.repeat)
                                {
                                    _curveInfo.goEnd = false;
                                    // Reverse travel starts at t = 1 of the last segment and runs
                                    // currentTime down toward 0.
                                    _curveInfo.currentTime = _curveInfo.moveTimeArr[_curveInfo.currentPointIdx];
                                }
                                else
                                {
                                    _curveInfo.complete = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        _curveInfo.currentTime -= InGameMgr.instance.GetInGameDeltaTime(false);
                        float t = _curveInfo.currentTime / _curveInfo.moveTimeArr[_curveInfo.currentPointIdx];
                        if (t < 0)
                        {
                            t = 0;
                        }
                        this.transform.position = _curveInfo.myBezier[_curveInfo.currentPointIdx].GetPoint(t);
                        if (t == 0)
                        {
                            if (_curveInfo.currentPointIdx > 0)
                            {
                                _curveInfo.currentPointIdx--;
                                // Stepping back loads the previous segment's full time so it is
                                // traversed from t = 1 down to 0.
                                _curveInfo.currentTime = _curveInfo.moveTimeArr[_curveInfo.currentPointIdx];
                            }
                            else
                            {
                                if (_curveInfo.repeat)
                                {
                                    _curveInfo.goEnd = true;
                                    _curveInfo.currentTime = 0f;
                                }
                                else
                                {
                                    _curveInfo.complete = true;
                                }
                            }
                        }
                    }
                }
            }
        }        
    }


    private void UpdateRotation()
    {
        if (_rotationEnable)
        {

            // A zero speed skips the look-at correction as well as the spin.
            if (_rotationSpeed != 0)
            {
                // Spins the center about its local Y axis by _rotationSpeed degrees per second of
                // in-game time.
                _rotationCenter.transform.Rotate(new Vector3(0f, _rotationSpeed * InGameMgr.instance.GetInGameDeltaTime(false), 0f));
                // Clearing the local angles and then forcing world yaw to 0 keeps the pivot at a
                // fixed world heading while its parent spins.
                _LookAtPivot.transform.localEulerAngles = Vector3.zero;
                _LookAtPivot.transform.eulerAngles = new Vector3(_LookAtPivot.transform.eulerAngles.x, 0, _LookAtPivot.transform.eulerAngles.z);

            }
        }
    }
}
