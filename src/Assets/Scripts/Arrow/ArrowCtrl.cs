/*
 * Moves one arrow from launch until it sticks in a wall, bounces off or is destroyed, and keeps
 * the geometry and hit counts that other code uses to judge hits. Start chooses the mode from the
 * curve direction: straight arrows get one physics force, while curved arrows become kinematic and
 * Update places them on a parabola each frame. While the arrow flies it is registered with
 * InGameMgr for pause and game-speed notices. Bounce and HoldToCollisionPosition both end the
 * flight, drop those registrations and guard on _isHold, so only the first wall contact has any
 * effect.
 */
using DG.Tweening;
using StageData;
using UnityEngine;

public class ArrowCtrl : MonoBehaviour
{
    public GameObject _arrowModel;
    //弓を引いた時、ゲームが止まっている間 for curve arrow
    private Vector3 _fowardVector;
    /// <summary>
    /// _fowardVector and this vector are the launch forward and right axes, captured once in Start.
    /// The curved path is built from these fixed axes, not from the arrow's current rotation.
    /// </summary>
    private Vector3 _curveVector;

    /// <summary>
    /// Game speed at the last rescale. ChangeGameSpeed divides by it to turn an absolute speed into
    /// a ratio.
    /// </summary>
    private float _beforeGameSpeed;
    private Vector3 _beforeVelocity;
    private Vector3 _beforeAngularVelocity;
    /// <summary>
    /// Static, so changing it affects every arrow, including ones already flying on a curve, since
    /// Update reads it each frame.
    /// </summary>
    public static float _speed = 16.0f;
    public static float _curveSpeed = 18.0f;
    private float _flyTime;
    /// <summary>
    /// Curved arrows only: the position set by the previous Update.
    /// </summary>
    private Vector3 _beforePos;
    /// <summary>
    /// The position one update before _beforePos. After each Update this is the point the arrow
    /// just left, so it and the current position bound the latest flight segment.
    /// </summary>
    private Vector3 _beforePos2;

    //追加check
    private bool _isHold;
    //今停止中
    private bool _nowPause;
    private int _penetrateCount;
    /// <summary>
    /// isMax only reports true once the count goes above this. With the default of 1, the second
    /// counted penetration is the first one that reaches the limit.
    /// </summary>
    private int _maxPenetrateCount = 1;
    private int _hitMobCount;
    /// <summary>
    /// One flag per NPC, indexed by NPC ID. It stays null until InitPenetrateNPCFlag runs.
    /// </summary>
    private bool[] _arrPenetrateNPCFlag;

    Rigidbody _rBody;
    CapsuleCollider _coll;

    private Vector3 _startPoint;
    private Vector3 _collisionPoint;

    private int _curveDirection;//0:直線　1:時計回り　－１：反時計回り

    private int _arrowID;

    private bool _stopFlag;

    LightningJemCtrl _lightningJemCtrl;

    private void Awake()
    {
        _coll = GetComponent<CapsuleCollider>();

        // Scales x and y by two and leaves z, the flight axis, alone, so on Easy the arrow and its
        // collider get wider without getting longer.
        if (DataMgr.Instance.GetCurrentDifficulty() == (int)DataMgr.Difficulty.Easy)
        {
            gameObject.transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
        }
    }

    // Use this for initialization
    void Start()
    {
        // Each removal path (Bounce, HoldToCollisionPosition, OnDestroy) takes these two callbacks
        // back off, so a stuck arrow no longer reacts to pause or speed changes.
        InGameMgr.instance.AddNoticePause(GamePause);
        InGameMgr.instance.AddNoticeChangeGameSpeed(ChangeGameSpeed);

        //ヒットした数
        _hitMobCount = 0;

        //弓数を増やす
        InGameMgr.instance.AddLiveArrow(1);

        _rBody = GetComponent<Rigidbody>();

        _startPoint = transform.position;

        // The curve direction is read here, so SetCurve has to be called between instantiation and
        // the first frame; a later call would not switch the physics setup.
        if (_curveDirection == 0)
        {
            // Straight arrows get this single push scaled by the current game speed; afterwards
            // only ChangeGameSpeed and GamePause touch their velocity.
            _rBody.AddForce(transform.forward * _speed * InGameMgr.instance.GetGameSpeed());
        }
        else
        {
            _beforePos = _startPoint;
            _beforePos2 = _startPoint;
            _fowardVector = transform.forward;
            _curveVector = transform.right;
            _flyTime = 0;

            // Kinematic so that physics does not fight the positions that Update writes directly.
            _rBody.isKinematic = true;
        }

        _collisionPoint = _startPoint;

        _isHold = false;
        _beforeGameSpeed = InGameMgr.instance.GetGameSpeed();
    }

