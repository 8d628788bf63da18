using UnityEngine;

public class PlayerState_Hide : StateMachineBehaviour
{
    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
		SoundMgr.Instance.StopFX(10001);
    }
}
