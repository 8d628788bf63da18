/*
 * Controls a scripted character that runs with a NavMeshAgent to a target point, stops, turns,
 * draws a bow and fires an arrow, leaving pooled footprints and an optional shadow marker under
 * its feet. UpdateState runs a state machine each frame. The first frame moves Sleep to Run and
 * starts a 4.3-second countdown that calls InGameMgr.StartChaseToWife. On arrival, Stoping snaps
 * the position, starts the linked NPCCtrl's chase and sets up a 60-degree turn that Draw plays
 * out. Animator and agent speeds are scaled by the game speed, and the unscaled values are kept so
 * Pause, Resume and ChangeGameSpeed can recompute them.
 */
using UnityEngine;

public class WifeCtrl : MonoBehaviour
{
    private bool _bNowPause = false;

    // 와이프
    private Transform _wifeTr;
    private UnityEngine.AI.NavMeshAgent _nvAgent;
    /// <summary>
    /// Agent speeds captured in Awake before any scaling. ChangeGameSpeed multiplies these, so
    /// repeated speed changes don't compound: speed 3.5 becomes 7 at game speed 2 and returns to
    /// 3.5 at 1.
    /// </summary>
    private NPCCtrl.NVAgentInfo _nvAgentPureInfo;
    private Animator _animator;

    // 스테이트
    public enum WifeState
    {
        Sleep,
        Run,
        Stoping,
        Draw,
        Stay
    }
    /// <summary>
    /// Defaults to Sleep, the first enum value, so the first Update starts the run.
    /// </summary>
    private WifeState _state;

    // 발자국
    public GameObject _leftFoot;
    public GameObject _rightFoot;
    public GameObject _footMarkPrefab;
    private GameObject[] _footMarkPool;
    /// <summary>
    /// Starts at -1 so the first GetFootMarkObject returns slot 0.
    /// </summary>
    private int _currentFootMarkPoolIndex;


    public GameObject _underShadow;

    // 타겟 포인트
    public GameObject _targetPoint;
    private Vector3 _targetPosition;
    private MyUtil.ChangeValueWithTimeRatioInfo _rotationInfo;

    // 활시위
    public GameObject _rightHand;
    public GameObject _inHandBow;
    private BowCtrl _inHandBowCtrl;
    private bool _nowDrawBow;

    // 화살
    public GameObject _inHandArrow;
    public GameObject _arrow;
    public GameObject _shotPoint;
    private float _shotAngle;

    // 쫒아올 몹
    public GameObject _toPCMob;
    private NPCCtrl _toPCMobCtrl;

    /// <summary>
    /// Seconds left before InGameMgr.StartChaseToWife is called; 0 or less means no countdown is
    /// running.
    /// </summary>
    private float chaseTime;
    private void Awake()
    {
        _nvAgent = this.GetComponent<UnityEngine.AI.NavMeshAgent>();
        _nvAgentPureInfo.speed = _nvAgent.speed;
        _nvAgentPureInfo.angularSpeed = _nvAgent.angularSpeed;
        _nvAgentPureInfo.velocity = _nvAgent.velocity;
        _nvAgentPureInfo.acceleration = _nvAgent.acceleration;

        _inHandBowCtrl = _inHandBow.GetComponent<BowCtrl>();

        InitFootMakrPool();

        // Read once, so later moves of _targetPoint are not followed.
        _targetPosition = _targetPoint.transform.position;
        _rotationInfo._isChanging = false;

        _toPCMobCtrl = _toPCMob.GetComponent<NPCCtrl>();
    }

    // Start is called before the first frame update
    void Start()
    {
        // _wifeTr and _animator are set here, so UpdateState and Pause rely on Start having run.
        _wifeTr = this.GetComponent<Transform>();
        _animator = this.GetComponent<Animator>();
        _shotAngle = _shotPoint.transform.localEulerAngles.y;
        InGameMgr.instance.AddNoticeChangeGameSpeed(ChangeGameSpeed);
    }