    // Update is called once per frame
    void Update()
    {
        if (!_isHold && !_nowPause && _curveDirection != 0)
        {
            // Uses the in-game delta rather than Time.deltaTime, and pausing stops flyTime from
            // advancing, so a resumed arrow continues exactly where its curve left off.
            _flyTime += InGameMgr.instance.GetInGameDeltaTime();

            // Simplifies to start + forward·32·t + right·dir·18·t². For example, at t = 0.5 with
            // dir = 1, the arrow is 16 units ahead and 4.5 units to the right.
            Vector3 newPos = _startPoint + _fowardVector * _speed / 0.5f * _flyTime
                + _curveVector * _curveDirection * _curveSpeed / 0.5f * 0.5f * _flyTime * _flyTime;

            transform.position = newPos;
            // Only the yaw follows the path: it comes from this frame's x/z step, so the arrow
            // nose tracks the curve's tangent.
            transform.eulerAngles = new Vector3(transform.eulerAngles.x, MyUtil.GetAngle(newPos.x - _beforePos.x, newPos.z - _beforePos.z), transform.eulerAngles.z);
            _beforePos2 = _beforePos;
            _beforePos = newPos;
        }
    }

    public Transform GetArrowModelTransform()
    {
        return _arrowModel.transform;
    }

    public void AddLightningJem(LightningJemCtrl jemCtrl)
    {
        _lightningJemCtrl = jemCtrl;
    }

    public void ActiveLightninJem(bool active)
    {
        if(_lightningJemCtrl != null)
        {
            if (active)
            {
                _lightningJemCtrl.ActiveJem();
            }
            else
            {
                _lightningJemCtrl.OffJem();
            }
        }
    }

    public void AddCurveVector(Vector3 curveV)
    {
        _rBody.AddForce(curveV);
    }

    public void SetCurve(int curveDirection)
    {
        _curveDirection = curveDirection;
    }

    public void SetID(int arrowID)
    {
        _arrowID = arrowID;
    }

    public int GetID()
    {
        return _arrowID;
    }

    public void ChangeGameSpeed(float speed)
    {
        // For example, going from speed 1 to 0.5 gives rate 0.5, which halves both velocities.
        // Curved arrows skip this step, and their baseline is left unchanged.
        float rate = speed / _beforeGameSpeed;
        
        if(_curveDirection == 0)
        {
            _rBody.velocity *= rate;
            _rBody.angularVelocity *= rate;
            _beforeGameSpeed = speed;
        }
        
        
    }

    public void GamePause(bool pause)
    {
        _nowPause = pause;

        if(_nowPause)
        {
            if(_curveDirection == 0)
            {
                // Velocities are saved before being zeroed so that unpausing can restore them
                // exactly. Curved arrows need nothing here because Update already stops advancing
                // while _nowPause is set.
                _beforeVelocity = _rBody.velocity;
                _beforeAngularVelocity = _rBody.angularVelocity;
                _rBody.velocity = Vector3.zero;
                _rBody.angularVelocity = Vector3.zero;
            }
            _stopFlag = true;
        }
        else if (!_isHold)
        {
            // Resuming is skipped for held arrows, so an arrow stuck or bounced during a pause is
            // not set moving again.
            _stopFlag = false;
            if (_curveDirection == 0)
            {
                _rBody.velocity = _beforeVelocity;
                _rBody.angularVelocity = _beforeAngularVelocity;
            }
        }
    }

    public void InitPenetrateNPCFlag()
    {
        // Must run before SetPenetrateFlag or IsPenetrateNPC, which index this array with no null
        // or range check.
        int count = InGameMgr.instance.GetNPCCount();
        _arrPenetrateNPCFlag = new bool[count];

        for (int i = 0; i < count; i++)
        {
            _arrPenetrateNPCFlag[i] = false;
        }
    }

