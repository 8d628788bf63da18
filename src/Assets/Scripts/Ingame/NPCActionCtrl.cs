/*
 * Drives one NPC's behaviour through its NPCCtrl. While idle it patrols between target points,
 * turns back and forth between two angles, or stands still, all under the "awake" state. It reacts
 * to another NPC's death, seen or heard, by thinking, looking toward the body, or walking to it.
 * It chases and strikes the player or the wife once it spots the player or a stimulus times out.
 * The per-frame entry points (Awake, Think, Find, Chase, Teleporting) share one countdown,
 * _stayTime, whose meaning depends on the current state. They also share the smoothed animator
 * blends fMoveV and fRotateV, which only advance while Awake runs UpdateAwakeAniBlending.
 */
using UnityEngine;
using UnityEngine.AI;

public class NPCActionCtrl
{
    /// <summary>
    /// Signature of the per-frame idle routine held in _awakeUpdate and invoked by Awake while the
    /// awake state is Normal.
    /// </summary>
    public delegate void AwakeUpdate();
    /// <summary>
    /// Normal runs the pattern routine; GoStimulusPosition walks to _stimulusPosition; FeelPC waits
    /// out _stayTime and then starts the chase.
    /// </summary>
    public enum NPCAwakeState
    {
		Normal,
		GoStimulusPosition,
		FeelPC,
    }
	/// <summary>
	/// Patrol cycle is Moving, then Stay at the point, then Done, which makes the next
	/// GoToTargetPoint pick a new point. Teleporting waits until Teleporting() detects arrival.
	/// </summary>
	public enum NPCMoveState
	{
		Moving,
		Stay,
		Done,
		Teleporting,
	}

	public enum NPCMoveType
	{
		Normal,
		Teleport,
	}
	public enum NPCStimulusType
	{
		None,
		SeeMonsterDead,
		ListenMonsterDead
	}
	public const float _awakeAniSmoothSpeed = 5;

	private NPCCtrl _npcCtrl;
	private Animator _animator;
	public AwakeUpdate _awakeUpdate;
	private NPCAwakeState _awakeState;
	private MyUtil.ChangeValueWithSpeedInfo	_awakeBlendSmoothMove;
	private MyUtil.ChangeValueWithSpeedInfo	_awakeBlendSmoothRotate;

	/// <summary>
	/// Starting in Done makes the first GoToTargetPoint advance the index before moving, so in loop
	/// mode with three points the first destination is index 1, not 0.
	/// </summary>
	public NPCMoveState _eMoveState = NPCMoveState.Done;
    public bool _nowTeleporting;

    /// <summary>
    /// Index into _npcCtrl._arrTargetPointInfo; in Defence mode SetNextTargetIdx pins it to 0.
    /// </summary>
    public int _currentTartgetPointIdx;
	private NPCMoveType _moveType;

	/// <summary>
	/// Alternates between 0 and 1 through (x + 1) % 2; StartVigilance aims at fAngleStart when it
	/// is 0 and at fAngleEnd otherwise.
	/// </summary>
	private NPCCtrl.NPCTargetIdx _eCurrentTargetAngle;
	private float _baseAngle;
	private float _movedAngle;
	/// <summary>
	/// Holds the signed total turn for the current sweep, not a rate: its sign gives the direction
	/// and its magnitude is where _movedAngle stops.
	/// </summary>
	private float _currentAngleVelocity;
	/// <summary>
	/// Shared countdown: patrol wait at a point, vigilance pause between sweeps, FeelPC delay
	/// before chasing, and wait after a teleport.
	/// </summary>
	private float _stayTime;
	/// <summary>
	/// Snapshot destination of the current chase leg; Chase only re-targets after the NPC gets
	/// within 0.5 of it.
	/// </summary>
	private Vector3 _chaseTargetPosition;


	private float	_sightDistance = 15.0f;
	/// <summary>
	/// Full width of the view cone; checks compare against half of it.
	/// </summary>
	private float	_sightAngle = 45.0f;
	/// <summary>
	/// -1 means no stimulus; AlertOtherNPCDead ignores new deaths until this is back at -1.
	/// </summary>
	private int		_stimulusTargetNPCID = -1;
	private float	_thinkTime;
	private float	_currentThinkTime;
	private NPCStimulusType _currentStimlusType;
	private Vector3 _stimulusPosition;
	private Vector3 _lookAtDirection;
	private float	_lookAtTargetAngle;
	private float	_findTime;
	private float	_currentFindTime;

	/// <summary>
	/// Direction of the ping-pong walk used when points are not looped.
	/// </summary>
	private bool	_targetAngleIdxPlus = true;

