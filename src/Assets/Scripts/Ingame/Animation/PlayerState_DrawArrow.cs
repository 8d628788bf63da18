using UnityEngine;

public class PlayerState_DrawArrow : StateMachineBehaviour
{
	PlayerCtrl _pcCtrl;

	const string SHOT_PATCH = "bShot";

	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		SoundMgr.Instance.PlayFX(10001, 1f);

		_pcCtrl = animator.GetComponentInParent<PlayerCtrl>();

		animator.SetBool(SHOT_PATCH, false);

		_pcCtrl.ResetWaitShotFlag();
	}
}
