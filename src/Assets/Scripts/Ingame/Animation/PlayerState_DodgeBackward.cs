/*
 * While the player is alive, this animator state moves the player along a curve over the state's
 * clip length. Position is the fire position plus GetHideToFirePos() scaled by a pattern value,
 * and yaw turns from its entry angle by _returnAngle. The first frame is measured from the values
 * captured on entry. On exit the player snaps to the hide pose and the zoom resets.
 */
using UnityEngine;

public class PlayerState_DodgeBackward : StateMachineBehaviour
{
    PlayerCtrl _pcCtrl;
    float _dodgeTime;
    float _dodgeAniTime;
    float _returnAngle;
    float _yStartAngle;

    const string DRAW_PACTH = "bDraw";

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _pcCtrl = animator.GetComponentInParent<PlayerCtrl>();
        _pcCtrl._nowDodgeBackward = true;
		_pcCtrl.ResetWaitShotFlag();

        // The clip length is the denominator of the progress fraction fed to the pattern curve.
        _dodgeAniTime = stateInfo.length;

        SoundMgr.Instance.StopFX(10001);

        _dodgeTime = 0f;
        _yStartAngle = _pcCtrl.transform.rotation.eulerAngles.y;

        _returnAngle = MyUtil.GetVelocityFasterToTarget(_pcCtrl.transform.rotation.eulerAngles.y, _pcCtrl._hidePosition.transform.rotation.eulerAngles.y);
	}

	// OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
		if (_pcCtrl.GetDeadState() == PlayerCtrl.PlayerDeadState.Live)
		{

			_dodgeTime += InGameMgr.instance.GetInGameDeltaTime(true);

			// Clamping keeps the progress at most 1: with 0.52 elapsed on a 0.5 clip, the time
			// becomes 0.5 and the ratio 1.
			if (_dodgeTime > _dodgeAniTime)
			{
				_dodgeTime = _dodgeAniTime;
			}

			float patternValue = MyUtil.GetSignPatternValue(_dodgeTime / _dodgeAniTime);

            float yAngle = _yStartAngle + _returnAngle * patternValue;

			_pcCtrl.SetPositionAndRotation(_pcCtrl._firePosition.transform.position + _pcCtrl.GetHideToFirePos() * patternValue, Quaternion.Euler(_pcCtrl._hidePosition.transform.rotation.eulerAngles.x, yAngle, _pcCtrl._hidePosition.transform.rotation.eulerAngles.z));
		}
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
		if (_pcCtrl.GetDeadState() == PlayerCtrl.PlayerDeadState.Live)
		{
			_pcCtrl.SetPositionAndRotation(_pcCtrl._hidePosition.transform.position, _pcCtrl._hidePosition.transform.rotation);

            InGameMgr.instance._cameraMgr.SetZoom(1f, 0f, CameraMgr.ZoomPattern.Sin);

            // The dodge and trajectory flags stay set when bDraw is still true.
            if (animator.GetBool(DRAW_PACTH) == false)
            {
                _pcCtrl._nowDodgeBackward = false;
                _pcCtrl._nextTrajectoryLineActive = false;
            }
        }
    }
}