	public NPCActionCtrl(NPCCtrl npcCtrl)
	{
		_npcCtrl = npcCtrl;
		_animator = npcCtrl._animator;
		_currentTartgetPointIdx = 0;
		_eMoveState = NPCMoveState.Done;
		_thinkTime = 0.5f;
		_currentThinkTime = 0;
		_findTime = 5.0f;
		_currentFindTime = 0;
		// Only leaders teleport between points; every other look type keeps the enum's default,
		// Normal.
		if(npcCtrl._npcLookType == NPCCtrl.NPCLookType.Leader)
        {
			_moveType = NPCMoveType.Teleport;
        }
        _nowTeleporting = false;
		_sightDistance = _npcCtrl.GetSightDistance();
	}
	/// <summary>
	/// Restarts the patrol from index 0 on the next GoToTargetPoint; the ping-pong direction and
	/// any stimulus are left as they are.
	/// </summary>
	public void ResetActionCtrl()
    {
		_currentTartgetPointIdx = 0;
		_eMoveState = NPCMoveState.Done;
    }
	public void SetTeleportFlag(bool b)
    {
		_nowTeleporting = b;
    }
	public int GetResurrectionTargetID()
    {
		return _stimulusTargetNPCID;
    }
	public Vector3 GetStimulusPosition()
    {
		return _stimulusPosition;
	}
	/// <summary>
	/// Prepares the idle behaviour for the current awake state and must run before Awake, since
	/// Awake invokes _awakeUpdate without a null check.
	/// </summary>
	public void Awake_Start()
    {
		InitAwakeBlendSmooth();

        // Fallback so _awakeUpdate is set even if the pattern matches no case below.
        if(_awakeUpdate == null)
        {
			_awakeUpdate = Awake_Gaze;
		}
        switch (_awakeState)
        {
        	case NPCAwakeState.Normal:
				switch(_npcCtrl._eAwakePattern)
				{
					case NPCCtrl.NPCAwakePattern.Patrol:
						// If the move state is not Done, for example after an interrupted walk,
						// this resends the current point's destination without advancing the
						// index.
						GoToTargetPoint();
						_awakeUpdate = Awake_Patrol;
					break;
					case NPCCtrl.NPCAwakePattern.Vigilance:
						_eCurrentTargetAngle = NPCCtrl.NPCTargetIdx.Start;
                        _stayTime = 0.0f;
						StartVigilance();
						_awakeUpdate = Awake_Vigilace;
					break;
					case NPCCtrl.NPCAwakePattern.Gaze:
						// Gaze keeps no route and no turn, so both blends are aimed at zero.
						_currentTartgetPointIdx = 0; 
                        SetAwakeAniBlendValue(false, false);
						_awakeUpdate = Awake_Gaze;
						break;
				}
			break;

			case NPCAwakeState.GoStimulusPosition:
				// Resumes the walk toward the stimulus at the agent's current speed.
				_npcCtrl._nvAgent.SetDestination(_stimulusPosition);
				_npcCtrl.SetNVAgentSpeed(_npcCtrl.GetNVAgentSpeed());
                _npcCtrl.NVAgentResume();
				SetAwakeAniBlendValue(true, false);
				break;
			case NPCAwakeState.FeelPC:
				// Re-entering with FeelPC already set gives a 1 s wait instead of the 2 s that
				// SetAwakeState uses on a fresh switch.
				_stayTime = 1.0f;
                break;
        }
    }
	/// <summary>
	/// Marks the dead NPC for rebirth, records it as the stimulus and as the spell target, and sets
	/// ListenMonsterDead so the next CheckStimulus reacts. It returns false and changes nothing
	/// when the ID has no NPC.
	/// </summary>
	public bool SetResurrectionTarget(int npcIDX)
    {
		NPCCtrl targetNPC = InGameMgr.instance.GetNPCCtrl(npcIDX);
		if( targetNPC != null )
		{
			targetNPC.SetRebirthTargetFlag();
			_stimulusTargetNPCID = npcIDX;
			_stimulusPosition = targetNPC.GetDeadBodyCenter();
			_lookAtDirection = _stimulusPosition - _npcCtrl._npcTr.position;

			_npcCtrl.SetSpellTargetInfo(_stimulusPosition, NPCCtrl.SpellTargetType.NPC, npcIDX);

			_currentStimlusType = NPCStimulusType.ListenMonsterDead;
			return true;
		}
		Debug.Log("SetResurrectionTarget Err!!!!!!!!!!!");
		return false;
	}
    /// <summary>
    /// Per-frame idle update: blends first, then the state's own step. Last comes the vision test,
    /// which can start a chase from any state, even mid-wait. Only when the player is not seen is a
    /// pending stimulus handled.
    /// </summary>
    public void Awake()
    {
		UpdateAwakeAniBlending();
		switch (_awakeState)
		{
			case NPCAwakeState.Normal:
				_awakeUpdate.Invoke();
				break;
			case NPCAwakeState.GoStimulusPosition:
				// Arrival uses the per-axis XZ box of CheckArrive, so a 0.7 tolerance accepts up
				// to 0.7 on both x and z.
				if (CheckArrive(_npcCtrl._npcTr.position, _stimulusPosition, 0.7f))
				{
					SetAwakeState(NPCAwakeState.FeelPC);
				}
				break;
			case NPCAwakeState.FeelPC:
				_stayTime -= InGameMgr.instance.GetInGameDeltaTime();
				if (_stayTime <= 0.0f)
				{
					StartChase();
				}
				break;
		}
		
        // StartChase acts only while the alert flag is false and then sets it, so calling it every
        // frame while the player stays visible does not restart the chase.
        if (CheckPCInVision() == true)
        {
            StartChase();
        }
        else
        {
			CheckStimulus();
        }
    }
    /// <summary>
    /// Only a real change has effect, so setting FeelPC again does not restart its 2 s wait.
    /// Entering FeelPC halts the agent and zeroes both blend targets.
    /// </summary>
    public void SetAwakeState( NPCAwakeState state)
    {
        if (_awakeState != state)
        {
            _awakeState = state;
            switch (_awakeState)
            {
                case NPCAwakeState.Normal:
                    break;
                case NPCAwakeState.GoStimulusPosition:
                    break;
                case NPCAwakeState.FeelPC:
					_npcCtrl.NVAgentStop();
					SetAwakeAniBlendValue(false, false);
					_stayTime = 2.0f;
					break;
            }
        }
    }
	/// <summary>
	/// Advances the patrol state machine for one frame: arrive and start turning, wait and turn,
	/// then move on.
	/// </summary>
	public void Awake_Patrol()
    {
        switch (_eMoveState)
        {
            case NPCMoveState.Moving:
                // Tolerance is tight (0.05 per axis), so the agent must actually reach the point
                // before the stay begins.
                if (CheckArrive(_npcCtrl._npcTr.position, _npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].vPoint, 0.05f))
                {
                    _npcCtrl.NVAgentStop();
                    _eMoveState = NPCMoveState.Stay;
                    _eCurrentTargetAngle = NPCCtrl.NPCTargetIdx.Start;
                    StartVigilance();
                    _stayTime = _npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].fStayTime;
					SetAwakeAniBlendValue(false, true);
				}
                break;
			case NPCMoveState.Stay:
                if (_currentAngleVelocity != 0)
                {
                    // Advances the sweep by MyUtil.GetNomalizeV of the turn times fRotationSpeed
                    // times delta time, then clamps. With a turn of 90, a _movedAngle that
                    // overshoots to 92 is set back to 90.
                    _movedAngle += MyUtil.GetNomalizeV(_currentAngleVelocity) * _npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].fRotationSpeed * InGameMgr.instance.GetInGameDeltaTime();
                    if (Mathf.Abs(_movedAngle) > Mathf.Abs(_currentAngleVelocity))
                    {
                        _movedAngle = _currentAngleVelocity;
                    }
                    // Yaw is rebuilt from the saved base plus progress each frame, so rounding
                    // does not build up over the sweep.
                    _npcCtrl._npcTr.rotation = Quaternion.Euler(Vector3.up * (_baseAngle + _movedAngle));
                    if (Mathf.Abs(_movedAngle) >= Mathf.Abs(_currentAngleVelocity))
                    {
                        _eCurrentTargetAngle = (NPCCtrl.NPCTargetIdx)(((int)_eCurrentTargetAngle + 1) % 2);
						// Equal start and end angles mean one turn only; otherwise the NPC sweeps
						// back at once, with no pause between sweeps.
						if ( _npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].fAngleStart == _npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].fAngleEnd )
                        {
							_currentAngleVelocity = 0;
							SetAwakeAniBlendValue(false, false);
						}
                        else 
                        {
							StartVigilance();
                        }                        
                    }
                }

                // The stay timer runs alongside the sweep; when it expires the state becomes Done
                // even mid-turn, and the next frame heads to the next point.
                _stayTime -= InGameMgr.instance.GetInGameDeltaTime();
                if (_stayTime <= 0.0f)
                {
                    _eMoveState = NPCMoveState.Done;
                }
                break;

			case NPCMoveState.Done:
                GoToTargetPoint();
                break;
            case NPCMoveState.Teleporting:
                break;
        }
    }
    /// <summary>
    /// Completes a teleport once the NPC is within 1.5 on x and z of the current target. It waits
    /// until the model scale is exactly 1.0.
    /// </summary>
    public void Teleporting()
    {
        if(_nowTeleporting && _npcCtrl.GetModelScale() == 1.0f)
        {
            if (CheckArrive(_npcCtrl._npcTr.position, GetCurrentTargetPosition(), 1.5f) == true)
            {
				SetTeleportFlag(false);

				// In Defence mode each arrival consumes one chase target; when all are used,
				// LeaderRessurection mobs switch to Gaze and wait, and the rest start chasing.
				if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
				{
					_npcCtrl._defenceChaseTargetInfo.currentTargetIdx++;

					if (_npcCtrl._defenceChaseTargetInfo.currentTargetIdx >= _npcCtrl._defenceChaseTargetInfo.targetCount)
					{
						if (_npcCtrl.GetDefenceModeType() == DefenceMgr.DefenceMobType.LeaderRessurection)
						{
							_npcCtrl.SetAwakePattern(NPCCtrl.NPCAwakePattern.Gaze);
							_animator.SetTrigger("tTeleportEnd");
							_eMoveState = NPCMoveState.Stay;
							// The wait length comes from _arrTargetPointInfo at the current index,
							// which SetNextTargetIdx keeps at 0 in Defence mode.
							_stayTime = _npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].fStayTime;
						}
						else
						{
							StartChase();
						}
					}
					else
					{
						_animator.SetTrigger("tTeleportEnd");
						_eMoveState = NPCMoveState.Stay;
						_stayTime = _npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].fStayTime;
					}
				}
				else
				{
					_animator.SetTrigger("tTeleportEnd");
					_eMoveState = NPCMoveState.Stay;
					_stayTime = _npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].fStayTime;
				}
			}
		}
    }
	/// <summary>
	/// Vigilance alternates a pause (_stayTime &gt; 0) and a sweep toward the next end angle; when
	/// a sweep ends it pauses for the point's fStayTime, or turns straight back if that is zero.
	/// </summary>
	public void Awake_Vigilace()
    {
        if(_stayTime > 0)
        {
			_stayTime -= InGameMgr.instance.GetInGameDeltaTime();
            if(_stayTime <= 0)
            {
				// Clamped to exactly 0 so the next frame takes the sweeping branch.
				_stayTime = 0;
				StartVigilance();
            }
        }
        else
        {
			_movedAngle += MyUtil.GetNomalizeV(_currentAngleVelocity) * _npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].fRotationSpeed * InGameMgr.instance.GetInGameDeltaTime();
			if (Mathf.Abs(_movedAngle) > Mathf.Abs(_currentAngleVelocity))
			{
				_movedAngle = _currentAngleVelocity;
			}
			_npcCtrl._npcTr.rotation = Quaternion.Euler(Vector3.up * (_baseAngle + _movedAngle));
			if (Mathf.Abs(_movedAngle) >= Mathf.Abs(_currentAngleVelocity))
			{
				_eCurrentTargetAngle = (NPCCtrl.NPCTargetIdx)(((int)_eCurrentTargetAngle + 1) % 2);
				if (_npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].fAngleStart == _npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].fAngleEnd)
				{
					_currentAngleVelocity = 0f;
					SetAwakeAniBlendValue(false, false);
				}
				else
				{
					_stayTime = _npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].fStayTime;
					if (_stayTime <= 0)
                    {
						StartVigilance();
                    }
                    else
                    {
						// Zero turn during the pause makes SetAwakeAniBlendValue aim the rotate
						// blend at 0.
						_currentAngleVelocity = 0f;
						SetAwakeAniBlendValue(false, false);
					}
				}
			}
		}
    }
    /// <summary>
    /// Gaze does nothing per frame; the NPC only reacts through the vision and stimulus checks in
    /// Awake.
    /// </summary>
    public void Awake_Gaze()
    {

    }
	public void ExitAwake()
    {
		// Undoes the playback speed that SetAwakeAniBlendValue(true, ...) ties to the agent's
		// speed.
		_npcCtrl.SetAnimationSpeed(1);
    }
    /// <summary>
    /// Defence mode reads the NPC's chase target list at its current index and returns Vector3.zero
    /// when the list is empty; other modes return the current patrol point.
    /// </summary>
    public Vector3 GetCurrentTargetPosition()
    {
		if( InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
        {
			if (_npcCtrl._defenceChaseTargetInfo.targetCount == 0)
				return Vector3.zero;

			return _npcCtrl._defenceChaseTargetInfo.targetPositions[_npcCtrl._defenceChaseTargetInfo.currentTargetIdx];
        }
        else
        {
			return _npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].vPoint;
		}
	}
	public Vector3 GetCurrentTargetAngle()
    {
		Vector3 ret;
		float angle = 0.0f;
		if( InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
        {
			// In Defence mode the yaw comes from MyUtil.Get2DAngleFromVectorXZ of the current
			// target position and the player position, not from patrol data.
			angle = MyUtil.Get2DAngleFromVectorXZ(GetCurrentTargetPosition(), InGameMgr.instance.GetPlayerTransform().position);
		}
        else
        {
			angle = _npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].fAngleStart;
		}
		ret = new Vector3(0, angle, 0);
		return ret;
	}
	
	/// <summary>
	/// Loop mode wraps, so with 3 points the sequence is 0,1,2,0. Ping-pong mode with 3 points
	/// gives 0,1,2,1,0,1,2, flipping _targetAngleIdxPlus at each end.
	/// </summary>
	public void SetNextTargetIdx()
    {
		if( InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
        {
			_currentTartgetPointIdx = 0;
		}
		else if(_npcCtrl._loopMoving)
		{
			_currentTartgetPointIdx = (_currentTartgetPointIdx+1) % _npcCtrl.GetTargetPositionCount();
		}
		else
        {
			if(_targetAngleIdxPlus)
            {
                if(_currentTartgetPointIdx == _npcCtrl.GetTargetPositionCount() - 1)
                {
					_currentTartgetPointIdx--;
					_targetAngleIdxPlus = false;
                }
                else
                {
					_currentTartgetPointIdx++;
                }
            }
            else
            {
				if (_currentTartgetPointIdx == 0)
                {
					_currentTartgetPointIdx++;
					_targetAngleIdxPlus = true;
				}
				else
                {
					_currentTartgetPointIdx--;
				}
            }
			
		}
	}
	/// <summary>
	/// From Done, picks the next point and the move state that matches _moveType, then carries out
	/// that state's start action.
	/// </summary>
	public void GoToTargetPoint()
    {
        if (_eMoveState == NPCMoveState.Done)
        {
			SetNextTargetIdx();

			switch (_moveType)
			{
				case NPCMoveType.Normal:
					_eMoveState = NPCMoveState.Moving;
					break;
				case NPCMoveType.Teleport:
					_eMoveState = NPCMoveState.Teleporting;
					break;
			}
		}

        switch (_eMoveState)
        {
            case NPCMoveState.Moving:
				// With the agent disabled no path is set, but the move blend is still raised.
				if (_npcCtrl._nvAgent.enabled == true)
				{
					_npcCtrl._nvAgent.SetDestination(_npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].vPoint);
					_npcCtrl.SetNVAgentSpeed(_npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].fSpeed);
					_npcCtrl.NVAgentResume();
				}
				SetAwakeAniBlendValue(true, false);
				break;
            case NPCMoveState.Stay:
                break;
            case NPCMoveState.Done:
                break;
            case NPCMoveState.Teleporting:
				// Sets the flag that Teleporting() checks and fires the animation; arrival is
				// detected there, not here.
				_nowTeleporting = true;
				_animator.SetTrigger("tTeleport");
				break;
        }
    }
	/// <summary>
	/// Captures the current yaw as the sweep's base and computes the signed turn toward the end
	/// angle chosen by _eCurrentTargetAngle.
	/// </summary>
	public void StartVigilance()
    {
		_baseAngle = _npcCtrl.transform.localEulerAngles.y;
		if(_baseAngle < 0.0f)
        {
			_baseAngle += 360.0f;
        }
		_movedAngle = 0;
		if (_eCurrentTargetAngle == 0)
        {
			// Whatever MyUtil.GetVelocityFasterToTarget returns is used as the signed turn amount
			// for the sweep code.
			_currentAngleVelocity = MyUtil.GetVelocityFasterToTarget(_baseAngle, _npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].fAngleStart);
		}
        else
        {
			_currentAngleVelocity = MyUtil.GetVelocityFasterToTarget(_baseAngle, _npcCtrl._arrTargetPointInfo[_currentTartgetPointIdx].fAngleEnd);
		}

		SetAwakeAniBlendValue(false, true);
    }
	/// <summary>
	/// Zeroes both blend trackers without writing the animator; fMoveV and fRotateV keep their old
	/// values until a later target change makes UpdateAwakeAniBlending write them.
	/// </summary>
	public void InitAwakeBlendSmooth()
    {
		_awakeBlendSmoothMove._isChanging = false;
		_awakeBlendSmoothMove._targetV = 0;
		_awakeBlendSmoothMove._speed = _awakeAniSmoothSpeed;
		_awakeBlendSmoothMove._currentV = 0;

		_awakeBlendSmoothRotate._isChanging = false;
		_awakeBlendSmoothRotate._targetV = 0;
		_awakeBlendSmoothRotate._speed = _awakeAniSmoothSpeed;
		_awakeBlendSmoothRotate._currentV = 0;
	}
	/// <summary>
	/// Sets blend targets: move is 1 or 0, and rotate is 0 when not rotating or the turn is zero,
	/// else the turn's sign, so a turn of -30 gives -1. A change is started only when a target
	/// differs, so repeated calls with the same arguments do not restart it.
	/// </summary>
	public void SetAwakeAniBlendValue( bool nowMove, bool nowRotate)
    {
        float moveChangeValue;
        if (nowMove == true)
        {
            moveChangeValue = 1.0f;
            // While moving, playback speed follows the agent's configured speed.
            _npcCtrl.SetAnimationSpeed(_npcCtrl.GetNVAgentPureInfo().speed);
        }
        else
        {
            moveChangeValue = 0.0f;
            _npcCtrl.SetAnimationSpeed(1);
        }
        if (_awakeBlendSmoothMove._targetV != moveChangeValue)
		{
			_awakeBlendSmoothMove._isChanging = true;
			_awakeBlendSmoothMove._targetV = moveChangeValue;
		}

		float rotateChangeValue;
        if(nowRotate == false || _currentAngleVelocity == 0.0f)
        {
			rotateChangeValue = 0.0f;
		}
		else if(_currentAngleVelocity > 0.0f)
        {
			rotateChangeValue = 1.0f;
		}
        else
        {
			rotateChangeValue = -1.0f;
        }
		if (_awakeBlendSmoothRotate._targetV != rotateChangeValue)
		{
			_awakeBlendSmoothRotate._isChanging = true;
			_awakeBlendSmoothRotate._targetV = rotateChangeValue;
		}
	}
	/// <summary>
	/// Steps each blend that is still changing toward its target and writes it to the animator;
	/// Awake calls it once per frame.
	/// </summary>
	public void UpdateAwakeAniBlending()
	{
		if (_awakeBlendSmoothMove._isChanging == true)
		{
			MyUtil.UpdateValueWithSpeed(ref _awakeBlendSmoothMove, InGameMgr.instance.GetInGameDeltaTime());
			_animator.SetFloat("fMoveV", _awakeBlendSmoothMove._currentV);
		}
		if (_awakeBlendSmoothRotate._isChanging == true)
		{
			MyUtil.UpdateValueWithSpeed(ref _awakeBlendSmoothRotate, InGameMgr.instance.GetInGameDeltaTime());
			_animator.SetFloat("fRotateV", _awakeBlendSmoothRotate._currentV);
		}
	}
	/// <summary>
	/// Accepts a death alert only if the NPC has some sense and no stimulus is pending. The NPC
	/// sees the body if a point of it is within sight distance + 0.5, within half the cone + 5
	/// degrees, and not blocked by a BGObject raycast. The body position is tested first, then
	/// GetHeadPositionLand.
	/// </summary>
	public void AlertOtherNPCDead(int npcID)
	{
		if (_npcCtrl._npcSense != NPCCtrl.NPCSense.None)
        {
            if (_stimulusTargetNPCID == -1)
            {
                // The ID is stored before the lookup, so a missing NPC falls to the else branch
                // that resets it to -1.
                _stimulusTargetNPCID = npcID;
                NPCCtrl targetNPC = InGameMgr.instance.GetNPCCtrl(_stimulusTargetNPCID);
                if (targetNPC != null)
                {

                    bool checkSight = false;
                    _stimulusPosition = targetNPC.GetDeadBodyCenter();
                    _lookAtDirection = _stimulusPosition - _npcCtrl._npcTr.position;
                    _lookAtTargetAngle = GetLookatAngle(_npcCtrl._npcTr, targetNPC.GetPosition());

					RaycastHit hitInfo;
					if (MyUtil.GetInDistance(_npcCtrl.GetPosition(), targetNPC.GetPosition(), _sightDistance + 0.5f)
                        && _lookAtTargetAngle <= (_sightAngle * 0.5f) + 5.0f
					 &&  MyUtil.CheckRaycast(_npcCtrl._npcTr.position, targetNPC.GetPosition(), _sightDistance, out hitInfo, 1 << LayerMask.NameToLayer("BGObject")) == false )
					{
						checkSight = true;
                    }
                    if(checkSight == false)
                    {
						_lookAtTargetAngle = GetLookatAngle(_npcCtrl._npcTr, targetNPC.GetHeadPositionLand());
						if (MyUtil.GetInDistance(_npcCtrl.GetPosition(), targetNPC.GetHeadPositionLand(), _sightDistance + 0.5f)
					&& _lookAtTargetAngle <= (_sightAngle * 0.5f) + 5.0f
					 && MyUtil.CheckRaycast(_npcCtrl._npcTr.position, targetNPC.GetHeadPositionLand(), _sightDistance, out hitInfo, 1 << LayerMask.NameToLayer("BGObject")) == false)
						{
							checkSight = true;
						}
					}
					if(checkSight == true)
                    {
						_lookAtTargetAngle = GetLookatAngle(_npcCtrl._npcTr, _stimulusPosition);
                    }
					// Hearing is the fallback both when the body is not seen and when it is seen
					// but the NPC lacks the Sight flag; with neither usable sense the alert is
					// dropped.
					if (checkSight == true && (_npcCtrl._npcSense & NPCCtrl.NPCSense.Sight) != 0)
					{
						_currentStimlusType = NPCStimulusType.SeeMonsterDead;
					}
					else if((_npcCtrl._npcSense & NPCCtrl.NPCSense.Hearing) != 0)
					{
						_currentStimlusType = NPCStimulusType.ListenMonsterDead;
					}
                    else
                    {
						_currentStimlusType = NPCStimulusType.None;
						_stimulusTargetNPCID = -1;
					}
				}
                else
                {
					_currentStimlusType = NPCStimulusType.None;
					_stimulusTargetNPCID = -1;
				}
            }
        }
    }
    /// <summary>
    /// Clears the stimulus so AlertOtherNPCDead can accept the next death.
    /// </summary>
    public void ResetStimulusInfo()
    {
		_stimulusTargetNPCID = -1;
		_currentStimlusType = NPCStimulusType.None;
	}
	/// <summary>
	/// Turns a pending death stimulus into a think pause unless the NPC is teleporting or casting.
	/// The type is cleared so this fires once, but the target ID stays so StartFind can still
	/// locate the body.
	/// </summary>
	public void CheckStimulus()
    {
        if (_nowTeleporting == false)
        {
            if (_npcCtrl.NowCasting() == false)
            {
                switch (_currentStimlusType)
                {
                    case NPCStimulusType.None:
                        break;
                    case NPCStimulusType.SeeMonsterDead:
                    case NPCStimulusType.ListenMonsterDead:
                        if (_npcCtrl._npcResponse != NPCCtrl.NPCResponse.None)
                        {
							
                            _npcCtrl.NVAgentStop();
                            _currentThinkTime = _thinkTime;
                            _currentStimlusType = NPCStimulusType.None;
                            _animator.SetTrigger("tThink");
                        }
                        break;
                }
            }
        }
	}
	/// <summary>
	/// Counts down the 0.5 s think pause, then applies the NPC's response. Stop drops the stimulus;
	/// StopAndSee and Resurrection turn toward the body; Go walks to it.
	/// </summary>
	public void Think()
    {
        if(_currentThinkTime > 0.0f)
        {
			_currentThinkTime -= InGameMgr.instance.GetInGameDeltaTime();
            if(_currentThinkTime <= 0.0f)
            {
				SoundMgr.Instance.PlayFX(11014);
				_currentThinkTime = 0.0f;
                switch (_npcCtrl._npcResponse)
                {
                    case NPCCtrl.NPCResponse.None:
                        break;
                    case NPCCtrl.NPCResponse.Stop:
						ResetStimulusInfo();
						_animator.SetTrigger("tAwake");
						break;
					case NPCCtrl.NPCResponse.StopAndSee:
						StartFind();
						break;
					case NPCCtrl.NPCResponse.Go:
                        SetAwakeState(NPCAwakeState.GoStimulusPosition);
						_animator.SetTrigger("tAwake");
						break;
					case NPCCtrl.NPCResponse.Resurrection:
						StartFind();
						break;
				}
            }
        }
	}
	public void EndThink()
    {
      
    }
	/// <summary>
	/// Requires _stimulusTargetNPCID to name an NPC that GetNPCCtrl returns. The find time is the
	/// turn angle over the agent's angular speed plus 0.3 s; 90 degrees at 120 deg/s gives 0.75 +
	/// 0.3 = 1.05 s.
	/// </summary>
	public void StartFind()
    {
		Vector3 targetPosition = InGameMgr.instance.GetNPCCtrl(_stimulusTargetNPCID).GetDeadBodyCenter();
		_lookAtDirection = targetPosition - _npcCtrl._npcTr.position;
		float angle = GetLookatAngle(_npcCtrl._npcTr, targetPosition);
		_currentFindTime = Mathf.Abs(angle) / _npcCtrl.GetNVAgentAngularSpeed() + 0.3f;
		_animator.SetTrigger("tFind");
	}
	/// <summary>
	/// Turns toward the body each frame until the find time runs out, then casts (Resurrection) or
	/// returns to idle; seeing the player at any point cuts this short with a chase.
	/// </summary>
	public void Find()
    {
		if (CheckPCInVision() == true)
		{
			StartChase();
		}
		else
		{
			if (_currentFindTime > 0.0f)
			{
				_currentFindTime -= InGameMgr.instance.GetInGameDeltaTime();
                if(_currentFindTime <= 0f)
                {
                    if(_npcCtrl._npcResponse == NPCCtrl.NPCResponse.Resurrection)
                    {
                        _animator.SetTrigger("tSpell");
                    }
                    else
                    {
						_animator.SetTrigger("tAwake");
                    }
                }
                else
                {
					// Angular speed is in degrees per second, converted to the radians that
					// Vector3.RotateTowards expects.
					Vector3 newDir = Vector3.RotateTowards(_npcCtrl._npcTr.forward, _lookAtDirection, 
                        Mathf.Deg2Rad * _npcCtrl.GetNVAgentAngularSpeed() * InGameMgr.instance.GetInGameDeltaTime(), 0.0f); 
					_npcCtrl.transform.rotation = Quaternion.LookRotation(newDir);
				}
			}
		}
	}
	public void EndFind()
    {
		ResetStimulusInfo();
	}
	/// <summary>
	/// Leaders attack from where they stand; others are given chase speed, 360 angular speed and 20
	/// acceleration. Their animation speed is chaseSpeed / 3, so a chase speed of 6 plays at 2x.
	/// </summary>
	public void StartChase()
    {
		if (_npcCtrl.GetAleartLineOfSight() == false)
		{
			_npcCtrl.SetAlertLineOfSight(true);
            if(_npcCtrl._npcLookType == NPCCtrl.NPCLookType.Leader)
            {
                StartMagicAttack();
            }
            else
            {
				//추격 정보 설정
				_npcCtrl.SetNVAgentSpeed(_npcCtrl._chaseSpeed);
				_npcCtrl.SetNVAgentAngularSpeed(360.0f);
				_npcCtrl.SetNVAgentAcceleration(20.0f);
				_npcCtrl.NVAgentResume();
				SetTargetPlayerInfo();
                    

				_animator.SetTrigger("tChase");
				_npcCtrl.SetAnimationSpeed(_npcCtrl._chaseSpeed / 3.0f);

            }
		}
	}
	/// <summary>
	/// Faces the wife or the player and triggers the attack animation; the nav agent is not moved.
	/// </summary>
	public void StartMagicAttack()
	{
		if (_npcCtrl._chaseWife == true)
		{
			_chaseTargetPosition = InGameMgr.instance.GetWifePosition();
		}
		else
		{
			_chaseTargetPosition = InGameMgr.instance.GetPlayerTransform().position;
		}
		_npcCtrl.transform.LookAt(_chaseTargetPosition);
		_animator.SetTrigger("tAttack");
	}
	/// <summary>
	/// Picks the next chase destination. In Defence mode it walks the NPC's target list, consuming
	/// one entry per call. When the list is used up, gold mobs are deleted and return with no
	/// destination; other mobs head for the player, as they do when the list is empty. Other modes
	/// target the wife or the player.
	/// </summary>
	public void SetTargetPlayerInfo()
    {
		if( InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
        {
            if (_npcCtrl._defenceChaseTargetInfo.targetCount > 0)
            {
                int currentIdx = _npcCtrl._defenceChaseTargetInfo.currentTargetIdx;
                if (currentIdx >= _npcCtrl._defenceChaseTargetInfo.targetCount)
                {
                    if (_npcCtrl._isGoldType == true)
                    {
						_npcCtrl.SetDeleteGoldMob();
						return;
                    }
                    else
                    {
						_chaseTargetPosition = InGameMgr.instance.GetPlayerTransform().position;
					}
                }
                else
                {
                    _chaseTargetPosition = _npcCtrl._defenceChaseTargetInfo.targetPositions[currentIdx];
                    _npcCtrl._defenceChaseTargetInfo.currentTargetIdx++;
                }
            }
            else
            {
                _chaseTargetPosition = InGameMgr.instance.GetPlayerTransform().position;
            }
        }
        else
        {
            if (_npcCtrl._chaseWife == true)
		    {
			    _chaseTargetPosition = InGameMgr.instance.GetWifePosition();
		    }
		    else
		    {
			    _chaseTargetPosition = InGameMgr.instance.GetPlayerTransform().position;
		    }
        }
		
        if (_npcCtrl._nvAgent.enabled == true)
		{
			_npcCtrl._nvAgent.SetDestination(_chaseTargetPosition);
		}
	}
	/// <summary>
	/// Per-frame chase step: apply area effects and auto-buffs by distance, strike when within 0.8,
	/// otherwise re-target on reaching the current leg's end.
	/// </summary>
	public void Chase()
    {
		#region 적과 부딛힌 후 자신의 위치 값으로 조건 체크
		Vector3 playerPosition = InGameMgr.instance.GetPlayerTransform().position;
		if (_npcCtrl._chaseWife == true)
		{
			playerPosition = InGameMgr.instance.GetWifePosition();
		}
		if (InGameMgr.instance.GetSpecialEffectActive(SpecialEffectType.DontMoveArea) == true
		 && _npcCtrl.GetDebufState(SpecialEffectType.DontMoveArea) == 0)
		{
			// The debuff is applied once; the state check above keeps an already-held NPC from
			// being re-tested.
			if (CheckArrive(_npcCtrl._npcTr.position, playerPosition, InGameMgr.instance.GetSpecialEffectActiveOption(SpecialEffectType.DontMoveArea), false) == true)
			{
				_npcCtrl.SetDebufState(SpecialEffectType.DontMoveArea, 1);
			}
		}
		#endregion

		#region 자동 스킬 집중력 리셋 발동(추격으로 판단)
		int groupIdx = InGameMgr.instance.GetSpecialEffectAutoBufEnable(SpecialEffectType.ResetConcentrate);
		// Fires the concentrate-reset auto-buff only while that skill is cooling and this NPC is
		// within the ability's first value of the target.
		if (groupIdx != -1 && InGameMgr.instance.NowSkillCooling(InGameMgr.SkillType.Concentrate) == true)
		{
			int tableIdx = InGameMgr.instance.GetCurrentAutoBufAbilityTableIdx(groupIdx);
			if ( CheckArrive(_npcCtrl._npcTr.position, playerPosition, DataMgr.Instance.GetAbilityValue1(tableIdx)) == true)
			{
				InGameMgr.instance.UseAutoBuf(groupIdx, true);
			}
		}
		#endregion
		// Uses true distance here (isSimple false), unlike the per-axis box used for waypoints.
		if ( CheckArrive(_npcCtrl._npcTr.position, playerPosition, 0.8f, false) == true)
		{
			bool doHit = true;
			if(InGameMgr.instance.GetPlayerDeadState() != PlayerCtrl.PlayerDeadState.Dead)
            {
                //자동 스킬 한보만 물러서기 체크
				int groupIDX = InGameMgr.instance.GetSpecialEffectAutoBufEnable(SpecialEffectType.KillNearingMob);
				// The auto-buff kills this NPC instead of letting it strike, but only for NPCs
				// chasing the player, not the wife.
				if (groupIDX >= 0 && _npcCtrl._chaseWife == false)
                {
					InGameMgr.instance.UseAutoBuf(groupIDX, false);
					_npcCtrl.SetDieFromBuf(-_npcCtrl.transform.forward);
					doHit = false;
                }
                else
                {
					_animator.SetTrigger("tAttack");
				}
            }
            else
            {
				// When the player is already dead only the animation differs; doHit stays true, so
				// the damage block below still runs.
				_animator.SetTrigger("tHit");
			}
			if(doHit == true)
            {
				_npcCtrl.SetNVAgnetVelocity( Vector3.zero );
				_npcCtrl.NVAgentStop();
				_npcCtrl.transform.LookAt(playerPosition);
				if (_npcCtrl._chaseWife == false)
                {
					InGameMgr.instance.PlayerDamage();
                }
                else
                {
					InGameMgr.instance.SetWifeDamaged();
                }
                // Done after a landed hit, so each hit also disables the NPC's active line of
                // sight.
                _npcCtrl.SetActivLineOfSight(false);
            }
			
		}
        else
        {
			// Because the player's position is only a snapshot, the destination is refreshed only
			// after the NPC gets within 0.5 of the old one.
			if (CheckArrive(_npcCtrl._npcTr.position, _chaseTargetPosition, 0.5f) == true)
            {
				SetTargetPlayerInfo();
			}
		}
	}
	public void Spell()
    {

    }
    public void Die()
    {

    }
	#region Upate function
	/// <summary>
	/// Returns the unsigned angle from 0 to 180; the direction is measured from _npcCtrl._npcTr,
	/// and every caller here passes that same transform as myTr.
	/// </summary>
	public float GetLookatAngle( Transform myTr, Vector3 targetPostion)
	{
		return Vector3.Angle(myTr.forward, targetPostion - _npcCtrl._npcTr.position);
	}
	/// <summary>
	/// With _sightAngle 45, a position more than 22.5 degrees off the forward axis is outside the
	/// cone.
	/// </summary>
	public bool CheckInSightAngleWithPosition(Vector3 position)
	{
		float angle = Vector3.Angle(position - _npcCtrl._npcTr.position, _npcCtrl._npcTr.forward);
		if (angle > _sightAngle * 0.5f)
		{
			return false;
		}
		return true;
	}
	/// <summary>
	/// Runs the cheap tests first (the view flag, distance, cone) and the raycast last; the player
	/// counts as seen only when no BGObject-layer hit lies between. It always tests the player,
	/// even for NPCs that chase the wife.
	/// </summary>
	public bool CheckPCInVision()
	{
		if (_npcCtrl._viewSight == false)
        {
			return false;
        }
		if (MyUtil.GetInDistance(_npcCtrl.GetPosition(), InGameMgr.instance.GetPlayerTransform().position, _sightDistance) == false)
		{
			return false;
		}
		if (CheckInSightAngleWithPosition(InGameMgr.instance.GetPlayerTransform().position) == false)
		{
			return false;
		}
		RaycastHit hitInfo;
		if (MyUtil.CheckRaycast(_npcCtrl._npcTr.position, InGameMgr.instance.GetPlayerTransform().position, _sightDistance, out hitInfo, 1 << LayerMask.NameToLayer("BGObject")) == false)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// The simple test is an axis-aligned square on x and z that ignores height. From the origin, a
	/// target at (0.6, 5, 0.6) with distance 0.7 passes, though its XZ distance is about 0.85.
	/// Otherwise it defers to MyUtil.GetInDistance.
	/// </summary>
	public bool CheckArrive(Vector3 position, Vector3 target, float distance, bool isSimple = true)
	{

		if (isSimple == true)
		{
			if (Mathf.Abs(position.x - target.x) <= distance && Mathf.Abs(position.z - target.z) <= distance)
			{
				return true;
			}
		}
		else
		{
			return MyUtil.GetInDistance(position, target, distance);
		}
		return false;
	}
	#endregion
}