    // Update is called once per frame
    void Update()
    {
        UpdateState();
        SyncBowStringToRightHand();

        UpdateUnderShadowPosition();
    }    

    private void UpdateState()
    {
        // The countdown runs in every state and fires once, because chaseTime stays at or below
        // zero afterward.
        if(chaseTime > 0)
        {
            chaseTime -= InGameMgr.instance.GetInGameDeltaTime(false);
            if(chaseTime <= 0)
            {
                InGameMgr.instance.StartChaseToWife();
            }
        }
        switch(_state)
        {
            case WifeState.Sleep:
                _state = WifeState.Run;
                _nvAgent.SetDestination(_targetPosition);
                chaseTime = 4.3f;
                break;
            case WifeState.Run:
                // On arrival the run-end trigger fires once, since the state leaves Run.
                if (MyUtil.CheckArrive(_wifeTr.position, _targetPosition, 0.1f, true))
                {
                    _state = WifeState.Stoping;
                    _animator.SetTrigger("tRunEnd");
                }
                break;
            case WifeState.Stoping:
                // Stoping lasts a single frame. It snaps to the target, starts the mob's chase and
                // sets up a turn from the current yaw to yaw + 60, for example from 30 to 90.
                _wifeTr.position = _targetPosition;
                _toPCMobCtrl.StartChase();
                MyUtil.InitValueWithTimeRatio(ref _rotationInfo, _wifeTr.eulerAngles.y, _wifeTr.eulerAngles.y + 60f, 0.5f, 2f, 0f, 0f);
                _state = WifeState.Draw;                
                break;
            case WifeState.Draw:
                // The turn advances only while _isChanging is true; after it finishes the state
                // stays Draw.
                if (_rotationInfo._isChanging)
                {
                    MyUtil.UpdateValueWithTimeRatio(ref _rotationInfo, InGameMgr.instance.GetInGameDeltaTime(false), true);
                    _wifeTr.rotation = Quaternion.Euler(Vector3.up * _rotationInfo._currentV);
                }
                break;
            case WifeState.Stay:
                break;
        }
    }

    public void ShotArrow()
    {
        // The arrow spawns at the shot point's pose. Afterward the held arrow is hidden and the
        // string is released.
        GameObject newObject = Instantiate(_arrow, _shotPoint.transform.position, _shotPoint.transform.rotation);
        ArrowCtrl newArrow = newObject.GetComponent<ArrowCtrl>();
        newArrow.SetCurve(0);
        newArrow.SetID(-1);
        newArrow.SetMaxPenetrateCount(0);

        _inHandArrow.SetActive(false);
        SetDrawBow(false);

        SoundMgr.Instance.PlayFX(10002, 1.0f);
    }

    public bool IsPause()
    {
        return _bNowPause;
    }

    // 멈춤, 재개
    public void Pause()
    {
        _bNowPause = true;
        // Stores the unscaled speed: an animator at 2 under game speed 2 stores 1.
        _beforeAniSpeed = _animator.speed / InGameMgr.instance.GetGameSpeed();
        _animator.speed = 0;

        // Remembers the agent's stopped flag so Resume restores it instead of always restarting
        // movement.
        _nvAgentBeforeStop = _nvAgent.isStopped;
        _nvAgent.isStopped = true;
    }
    public void Resume()
    {
        _bNowPause = false;
        _animator.speed = _beforeAniSpeed * InGameMgr.instance.GetGameSpeed();
        _nvAgent.isStopped = _nvAgentBeforeStop;
    }

    // 속도
    private float _beforeAniSpeed = 1.0f;
    private bool _nvAgentBeforeStop = true;
    public void SetAnimationSpeed(float speed)
    {
        // While paused only the stored speed changes; the animator stays at 0 until Resume applies
        // it.
        if (_bNowPause)
        {
            _beforeAniSpeed = speed;
        }
        else
        {
            _beforeAniSpeed = speed;
            _animator.speed = speed * InGameMgr.instance.GetGameSpeed();
        }
    }

