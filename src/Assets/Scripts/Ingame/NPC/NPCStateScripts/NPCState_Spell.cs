/*
 * Casts resurrection for 80% of the state's clip length. A 2-second clip, for example, gives 1.6
 * seconds. Leaving the state cancels the cast.
 */
using UnityEngine;

public class NPCState_Spell : StateMachineBehaviour {
	NPCCtrl _npcCtrl;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        _npcCtrl = animator.GetComponentInParent<NPCCtrl>();
		_npcCtrl.CastResurrection(true, stateInfo.length * 0.8f);
	}
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		_npcCtrl.CastResurrection(false, 0f);
	}
}
