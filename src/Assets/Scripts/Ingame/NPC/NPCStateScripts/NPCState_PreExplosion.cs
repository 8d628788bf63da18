/*
 * When the pre-explosion state ends, spawns an explosion at the NPC, hides the NPC, and applies
 * explosion force around its position.
 */
using UnityEngine;

public class NPCState_PreExplosion : StateMachineBehaviour {
    NPCCtrl _npcCtrl;
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        _npcCtrl = animator.GetComponentInParent<NPCCtrl>();
    }
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		InGameMgr.instance.CreatExplosion(_npcCtrl.GetPosition());
		_npcCtrl.gameObject.SetActive(false);
        // Uses a force of 15000, with the NPC's own explosion range and dead ID.
        InGameMgr.instance.AddExplosionForce(15000f, _npcCtrl.GetPosition(), _npcCtrl.GetExplosionRange(), _npcCtrl.GetDeadID());
    }
}
