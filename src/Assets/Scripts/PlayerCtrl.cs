/*
 * Drives the player archer: joystick input becomes aim, bow-draw, shoot and cancel steps, and the
 * same steps come back in replays through ShotController. Each frame, Update scrolls and rescales
 * the trajectory-line textures, turns the multi-shot fan lines, then reads the stick, eases the
 * body toward the target yaw, pins the bowstring to the right hand and moves the foot shadow.
 * AnalysisJoysticInput sends every control step through ShotController, which records it for
 * replay in Story mode before acting on it. ShotArrow spawns the arrows when the shot is fired.
 * Damage, ExplosionDamage and Recover move the character between Live, Dying and Dead and switch
 * the ragdoll on or off.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using CnControls;

public class PlayerCtrl : MonoBehaviour
{
    /// <summary>
    /// Control steps in the order a normal shot passes through them: FirstSet when the stick is
    /// touched, FirstAim and Aim for turning, DragBack or DragFoward as the stick crosses the draw
    /// threshold, then Release to shoot or Cancel to abort. Their integer values are written into
    /// replay records, so reordering them changes how recorded data reads back.
    /// </summary>
    public enum PlayerControlType
    {
        None = 0,
        FirstSet, FirstAim, Aim, DragBack, DragFoward,
        Release, Cancel
    };
    public enum PlayerDeadState
    {
        Live = 0,
        Dying,
        Dead
    };

    /// <summary>
    /// Set by Pause and cleared by Resume; IsPause only reports it.
    /// </summary>
    private bool _bNowPause = false;
    private bool _goOut = false;
    private PlayerDeadState _eDeadState = PlayerDeadState.Live;
    private bool _recoverImmotal;

    private bool _bFirstSet = false;
    private bool _bDragForward = false;
    private bool _bIsRotationPossible = false;
    /// <summary>
    /// True until the first pull past the draw threshold sets an angle directly; after that, Aim
    /// steps are measured against _detailedAngle_beforeAngle.
    /// </summary>
    private bool _bIsFirstAngleSet = true;
    private float _detailedAngle_beforeAngle = 0.0f;
    private float _targetAngle;
    /// <summary>
    /// Signed yaw distance still to cover in the current turn; zero means no turn is running.
    /// </summary>
    private float _targetAngleInterval = 0.0f;
    private float _movingTime = 0.0f;
    /// <summary>
    /// Set on Release and cleared only by ResetWaitShotFlag; while set, RotatePCAngleToInputAngle
    /// does nothing and SetAngle queues a new target instead of snapping.
    /// </summary>
    private bool _nowWaitShotChangeAngle = false;

    public GameObject _hidePosition;
    public GameObject _firePosition;
    public GameObject _outPosition;
    private Vector3 _hidePosToFirePos;
    private Vector3 _firePosToHidePos;
    private Vector3 _outPositionPoint;
    private Transform _playerTr;
    private NavMeshAgent _nvAgent;
    private float _beforeAniSpeed = 1.0f;
    private bool _nvAgentBeforeStop = true;
    /// <summary>
    /// Duration in seconds of one eased turn toward a new target yaw.
    /// </summary>
    static private float _rotationTime = 0.04f;

    //Ragdoll
    public GameObject _modelRoot;
    public GameObject _modelPelvis;
    /// <summary>
    /// Local transforms captured in Awake so Recover can put the model back after the ragdoll has
    /// thrown it around.
    /// </summary>
    private Vector3 _rootPos;
    private Quaternion _rootRot;
    private Vector3 _pelvisPos;
    private Quaternion _pelvisRot;

    public GameObject _leftFoot;
    public GameObject _rightFoot;
	public GameObject _footMarkPrefab;
    private GameObject[] _footMarkPool;
    private int _currentFootMarkPoolIndex = 0;

    public GameObject _underShadow;

    private Animator _animator;
    private PlayerControlType _beforeControlType = PlayerControlType.None;

    //HAND
    public GameObject _rightHand;
    public GameObject _inHandBow;
    private bool _nowHandEmpty = false;
    private BowCtrl _inHandBowCtrl;
    public GameObject _inHandArrow;
    /// <summary>
    /// Local X and Y scale of the in-hand arrow on difficulty 0.
    /// </summary>
    public const float _easyArrowScale = 2.0f;
    private Vector3 _inHandArrowPosition;
    private Quaternion _inHandArrowRot;

    //INBOX
    public GameObject[] _inBoxArrows;

    public GameObject _arrow;
    public GameObject _shotPoint;
    private float _shotAngle;
    private bool _nowDrawBow = true;
    public GameObject _trajectoryLine;
    private LineRenderer _trajectoryLineRenderer;
    /// <summary>
    /// While true, SetActiveTrajectoryLine defers a request to show the line by setting
    /// _nextTrajectoryLineActive.
    /// </summary>
    public bool _nowDodgeBackward = false;
    public bool _nextTrajectoryLineActive = false;

    //trajectoryLine UV애니메이션
    private Material _trajectoryLineMaterial;
    private MyUtil.ChangeValueWithSpeedInfo _trajectoryLineDetailShotAniInfo;
    /// <summary>
    /// Base horizontal tiling of the trajectory texture, read in Start; SetDetailedAngle animates
    /// between this value and 1.8 times it.
    /// </summary>
    private float _trajectoryLineTileX;

    //궤적선 다중 표현
    private GameObject[] _multiShotLine;
    private LineRenderer[] _multiShotLineRenderer;
    private Material[] _multiShotLineMaterial;
    /// <summary>
    /// Animated half-angle of the multi-shot fan; Update applies it to the lines and ShotArrow
    /// applies it to the extra arrows.
    /// </summary>
    MyUtil.ChangeValueWithTimeRatioInfo _multiShotAngleInfo; //궤적선 앵글 조절용
    /// <summary>
    /// Chosen in SetRotationPossible when aiming starts and read by ShotArrow to decide whether
    /// extra arrows are spawned.
    /// </summary>
    private bool _isMultiShotDraw;

    //라이트닝 젬
    private GameObject _lightningJemCtrlObject;
    private LightningJemCtrl _lightningJemCtrl;

    //모델 래그돌 효과
    private Rigidbody[] _rbody;

    //화살 구분용
    private int _shotCount;

    void Awake()
    {
        // Rigidbodies are collected and made kinematic here so the model plays animation until
        // ExplosionDamage turns the ragdoll on.
        _nvAgent = GetComponent<NavMeshAgent>();

        //래그돌 효과
        _rbody = GetComponentsInChildren<Rigidbody>();
        SetRagdoll(false);

        //HAND
        _inHandBowCtrl = _inHandBow.GetComponent<BowCtrl>();

        //Arrow
        _trajectoryLineRenderer = _trajectoryLine.GetComponent<LineRenderer>();
        _trajectoryLine.SetActive(false);
        // One extra trajectory line per multi-shot count, cloned from the main line under the same
        // parent so they share its local frame; with a count of zero the array stays null, and the
        // null checks throughout the class skip multi-shot work.
        if (DataMgr.Instance.GetSkillMultiShotCount() > 0)
        {
            _multiShotLine = new GameObject[DataMgr.Instance.GetSkillMultiShotCount()];

            for(int i=0;i< _multiShotLine.Length; i++)
            {
                _multiShotLine[i] = Instantiate(_trajectoryLine, _trajectoryLine.transform.parent);
                _multiShotLine[i].SetActive(false);
            }
        }
        else
        {
            _multiShotLine = null;
        }
        //UV애니메이션
        _multiShotAngleInfo._isChanging = false;
        _trajectoryLineDetailShotAniInfo._isChanging = false;

        InitFootMakrPool();
        _shotCount = 0;
        
        _beforeControlType = PlayerControlType.None;

        _recoverImmotal = false;
        // The model's rest pose is saved before any ragdoll can move it; Recover writes these
        // values back.
        _rootPos = _modelRoot.transform.localPosition;
        _rootRot = _modelRoot.transform.localRotation;
        _pelvisPos = _modelPelvis.transform.localPosition;
        _pelvisRot = _modelPelvis.transform.localRotation;

        _inHandArrowPosition = _inHandArrow.transform.localPosition;
        _inHandArrowRot = _inHandArrow.transform.localRotation;
        _nowHandEmpty = false;

        _eDeadState = PlayerDeadState.Live;
    }

    void Start()
    {
        // Transform and Animator are fetched in Start, so calls from other objects that reach
        // _playerTr or _animator before Start would find them unset.
        _playerTr = gameObject.GetComponent<Transform>();
        _animator = gameObject.GetComponent<Animator>();
        
        _hidePosition.transform.rotation = _playerTr.rotation;
        // Fire and hide points within 0.1 units are merged, so both offsets come out exactly zero;
        // InitControlInfo checks that zero to set bSamePosition.
        if (Vector3.Distance(_firePosition.transform.position, _hidePosition.transform.position) < 0.1f)
        {
            _firePosition.transform.position = _hidePosition.transform.position;
        }
        _hidePosToFirePos = _hidePosition.transform.position - _firePosition.transform.position;
        _firePosToHidePos = _firePosition.transform.position - _hidePosition.transform.position;
        if (_outPosition != null)
        {
            _outPositionPoint = _outPosition.transform.position;
        }

        // Reading .material gives this renderer its own material instance, so the texture offset
        // and scale changes in Update affect only this line.
        _trajectoryLineMaterial = _trajectoryLine.GetComponent<LineRenderer>().material;
        _trajectoryLineTileX = _trajectoryLineMaterial.mainTextureScale.x;

        if(_multiShotLine != null && _multiShotLine.Length > 0)
        {
            _multiShotLineRenderer = new LineRenderer[_multiShotLine.Length];
            _multiShotLineMaterial = new Material[_multiShotLine.Length];

            for(int i = 0; i < _multiShotLine.Length; i++)
            {
                _multiShotLineRenderer[i] = _multiShotLine[i].GetComponent<LineRenderer>();
                _multiShotLineMaterial[i] = _multiShotLineRenderer[i].material;
            }
        }

        SetTrajectoryLineColor(Color.white);

        // Local yaw of the shot point relative to the body; aim angles subtract it so that the
        // shot point, not the body's forward, faces the target.
        _shotAngle = _shotPoint.transform.localEulerAngles.y;

        // One arrow is held in the hand, so the quiver shows one fewer than the maximum; for
        // example, a maximum of 5 shows 4 quiver arrows.
        SetInBoxArrowActive(InGameMgr.instance.GetMaxArrowCount()-1);
        
        InitControlInfo();

        SetDrawBow(true);
        
        _goOut = false;

        //PC AI를 실행하지 않게 한다.
        if (InGameMgr.instance.NowDefenceMode())
        {
            _nvAgent.enabled = false;
        }
        
        // Difficulty 0 enlarges the in-hand arrow only in X and Y, leaving its length unchanged.
        if(DataMgr.Instance.GetCurrentDifficulty() == 0)
        {
            _inHandArrow.transform.localScale = new Vector3(_easyArrowScale, _easyArrowScale, 1);
        }

        //스킨 속성 사용
        if (InGameMgr.instance.NowReplay())
        {
            if (DataMgr.Instance._replayDataMgr.GetDataHead().clientVersion >= 17)
            {
                _animator.SetFloat("fMoveSpeed", DataMgr.Instance.GetSkinMoveSpeed(DataMgr.Instance.GetSelectedSkin()));
                _animator.SetFloat("fDrawSpeed", DataMgr.Instance.GetSkinReloadSpeed(DataMgr.Instance.GetSelectedSkin()));
                _animator.SetFloat("fShotSpeed", DataMgr.Instance.GetSkinShotSpeed(DataMgr.Instance.GetSelectedSkin()));
            }            
        }
        else
        {
            float testValue = 0;
            // The PCSpeedUp buff adds the same bonus to move, draw and shot speed on top of the
            // selected skin's values.
            if (InGameMgr.instance.GetSpecialEffectBufEnable(SpecialEffectType.PCSpeedUp))
            {
                testValue = DataMgr.Instance.GetItemInfoValue1(1) / 100;
            }

            _animator.SetFloat("fMoveSpeed", testValue + DataMgr.Instance.GetSkinMoveSpeed(DataMgr.Instance.GetSelectedSkin()));
            _animator.SetFloat("fDrawSpeed", testValue + DataMgr.Instance.GetSkinReloadSpeed(DataMgr.Instance.GetSelectedSkin()));
            _animator.SetFloat("fShotSpeed", testValue + DataMgr.Instance.GetSkinShotSpeed(DataMgr.Instance.GetSelectedSkin()));
        }
        
    }

    void Update()
    {
        // Texture animation runs only while the main line is visible; the main line scrolls three
        // times faster than the fan lines, and AutoAim doubles both rates.
        if (_trajectoryLine.activeSelf)
        {
            float speed = 1.0f;
            if(InGameMgr.instance.GetSpecialEffectActive(SpecialEffectType.AutoAim))
            {
                speed = 2.0f;
            }
            _trajectoryLineMaterial.mainTextureOffset = new Vector2(1 - MyUtil.GetRepeatValue01(MyTime.Instance.GetGameTime() * 3 * speed), 0.0f);

            if (_multiShotLine != null)
            {
                for(int i=0;i< _multiShotLineMaterial.Length; i++)
                {
                    _multiShotLineMaterial[i].mainTextureOffset = new Vector2(1 - MyUtil.GetRepeatValue01(MyTime.Instance.GetGameTime() * speed), 0.0f);
                }
            }

            // Drives the tiling change started by SetDetailedAngle and copies the same scale to
            // every fan line so they stay in step.
            if (_trajectoryLineDetailShotAniInfo._isChanging)
            {
                MyUtil.UpdateValueWithSpeed(ref _trajectoryLineDetailShotAniInfo, InGameMgr.instance.GetInGameDeltaTime());
                Vector2 NewTileScale = new Vector2(_trajectoryLineDetailShotAniInfo._currentV, 1.0f);
                _trajectoryLineMaterial.mainTextureScale = NewTileScale;

                if (_multiShotLine != null)
                {
                    for(int i=0;i< _multiShotLineMaterial.Length; i++)
                    {
                        _multiShotLineMaterial[i].mainTextureScale = NewTileScale;
                    }
                }
            }            
        }

        // Even-indexed lines turn to the negative side and odd ones to the positive side by the
        // same animated angle.
        if (_multiShotAngleInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _multiShotAngleInfo, InGameMgr.instance.GetInGameDeltaTime());
            for(int i = 0; i < _multiShotLine.Length; i++)
            {
                _multiShotLine[i].transform.localEulerAngles = new Vector3(0, _multiShotAngleInfo._currentV * GetMultiShotDirection(i), 0);
            }            
        }

        // Input first sets a new target angle, the rotation step then eases toward it, and the
        // bowstring follows the hand's final pose for this frame.
        AnalysisJoysticInput();
        RotatePCAngleToInputAngle();
        SyncBowStringToRightHand();

        UpdateUnderShadowPosition();
    }
    /// <summary>
    /// Tints the start and end of the main line and of each fan line with one color, so the lines
    /// are drawn in a single flat color.
    /// </summary>
    public void SetTrajectoryLineColor(Color color)
    {
        _trajectoryLineRenderer.startColor = color;
        _trajectoryLineRenderer.endColor = color;

        if (_multiShotLine != null)
        {
            for(int i = 0; i < _multiShotLineMaterial.Length; i++)
            {
                _multiShotLineRenderer[i].startColor = color;
                _multiShotLineRenderer[i].endColor = color;
            }
        }
    }           

    public void SetHandEmptyFlag(bool empty)
    {
        _nowHandEmpty = empty;
    }

    public bool GetHandEmptyFlag()
    {
        return _nowHandEmpty;
    }

    public void SetActiveUnderShadow(bool active)
    {
        _underShadow.SetActive(active);
        if (active)
        {
            UpdateUnderShadowPosition();
        }
    }

    /// <summary>
    /// Places the shadow halfway between the feet in X and Z, 0.1 units above the player's origin
    /// so it sits just above the ground.
    /// </summary>
    private void UpdateUnderShadowPosition()
    {
        if (_underShadow.activeSelf)
        {
            Vector3 middlePosition = _leftFoot.transform.position - (_leftFoot.transform.position - _rightFoot.transform.position) * 0.5f;
            _underShadow.transform.position = new Vector3(middlePosition.x, transform.position.y + 0.1f, middlePosition.z);
        }
    }              

    //발자국 풀 초기화
    void InitFootMakrPool()
    {
        // Fixed ring of 20 marks; the index starts at -1 so the first GetFootMarkObject call
        // returns slot 0.
        int poolSize = 20;
        _footMarkPool = new GameObject[poolSize];
        for (int i = 0; i < _footMarkPool.Length; i++)
        {
            _footMarkPool[i] = Instantiate(_footMarkPrefab, transform.parent);
            _footMarkPool[i].SetActive(false);
        }
        _currentFootMarkPoolIndex = -1;        
    }

    GameObject GetFootMarkObject()
    {
        // Round-robin reuse: after slot 19 the index wraps to 0, so the 21st mark moves the oldest
        // one instead of creating a new object.
        _currentFootMarkPoolIndex++;
        _currentFootMarkPoolIndex = _currentFootMarkPoolIndex % _footMarkPool.Length;
        return _footMarkPool[_currentFootMarkPoolIndex];
    }

    public void CreateFootMark(GameObject footObject)
    {
        // The mark takes the foot's X and Z but a fixed world height of 0.05, regardless of the
        // player's own height.
        Vector3 footMarkPosition = new Vector3(footObject.transform.position.x, 0.05f, footObject.transform.position.z);
        GameObject footMarkObject = GetFootMarkObject();
        footMarkObject.transform.position = footMarkPosition;
        footMarkObject.SetActive(true);
    }

    /// <summary>
    /// Parameterless wrappers for each foot, which makes them callable from animation events, for
    /// example.
    /// </summary>
    public void CreatLeftFootMark()
    {
        CreateFootMark(_leftFoot);
    }

    public void CreatRightFootMark()
    {
        CreateFootMark(_rightFoot);
    }

    /// <summary>
    /// Maps a fan-line index to a side: index 0 gives -1, 1 gives +1, 2 gives -1, and so on.
    /// </summary>
    public float GetMultiShotDirection(int lineIdx)
    {
        if (lineIdx % 2 == 0)
            return -1;
        return 1;
    }    

    //Pc가 활을 들었는가?
    public void SetDrawBow(bool bDraw)
    {
        // Putting the bow down returns the string to rest and zeroes the draw blend; raising it
        // moves the string to the hand only while arrows remain.
        _nowDrawBow = bDraw;

        if (bDraw == false)
        {
            _inHandBowCtrl.RecoverLineCenterLocalPosition();
            _inHandBowCtrl.SetDrawBlendFloat(0.0f);
        }
        else
        {
            if (InGameMgr.instance.GetHaveArrowCount() > 0)
            {
                _inHandBowCtrl.SetLineCenterPosition(_rightHand.transform.position);
            }
        }
    }

    //시위손과 BowCtrl을 동기화 시킴
    public void SyncBowStringToRightHand()
    {
        // The string is moved and the draw blend refreshed only while the bow is drawn and only
        // when the hand has moved since the last sync.
        if (_nowDrawBow)
        {
            if (_inHandBowCtrl.GetLineCenterPosition() != _rightHand.transform.position)
            {
                _inHandBowCtrl.SetLineCenterPosition(_rightHand.transform.position);
                _inHandBowCtrl.BlendDrawAnimation();
            }
        }
    }

    /// <summary>
    /// Shows the first activeCount quiver arrows and hides the rest; a count at or below 0 hides
    /// them all, and one above the array length shows them all.
    /// </summary>
    void SetInBoxArrowActive(int activeCount)
    {
        for (int i = 0; i < _inBoxArrows.Length; ++i)
        {
            if (i < activeCount)
            {
                _inBoxArrows[i].SetActive(true);
            }
            else
            {
                _inBoxArrows[i].SetActive(false);
            }
        }
    }


    /// <summary>
    /// Resets the per-shot input state after Release or Cancel, using the current body yaw as the
    /// target so that no leftover turn runs.
    /// </summary>
    void InitControlInfo()
    {
        _bFirstSet = false;
        _bDragForward = false;
        // Goes through SetRotationPossible, not the field directly, so the trajectory and fan
        // lines are hidden as well.
        SetRotationPossible(false);
        _bIsFirstAngleSet = true;
        _targetAngle = transform.rotation.eulerAngles.y;
        _targetAngleInterval = 0.0f;
        _movingTime = 0.0f;

        _nextTrajectoryLineActive = false;

        // Only sets bSamePosition to true and never back to false, matching the fire and hide
        // points that Start merged.
        if(_hidePosToFirePos.x == 0 && _hidePosToFirePos.z == 0)
        {
            _animator.SetBool("bSamePosition", true);
        }
    }
    public bool IsPause()
    {
        return _bNowPause;
    }

    public void Pause()
    {
        _bNowPause = true;
        // Animator speed and the agent's stop flag are saved so Resume can restore them instead of
        // forcing defaults.
        _beforeAniSpeed = _animator.speed;
        _animator.speed = 0.0f;

        if (_nvAgent.enabled)
        {
            _nvAgentBeforeStop = _nvAgent.isStopped;
            _nvAgent.isStopped = true;
        }        
    }

    public void Resume()
    {
        _bNowPause = false;
        _animator.speed = _beforeAniSpeed;

        if(_nvAgent.enabled)
            _nvAgent.isStopped = _nvAgentBeforeStop;
    }

    /// <summary>
    /// Lateral offset of a bent shot at distance m along the line, as a parabola in travel time:
    /// time = speed / 0.5 and moveTime = m / time. With speed 10 and curve speed 4, m = 10 gives
    /// moveTime 0.5 and offset 0.5 × 8 × 0.25 = 1.
    /// </summary>
    float GetCurveXPos(float m)
    {
        float curveXPos = 0;
        float time = ArrowCtrl._speed / 0.5f;
        float curveSpeed = ArrowCtrl._curveSpeed / 0.5f;
        float moveTime = m / time;

        // Left bend mirrors the parabola to negative X, matching the -1 that
        // GetArrowCurveDirection reports for Left.
        if (InGameMgr.instance.GetBentShotActiveState() == InGameMgr.BentShotActiveState.Left)
        {
            curveSpeed = -curveSpeed;
        }

        curveXPos = 0.5f * curveSpeed * (moveTime * moveTime);

        return curveXPos;
    }

    /// <summary>
    /// Rebuilds every point of the main and fan lines with point i at local Z = i, bent by
    /// GetCurveXPos or kept straight; the fan lines get the same local points because their own
    /// rotation spreads them.
    /// </summary>
    public void SetTrajectoryLineCurve(bool active)
    {
        if (active)
        {
            for (int i = 0; i < _trajectoryLineRenderer.positionCount; ++i)
            {                
                Vector3 tempPos = new Vector3(GetCurveXPos(i), 0, i);
                _trajectoryLineRenderer.SetPosition(i, tempPos);

                if (_multiShotLine != null)
                {
                    for(int j = 0; j < _multiShotLine.Length; j++)
                    {
                        _multiShotLineRenderer[j].SetPosition(i, tempPos);
                    }
                }
            }
        }
        else
        {
            for(int i=0;i< _trajectoryLineRenderer.positionCount; i++)
            {
                Vector3 tempPos = new Vector3(0, 0, i);
                _trajectoryLineRenderer.SetPosition(i, tempPos);
                if (_multiShotLine != null)
                {
                    for (int j = 0; j < _multiShotLine.Length; j++)
                    {
                        _multiShotLineRenderer[j].SetPosition(i, tempPos);
                    }
                }
            }            
        }
    }

    public void SetActiveTrajectoryLine(bool active)
    {
        // Turning the line on during a backward dodge only sets the pending flag; turning it off
        // always takes effect immediately and clears any pending request.
        if (_nowDodgeBackward && active)
        {
            _nextTrajectoryLineActive = true;
        }
        else
        {
            _nextTrajectoryLineActive = false;
            _trajectoryLine.SetActive(active);
            if(_multiShotLine != null)
            {
                for (int i = 0; i < _multiShotLine.Length; i++)
                {
                    if (active)
                    {
                        // Fan lines are shown only while the MultiShot skill is active, but they
                        // are hidden without checking it.
                        if(InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.MultiShot) == true)
                            _multiShotLine[i].SetActive(active);
                    }
                    else
                    {
                        _multiShotLine[i].SetActive(active);
                    }
                }
            }            
        }
    }

    /// <summary>
    /// Starts a tiling animation from the current texture scale toward 1.8 times the base tile, or
    /// back to the base, at speed 130; Update steps it while the line is visible.
    /// </summary>
    public void SetDetailedAngle(bool active)
    {
        if (active)
        {
            MyUtil.InitValueWithSpeed(ref _trajectoryLineDetailShotAniInfo, _trajectoryLineMaterial.mainTextureScale.x, _trajectoryLineTileX * 1.8f, 130.0f, 0.0f);
        }
        else
        {
            MyUtil.InitValueWithSpeed(ref _trajectoryLineDetailShotAniInfo, _trajectoryLineMaterial.mainTextureScale.x, _trajectoryLineTileX, 130.0f, 0.0f);
        }
    }

    public void SetRotationPossible(bool possible)
    {
        // Acts only on a change, so repeated DragBack steps do not restart the fan animation or
        // re-toggle the lines.
        if(possible != _bIsRotationPossible)
        {
            _bIsRotationPossible = possible;
            SetActiveTrajectoryLine(possible);

            if (_multiShotLine != null)
            {
                if(possible == true)
                {
                    if (InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.MultiShot) == true)
                    {
                        _isMultiShotDraw = true;
                    
                        //MultiShot 연출 값 설정
                        if (!_multiShotAngleInfo._isChanging)
                        {
                            MyUtil.InitValueWithTimeRatio(ref _multiShotAngleInfo, 2.0f, DataMgr.Instance.PCMultishoAngle(), 1.5f);
                        }
                    }
                    else
                    {
                        _isMultiShotDraw = false;                        
                    }                    
                }
                else
                {
                    // Stopping the fan animation freezes the lines at their current angle; the
                    // next activation starts a new animation if this flag is false.
                    _multiShotAngleInfo._isChanging = false;
                }
            }            
        }
    }    

    /// <summary>
    /// Draw threshold, compared with the squared stick magnitude times the joystick scale; at scale
    /// 1 a stick at 0.7 (0.49 squared) draws and one at 0.6 (0.36) does not.
    /// </summary>
    float _drawLenth = 0.46f;
    Vector3 _beforeInput = Vector3.up;

    void AnalysisJoysticInput()
    {
        // Replays and the walk-out sequence take no live stick input.
        if (InGameMgr.instance.NowReplay()) return; 

        if (_goOut) return;

        // 조이스틱 입력 처리
        if ((CnInputManager.isJoystickUIOn == true) && (_bFirstSet == false))
        {
            ShotController(PlayerControlType.FirstSet);
        }
        else if (CnInputManager.isJoystickUIOn == false && _bFirstSet == true)
        {
            if (!_bDragForward)
            {
                ShotController(PlayerControlType.Release);
            }
            else
            {
                ShotController(PlayerControlType.Cancel);
            }
        }
        else if (_bFirstSet)
        {
            Vector3 tempInput = new Vector3(CnInputManager.GetAxis("Horizontal"), CnInputManager.GetAxis("Vertical"), 0);
            // The stick is processed only when it changes, so holding it still sends no repeated
            // steps and adds no repeated replay records.
            if (_beforeInput != tempInput)
            {
                _beforeInput = tempInput;

                float sqrInputMagnitude = tempInput.sqrMagnitude;
                //Draw움직임을 결정하는 부분
                if (sqrInputMagnitude >= _drawLenth * DataMgr.Instance.GetJoystickScale())
                {
                    CnInputManager.SetDrawOn(true);
                    ShotController(PlayerControlType.DragBack);
                }
                else // 조준을 제한하는 기능 처리.
                {
                    _bIsFirstAngleSet = true;
                    CnInputManager.SetDrawOn(false);
                    ShotController(PlayerControlType.DragFoward);
                }

                //정밀 사격 동작
                if (_bIsRotationPossible)
                {
                    float angle = 0.0f;
                    if (InGameMgr.instance.GetSpecialEffectActive(SpecialEffectType.AutoAim))
                    {
                        int nNearestNPCID = InGameMgr.instance.GetNpcIDNearestPC();
                        if (nNearestNPCID != -1)
                        {
                            Vector3 tempV3 = InGameMgr.instance.GetNPCCtrl(nNearestNPCID).GetPosition();
                            // AutoAim points at the nearest NPC from the shot point and ignores
                            // the stick direction; with no NPC it falls back to the stick like
                            // normal aiming.
                            angle = MyUtil.Get2DAngleFromVectorXZ(_shotPoint.transform.position, tempV3) - _shotAngle;
                        }
                        else
                        {
                            angle = (MyUtil.Get2DAngleFromVector(tempInput) + 180) - _shotAngle;
                        }
                    }
                    else
                    {
                        // Adds 180 degrees to the stick angle, so the shot points away from the
                        // direction the stick is pulled.
                        angle = (MyUtil.Get2DAngleFromVector(tempInput) + 180) - _shotAngle;
                    }

                    // The first pull past the threshold snaps the aim straight to the stick angle
                    // and sets it as the baseline for later relative steps.
                    if (_bIsFirstAngleSet)
                    {
                        if (sqrInputMagnitude >= _drawLenth * DataMgr.Instance.GetJoystickScale())
                        {
                            _bIsFirstAngleSet = false;
                            ShotController(PlayerControlType.FirstAim, angle);
                            _detailedAngle_beforeAngle = _targetAngle;
                        }
                    }
                    else
                    {
                        if (sqrInputMagnitude >= _drawLenth * DataMgr.Instance.GetJoystickScale())
                        {
                            // With the DetailedAngle skill or a sensitivity below 1, aim moves by
                            // a scaled delta of the stick angle instead of following it directly;
                            // the skill gives a 0.2 ratio, then sensitivity multiplies it, so 0.2
                            // × 0.5 = 0.1 turns a 30-degree stick swing into 3 degrees.
                            if (InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.DetailedAngle) == true || DataMgr.Instance.GetJosystickSensitivity() < 1.0f)
                            {
                                //조이스틱(정밀조준) 또는 설정에서의 조이스틱 감도에 의해서 조준속도가 결정됨.
                                float detailedRatio = 1.0f;
                                if (InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.DetailedAngle))
                                    detailedRatio = 0.2f;
                                detailedRatio *= DataMgr.Instance.GetJosystickSensitivity();

                                float deltaAngle = angle - _detailedAngle_beforeAngle;
                                // A jump of more than 300 degrees is taken as crossing the 0/360
                                // seam and is folded to 360 minus its magnitude, signed by
                                // MyUtil.GetNomalizeV of the raw delta.
                                if(Mathf.Abs(deltaAngle) > 300.0f)
                                {
                                    deltaAngle = (360.0f - Mathf.Abs(deltaAngle)) * MyUtil.GetNomalizeV(deltaAngle);
                                }
                                float accumulateTargetAngle = _targetAngle + deltaAngle * detailedRatio;

                                ShotController(PlayerControlType.Aim, accumulateTargetAngle);
                            }
                            else
                            {
                                ShotController(PlayerControlType.Aim, angle);
                            }
                            // The baseline follows the raw stick angle, not the scaled target, so
                            // each step adds only the stick's new movement.
                            _detailedAngle_beforeAngle = angle;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Unblocks rotation after a shot; until this is called, RotatePCAngleToInputAngle does
    /// nothing.
    /// </summary>
    public void ResetWaitShotFlag()
    {
        _nowWaitShotChangeAngle = false;
    }
    /// <summary>
    /// When not waiting on a shot, this snaps to _targetAngle and ignores the argument, so callers
    /// set _targetAngle first, as FirstAim does; while waiting, the argument becomes the next eased
    /// target.
    /// </summary>
    public void SetAngle(float angle)
    {
        if (!_nowWaitShotChangeAngle)
        {
            _playerTr.rotation = Quaternion.Euler(Vector3.up * _targetAngle);
        }
        else
        {
            SetNextAngle(angle);
        }
    }

    public void SetNextAngle(float targetAngle)
    {
        // A target equal to the current yaw starts no new turn; otherwise the timer restarts and
        // MyUtil.GetVelocityFasterToTarget gives the signed distance to cover.
        if(_playerTr.rotation.eulerAngles.y != targetAngle)
        {
            _movingTime = 0.0f;
            _targetAngle = targetAngle;
            _targetAngleInterval = MyUtil.GetVelocityFasterToTarget(_playerTr.rotation.eulerAngles.y, _targetAngle);
        }
    }

    public void RotatePCAngleToInputAngle()
    {
        // Eases yaw from target minus interval toward the target over _rotationTime, shaped by
        // MyUtil.GetSignPatternValue; once time passes 0.04 s it snaps exactly to the target and
        // clears the interval so the turn stops.
        if (_targetAngleInterval != 0 && !_nowWaitShotChangeAngle)
        {
            _movingTime += InGameMgr.instance.GetInGameDeltaTime();

            if(_movingTime > _rotationTime)
            {//계산한 시간이 훨씬 지날 경우
                _playerTr.rotation = Quaternion.Euler(Vector3.up * _targetAngle);
                _movingTime = _rotationTime;
                _targetAngleInterval = 0.0f;
            }
            else
            {
                float tempValue = MyUtil.GetSignPatternValue(_movingTime / _rotationTime);
                _playerTr.rotation = Quaternion.Euler(Vector3.up * (_targetAngle - _targetAngleInterval + _targetAngleInterval * tempValue));
            }
        }
    }

    public Vector3 GetHideToFirePos()
    {
        return _hidePosToFirePos;
    }
    public Vector3 GetFireToHidePos()
    {
        return _firePosToHidePos;
    }

    public void SetPosition(Vector3 position)
    {
        _playerTr.position = position;
    }
    public void SetRotation(Quaternion rotation)
    {
        _playerTr.rotation = rotation;
    }
    public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        _playerTr.SetPositionAndRotation(position, rotation);
    }
    
    public PlayerDeadState GetDeadState()
    {
        return _eDeadState;
    }

    /// <summary>
    /// Bodies tagged "Cloath" are skipped, so their kinematic setting is never changed here.
    /// </summary>
    void SetRagdoll(bool isEnable)
    {
        for (int i = 0; i < _rbody.Length; ++i)
        {
            if (_rbody[i].CompareTag("Cloath") == false)
            {                
                _rbody[i].isKinematic = !isEnable;
            }
        }
    }

    public void Damage()
    {
        // A hit counts only on a living player outside the immunity that Recover grants; it moves
        // to Dying, and a second hit while Dying does nothing.
        if (_eDeadState == PlayerDeadState.Live && _recoverImmotal == false)
        {
            _animator.SetTrigger("tHit");
            _eDeadState = PlayerDeadState.Dying;
            SoundMgr.Instance.PlayFX(10000, 1.0f);
        }
    }

    /// <summary>
    /// Clears every trigger and the shot and draw flags so no queued transition fires after
    /// Recover.
    /// </summary>
    public void ClearAnimationTrigger()
    {
        _animator.ResetTrigger("tHit");
        _animator.ResetTrigger("tShot");
        _animator.ResetTrigger("tCancel");
        _animator.ResetTrigger("tRun");
        _animator.SetBool("bShot", false);
        _animator.SetBool("bDraw", false);
    }

    public void OffRecoverImmotal()
    {
        _recoverImmotal = false;
    }
    /// <summary>
    /// Recover works from Dying or Dead, restores the saved pose and the in-hand arrow, and sets
    /// immunity that lasts until OffRecoverImmotal is called.
    /// </summary>
    public void Recover()
    {
        if (_eDeadState != PlayerDeadState.Live)
        {
            _recoverImmotal = true;

            _eDeadState = PlayerDeadState.Live;
            _modelRoot.transform.localPosition = _rootPos;
            _modelRoot.transform.localRotation = _rootRot;
            _modelPelvis.transform.localPosition = _pelvisPos;
            _modelPelvis.transform.localRotation = _pelvisRot;

            _inHandArrow.transform.localPosition = _inHandArrowPosition;
            _inHandArrow.transform.localRotation = _inHandArrowRot;

            SetRagdoll(false);
            ClearAnimationTrigger();
            _animator.SetTrigger("tRecover");
            // The animator is re-enabled after the triggers are set because ExplosionDamage turns
            // it off.
            _animator.enabled = true;            
        }
    }
    public void ExplosionDamage(float force, Vector3 center, float range)
    {
        // In defence mode an available LeaveShield auto-buff is spent and the blast is ignored
        // completely.
        if (InGameMgr.instance.NowDefenceMode())
        {
            int autoBufIdx = InGameMgr.instance.GetSpecialEffectAutoBufEnable(SpecialEffectType.LeaveShield);
            if (autoBufIdx >= 0)
            {
                InGameMgr.instance.UseAutoBuf(autoBufIdx);
                return;
            }
        }

        // Unlike Damage, this does not check the dead state or the recovery immunity; it goes
        // straight to Dead with the ragdoll on.
        _animator.enabled = false;
        _eDeadState = PlayerDeadState.Dead;
        SetRagdoll(true);

        // Force is applied to every collected body, including cloth bodies whose kinematic flag
        // SetRagdoll leaves unchanged.
        for (int i = 0; i < _rbody.Length; ++i)
        {
            _rbody[i].AddExplosionForce(force, center, range);
        }
        SoundMgr.Instance.PlayFX(10000, 1.0f);
    }

    public void HandOnArrow()
    {
        // Shows the hand arrow and drops one from the quiver only when the hand is not flagged
        // empty and arrows remain; for 3 remaining arrows, 2 quiver arrows stay visible.
        if (GetHandEmptyFlag() == false)
        {
            if (InGameMgr.instance.GetHaveArrowCount() > 0)
            {
                SetInBoxArrowActive(InGameMgr.instance.GetHaveArrowCount() - 1);
                _inHandArrow.SetActive(true);                
            }
        }
    }

    public bool AddedLightningJem()
    {
        if(_lightningJemCtrl != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reparents the held gem to the fired arrow's model at the same 1.1 forward offset and clears
    /// both references, so AddedLightningJem returns false until another gem is added.
    /// </summary>
    public void MoveLightningJemShotArrow(ArrowCtrl arrowCtrl)
    {
        _lightningJemCtrlObject.transform.SetParent(arrowCtrl.GetArrowModelTransform());
        _lightningJemCtrlObject.transform.localPosition = new Vector3(0, 0, 1.1f);
        arrowCtrl.AddLightningJem(_lightningJemCtrl);

        _lightningJemCtrlObject = null;
        _lightningJemCtrl = null;
    }

    public void AddLightningJem(GameObject jemObject)
    {
        // The gem is attached to the in-hand arrow 1.1 units along its local Z and moves with it
        // until ShotArrow passes it on.
        jemObject.transform.SetParent(_inHandArrow.transform);
        jemObject.transform.localPosition = new Vector3(0, 0, 1.1f);
        jemObject.SetActive(true);

        _lightningJemCtrlObject = jemObject;
        _lightningJemCtrl = jemObject.GetComponent<LightningJemCtrl>();
    }
    
    /// <summary>
    /// Returns -1 for left, 1 for right, and 0 when bending is off or the BentShot skill is
    /// inactive.
    /// </summary>
    public int GetArrowCurveDirection()
    {
        if (InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.BentShot) == true)
        {
            switch (InGameMgr.instance.GetBentShotActiveState())
            {
                case InGameMgr.BentShotActiveState.Off:
                    return 0;
                case InGameMgr.BentShotActiveState.Left:
                    return -1;
                case InGameMgr.BentShotActiveState.Right:
                    return 1;
            }
        }
        return 0;
    }


    public void ShotArrow()
    {
        // The shot needs an arrow in stock and control allowed; UseArrow is called before
        // spawning, so the count already reflects this shot.
        if (InGameMgr.instance.GetHaveArrowCount() > 0 && InGameMgr.instance.PossiblePCControl())
        {
            InGameMgr.instance.UseArrow();

            GameObject arrow = Instantiate(_arrow, _shotPoint.transform.position, _shotPoint.transform.rotation);
            ArrowCtrl arrowCtrl = arrow.GetComponent<ArrowCtrl>();

            // The main arrow pierces only with the Penetrate skill active, but the extra
            // multi-shot arrows always get the separate multi-shot count.
            int maxPenetrateCount = DataMgr.Instance.GetSkillPenetrateMaxCount();
            if (InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.Penetrate) == false)
                maxPenetrateCount = 0;

            arrowCtrl.SetCurve(GetArrowCurveDirection());
            arrowCtrl.SetID(_shotCount);
            arrowCtrl.SetMaxPenetrateCount(maxPenetrateCount);

            // Only the main arrow carries the lightning gem.
            if(_lightningJemCtrl != null)
            {
                MoveLightningJemShotArrow(arrowCtrl);
            }

            // Extra arrows use IDs _shotCount+1 upward and are turned to match their fan lines;
            // for the second volley with two lines, the IDs are 100, 101 and 102.
            if (_isMultiShotDraw)
            {
                for (int i = 0; i < _multiShotLine.Length; ++i)
                {
                    arrow = Instantiate(_arrow, _shotPoint.transform.position, _shotPoint.transform.rotation);
                    arrowCtrl = arrow.GetComponent<ArrowCtrl>();
                    arrowCtrl.SetCurve(GetArrowCurveDirection());
                    arrowCtrl.SetID(_shotCount + i + 1);
                    arrowCtrl.SetMaxPenetrateCount(DataMgr.Instance.GetSkillPenetrateMaxCount_MultiShotArrow());

                    arrow.transform.localEulerAngles += new Vector3(0, _multiShotAngleInfo._currentV * GetMultiShotDirection(i), 0);
                }
            }
            _inHandArrow.SetActive(false);

            SoundMgr.Instance.StopFX(10001);
            SoundMgr.Instance.PlayFX(10002, 1.0f);

            // Lowering the bow and ending rotation hides the trajectory lines until the next
            // DragBack.
            SetDrawBow(false);
            SetRotationPossible(false);
            _shotCount+=100;
        }
    }

    public void GoOut()
    {
        // Without an out point nothing happens; otherwise _goOut blocks further stick input while
        // the agent runs to the point saved in Start.
        if (_outPosition != null)
        {
            _goOut = true;
            SetActiveTrajectoryLine(false);
            _nvAgent.SetDestination(_outPositionPoint);
            _nvAgent.isStopped = false;
            _animator.SetTrigger("tRun");
        }   
    }

    /// <summary>
    /// Snaps the body to the current target yaw and cancels nothing else; a turn still running is
    /// overwritten on its next step.
    /// </summary>
    public void SyncTargetAngle()
    {
        _playerTr.rotation = Quaternion.Euler(Vector3.up * _targetAngle);
    }

    public void ShotController(PlayerControlType eType, float angle = 0)
    {
        // Story-mode live play records every step except a DragFoward that repeats the one just
        // recorded, so a stick held short of the threshold writes only once.
        if (InGameMgr.instance.NowReplay() == false && InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Story)
        {
            if (_beforeControlType != PlayerControlType.DragFoward || eType != _beforeControlType)
            {
                DataMgr.Instance._replayDataMgr.RecordData(InGameMgr.instance.GetPlayTime(), ReplayDataMgr.ReplayDataType.PCControl, (int)eType, angle);
                _beforeControlType = eType;
            }
        }

        switch (eType)
        {
            case PlayerControlType.FirstSet:
                _bFirstSet = true;
                _animator.SetBool("bShot", false);
                break;
            case PlayerControlType.FirstAim:
                // The target is set before SetAngle, because SetAngle snaps to _targetAngle rather
                // than to its argument when no shot is pending.
                _targetAngle = angle;
                SetAngle(_targetAngle);
                InGameMgr.instance._cameraMgr.SetZoom(0.5f, 0.02f, CameraMgr.ZoomPattern.Sin);
                break;
            case PlayerControlType.Aim:
                SetNextAngle(angle);
                break;
            // Pulling back past the threshold enables rotation and the lines, starts the draw
            // animation, clears any pending cancel and ends the control tutorial.
            case PlayerControlType.DragBack:
                _bDragForward = false;
                if (!_bIsRotationPossible)
                    SetRotationPossible(true);
                SetActiveTrajectoryLine(true);
                _animator.SetBool("bDraw", true);
                _animator.ResetTrigger("tCancel");
                TutorialMgr.Instance.EndTutorial(TutorialData.CompleteType.Control);
                break;
            case PlayerControlType.DragFoward:
                SetActiveTrajectoryLine(false);
                _bDragForward = true;
                break;
            // The shot animation runs only if the bow was drawn; _nowWaitShotChangeAngle is set
            // here and blocks turning until ResetWaitShotFlag is called.
            case PlayerControlType.Release:
                _bFirstSet = false;
                _nowWaitShotChangeAngle = true;
                if (_animator.GetBool("bDraw"))
                {
                    _animator.SetBool("bShot", true);
                    _animator.SetTrigger("tShot");
                }
                InGameMgr.instance._cameraMgr.SetZoomStop(true);
                InitControlInfo();
                break;
            case PlayerControlType.Cancel:
                _bFirstSet = false;
                _animator.SetBool("bDraw", false);
                _animator.SetBool("bShot",false);
                // During a backward dodge the cancel trigger is not fired, so the dodge animation
                // is not interrupted, though the draw flags are still cleared.
                if (!_nowDodgeBackward)
                {                 
                    _animator.SetTrigger("tCancel");
                }
                _bDragForward = false;
                InGameMgr.instance._cameraMgr.SetZoom(1.0f, 0.0f, CameraMgr.ZoomPattern.Sin);
                InitControlInfo();
                break;
            default:
                break;
        }
    }
}
