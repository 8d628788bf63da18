/*
 * Moves the player from the hide position to the fire position over the length of the walk
 * animation, and restores aiming when that was queued. On entry it plays a sound and clears the
 * dodge and waiting-shot state. If PlayerCtrl flagged the trajectory line for the next walk, it
 * turns rotation and the line back on, syncs the target angle and clears the flag.
 */
using UnityEngine;

public class PlayerState_WalkForward : StateMachineBehaviour
{
    PlayerCtrl _pcCtrl;

    float _walkTime;
    float _walkAniTime;

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
		SoundMgr.Instance.PlayFX(10001, 1f);

		_pcCtrl = animator.GetComponentInParent<PlayerCtrl>();

		_pcCtrl.ResetWaitShotFlag();

        _pcCtrl._nowDodgeBackward = false;

        if (_pcCtrl._nextTrajectoryLineActive)
        {
            _pcCtrl.SetRotationPossible(true);
            _pcCtrl.SetActiveTrajectoryLine(true);

            _pcCtrl.SyncTargetAngle();

            _pcCtrl._nextTrajectoryLineActive = false;
        }

        _walkAniTime = stateInfo.length;
        _walkTime = 0.0f;
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Time uses the in-game delta and is clamped to the clip length, so the fraction stays in
        // 0 to 1; halfway through a 1 s clip the player sits at the hide position plus half the
        // offset.
        _walkTime += InGameMgr.instance.GetInGameDeltaTime(true);
        if (_walkTime > _walkAniTime)
        {
            _walkTime = _walkAniTime;
        }

        _pcCtrl.SetPosition(_pcCtrl._hidePosition.transform.position + (_pcCtrl.GetFireToHidePos() * (_walkTime / _walkAniTime)));
    }

    /// <summary>
    /// Exit snaps to the fire position, so a walk that is cut short still ends there.
    /// </summary>
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _pcCtrl.SetPosition(_pcCtrl._firePosition.transform.position);
    }
}
