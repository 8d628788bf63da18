/*
 * While the NPC is not paused, forwards each frame to the action controller's Think. On exit it
 * calls EndThink, which runs even if the NPC is paused.
 */
using UnityEngine;

public class NPCState_Think : StateMachineBehaviour {
    NPCCtrl _npcCtrl;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        _npcCtrl = animator.GetComponentInParent<NPCCtrl>();
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (_npcCtrl.IsPause() == false)
        {
            _npcCtrl._actionCtrl.Think();
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        _npcCtrl._actionCtrl.EndThink();
    }
}
