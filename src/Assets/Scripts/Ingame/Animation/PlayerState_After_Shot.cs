using UnityEngine;

public class PlayerState_After_Shot : StateMachineBehaviour
{
    PlayerCtrl _pcCtrl;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
		_pcCtrl = animator.GetComponentInParent<PlayerCtrl>();
		_pcCtrl.SetHandEmptyFlag(false);
		_pcCtrl.HandOnArrow();
	}

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _pcCtrl.SetDrawBow(true);
	}
}