    public void ChangeGameSpeed(float speed)
    {
        // Uses the passed speed directly, unlike Pause and Resume, which read it from InGameMgr.
        _animator.speed = _beforeAniSpeed * speed;

        _nvAgent.acceleration = _nvAgentPureInfo.acceleration * speed;
        _nvAgent.speed = _nvAgentPureInfo.speed * speed;
        _nvAgent.angularSpeed = _nvAgentPureInfo.angularSpeed * speed;
    }


    // 활시위
    public void StartDraw()
    {
        SetDrawBow(true);
    }
    public void SetDrawBow(bool bDraw)
    {
        _nowDrawBow = bDraw;
        // Releasing restores the string's rest position and resets the draw blend; drawing snaps
        // the string to the right hand.
        if(!bDraw)
        {
            _inHandBowCtrl.RecoverLineCenterLocalPosition();
            _inHandBowCtrl.SetDrawBlendFloat(0f);
        }
        else
        {
            _inHandBowCtrl.SetLineCenterPosition(_rightHand.transform.position);
        }
    }
    // 활시위부분을 오른손 위치에 맞추기
    public void SyncBowStringToRightHand()
    {
        if (_nowDrawBow)
        {
            // The string is moved and the draw blend re-run only when the hand has moved.
            if (_inHandBowCtrl.GetLineCenterPosition() != _rightHand.transform.position)
            {
                _inHandBowCtrl.SetLineCenterPosition(_rightHand.transform.position);
                _inHandBowCtrl.BlendDrawAnimation();
            }
        }
    }

    public Vector3 GetPosition()
    {
        // Returns the destination captured in Awake, not the character's current position.
        return _targetPosition;
    }


    // 발자국
    private void InitFootMakrPool()
    {
        // Footprints are recycled round-robin, so the 21st one reuses the first object.
        int poolSize = 20;

        _footMarkPool = new GameObject[poolSize];

        for (int i = 0; i< _footMarkPool.Length; i++)
        {
            // Parented to this object's parent, so footprints don't move with the character.
            _footMarkPool[i] = Instantiate(_footMarkPrefab, this.transform.parent);
            _footMarkPool[i].SetActive(false);
        }

        _currentFootMarkPoolIndex = -1;
    }
    private GameObject GetFootMarkObject()
    {
        _currentFootMarkPoolIndex = (_currentFootMarkPoolIndex + 1) % _footMarkPool.Length;
        return _footMarkPool[_currentFootMarkPoolIndex];
    }

    public void CreateFootMark(GameObject footObject)
    {
        // Footprints are placed at a fixed world height of 0.05, under the foot's X and Z.
        Vector3 newPosition = new Vector3(footObject.transform.position.x, 0.05f, footObject.transform.position.z);
        GameObject newFootMark = GetFootMarkObject();
        newFootMark.transform.position = newPosition;
        newFootMark.SetActive(true);
    }

    public void CreatLeftFootMark()
    {
        CreateFootMark(_leftFoot);
    }
    public void CreatRightFootMark()
    {
        CreateFootMark(_rightFoot);
    }


    // 알아보기 쉽게 아래에 그림자 표시
    public void SetActiveUnderShadow(bool active)
    {
        _underShadow.SetActive(active);
        if(active)
        {
            // Positions the shadow at once instead of waiting for the next Update.
            UpdateUnderShadowPosition();
        }
    }
    private void UpdateUnderShadowPosition()
    {
        if(_underShadow.activeSelf)
        {
            // Midpoint between the feet: left x 1 and right x 3 give x 2. The height is taken from
            // the character, 0.1 above it.
            Vector3 footMiddle = _leftFoot.transform.position - ((_leftFoot.transform.position - _rightFoot.transform.position) * 0.5f);
            _underShadow.transform.position = new Vector3(footMiddle.x, transform.position.y + 0.1f, footMiddle.z);
        }
    }
}