    public Vector3 GetForward()
    {
        return transform.forward;
    }

    public bool IsHold()
    {
        return _isHold;
    }

    public void SetDrags(float drag, float angularDrag)
    {
        _rBody.drag = drag;
        _rBody.angularDrag = angularDrag;
    }

    /// <summary>
    /// Ends flight by handing the arrow to full physics: it turns solid, falls under gravity, is
    /// pushed backward along its nose by force and tumbles about its x axis.
    /// </summary>
    public void Bounce(float force)
    {
        if (!_isHold)
        {
            _isHold = true;

            //衝突ポイントを取る（マップに刺さった表示のため）
            _collisionPoint = transform.position;

            // With trigger off, the arrow collides solidly with scenery instead of firing
            // OnTriggerEnter again.
            _coll.isTrigger = false;

            _rBody.isKinematic = false;
            _rBody.useGravity = true;
            _rBody.freezeRotation = false;
            _rBody.constraints = RigidbodyConstraints.None;

            _rBody.velocity = transform.forward * -force;
            _rBody.angularVelocity = new Vector3(-20.0f, 0.0f, 0.0f);

            SetDrags(1.0f, 0.5f);


            //弓数を減らす
            InGameMgr.instance.DistroyLiveArrow(gameObject, false);

            // From here on the arrow is only a falling prop, so it stops listening for pause and
            // game-speed changes.
            InGameMgr.instance.DeleteNoticePause(GamePause);

            InGameMgr.instance.DeleteNoticeChangeGameSpeed(ChangeGameSpeed);

            ActiveLightninJem(false);

            if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
            {
                Destroy(gameObject, 10.0f);
            }
        }
    }

    /// <summary>
    /// Freezes the arrow where it touched. Unlike Bounce, it does not lower the live-arrow count;
    /// OnTriggerEnter does that after calling it.
    /// </summary>
    public void HoldToCollisionPosition()
    {
        if (!_isHold)
        {
            _isHold = true;
            _collisionPoint = transform.position;

            _rBody.isKinematic = true;
            _rBody.freezeRotation = false;
            _rBody.velocity = Vector3.zero;
            _rBody.angularVelocity = Vector3.zero;

            // Disabling the collider stops any further trigger or physics contact on the stuck
            // arrow.
            _coll.enabled = false;

            ActiveLightninJem(true);



            InGameMgr.instance.DeleteNoticePause(GamePause);

            InGameMgr.instance.DeleteNoticeChangeGameSpeed(ChangeGameSpeed);
        }
    }

    /// <summary>
    /// Removes the gem, which is held separately from the arrow, and drops the callbacks in case
    /// the arrow is destroyed while still in flight.
    /// </summary>
    public void OnDestroy()
    {
        if (_lightningJemCtrl != null)
        {
            _lightningJemCtrl.DistroyJem();
            _lightningJemCtrl = null;
        }

        InGameMgr.instance.DeleteNoticePause(GamePause);

        InGameMgr.instance.DeleteNoticeChangeGameSpeed(ChangeGameSpeed);
    }

    /// <summary>
    /// For a curved arrow, the previous frame's position stands in as a start point, so callers
    /// work with the latest straight segment instead of the whole curve.
    /// </summary>
    public Vector3 GetStartPoint()
    {
        if (_curveDirection == 0)
        {
            return _startPoint;
        }
        else
        {
            return _beforePos2;
        }
    }

    public Vector3 GetCurrentPosition()
    {
        return transform.position;
    }

    public Vector3 GetCollisionPoint()
    {
        return _collisionPoint;
    }

    /// <summary>
    /// Reports whether segment p1–p2 crosses the arrow's path, treated as one straight line, from
    /// the launch point or last position to where it is now.
    /// </summary>
    public bool GetCrossLine(Vector3 p1, Vector3 p2)
    {
        if (_curveDirection == 0)
        {
            return MyUtil.GetCross(p1, p2, _startPoint, transform.position);
        }
        else
        {
            return MyUtil.GetCross(p1, p2, _beforePos2,transform.position);
        }
    }

    /// <summary>
    /// Relies on _collisionPoint, so it only gives a meaningful place after Hold or Bounce has
    /// recorded the contact.
    /// </summary>
    public void ChangePostionToHeadCenter(Vector3 headCenter)
    {
        if (_curveDirection == 0)
        {
            transform.position = MyUtil.GetCrossIntersectionPoint(_startPoint, _collisionPoint, headCenter);
        }
        else
        {
            transform.position = MyUtil.GetCrossIntersectionPoint(_beforePos2, _collisionPoint, headCenter);
        }
    }

    public void ChangePositionToTargetBox(Vector3 targetCenter, float angle)
    {
        Vector3 direct = new Vector3(1, 0, 0);
        // The box's face line starts as the x axis and is turned by the box yaw minus 180; for
        // example, a yaw of 180 leaves it along +x.
        direct = MyUtil.RotateVectorYAngle(direct, angle - 180);

        if (_curveDirection == 0)
        {
            // Snaps the arrow onto the point where its flight line meets the face line through the
            // box center.
            transform.position = MyUtil.GetIntersection(_startPoint, _collisionPoint, targetCenter, targetCenter + direct);
        }
        else
        {
            transform.position = MyUtil.GetIntersection(_beforePos2, _collisionPoint, targetCenter, targetCenter + direct);
        }
    }

    public void SetPenetrateFlag(int npcID)
    {
        _arrPenetrateNPCFlag[npcID] = true;
    }

    public bool IsPenetrateNPC(int npcID)
    {
        return _arrPenetrateNPCFlag[npcID];
    }

    public void SetMaxPenetrateCount(int count)
    {
        _maxPenetrateCount = count;
    }

    public int GetMaxPenetrateCount()
    {
        return _maxPenetrateCount;
    }

    /// <summary>
    /// With max 1: the first penetration gives count 1 (false) and the second gives 2 (true).
    /// </summary>
    public bool isMax()
    {
        if (_penetrateCount > _maxPenetrateCount)
        {
            return true;
        }
        return false;
    }

    //中でカウントする
    public bool IsMaxWithAddPenetrateCount()
    {
        AddPenetrateCount();
        return isMax();
    }

    public void AddPenetrateCount()
    {
        _penetrateCount++;
    }
    public int GetPenetrateCount()
    {
        return _penetrateCount;
    }

    public void AddHitCount()
    {
        _hitMobCount++;
    }

    public int GetHitCount()
    {
        return _hitMobCount;
    }

    /// <summary>
    /// The _isHold check makes only the first wall contact count; later triggers arrive while the
    /// arrow is already stuck or falling.
    /// </summary>
    void OnTriggerEnter(Collider coll)
    {
        if (!_isHold)
        {
            if (coll.gameObject.CompareTag("BG_COLL"))
            {
                // Must come before ChangePositionToTargetBox, because that call reads the
                // _collisionPoint this one records.
                HoldToCollisionPosition();
                ChangePositionToTargetBox(coll.gameObject.transform.position, coll.gameObject.transform.eulerAngles.y);
                // Parenting keeps the stuck arrow attached if the wall object moves.
                gameObject.transform.SetParent(coll.gameObject.transform);

                //弓数を減らす
                InGameMgr.instance.DistroyLiveArrow(gameObject, false);

                InGameMgr.instance._cameraMgr.SetShake(0.25f, 12, 0.006f);
                SoundMgr.Instance.PlayFX((int)SoundMgr.SE_List.SE_KILL_ARROW);

                if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
                {
                    Destroy(gameObject, 10.0f);
                }
            }
            else if (coll.gameObject.CompareTag("BG_COLL_BOUNCE"))
            {
                // Bounce records the contact point first, and then the arrow is snapped to the
                // wall face before physics carries it away.
                Bounce(2.0f);
                ChangePositionToTargetBox(coll.gameObject.transform.position, coll.gameObject.transform.eulerAngles.y);

                InGameMgr.instance._cameraMgr.SetShake(0.25f, 12, 0.006f);
                SoundMgr.Instance.PlayFX((int)SoundMgr.SE_List.SE_KILL_ARROW);
            }
        }
    }
}
