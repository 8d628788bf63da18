/*
 * Drives an NPC attack effect across the ground from the NPC to the player, and damages the player
 * when the state's normalized time reaches the end. All of this happens only while the player is
 * alive.
 */
using UnityEngine;

public class NPCState_AttackStart : StateMachineBehaviour {
	float _aniTime = 0.0f;
	float _time = 0.0f;
	NPCCtrl _npcCtrl;
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		_aniTime = stateInfo.length;
		_time = InGameMgr.instance.GetInGameDeltaTime();
		_npcCtrl = animator.GetComponentInParent<NPCCtrl>();
	}

	// OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (InGameMgr.instance.GetPlayerDeadState() == PlayerCtrl.PlayerDeadState.Live)
		{
			_time += InGameMgr.instance.GetInGameDeltaTime();
			float stateTimeRatio = stateInfo.normalizedTime;
			// Clamps the ratio because normalizedTime keeps growing past 1 on looping or overrun
			// states. Without it, the effect would be placed beyond the player.
			if(stateTimeRatio > 1.0f)
			{
				stateTimeRatio = 1.0f;
			}
			// Linear interpolation. At a ratio of 0.5, the effect sits halfway between the NPC and
			// the player.
			Vector3 attackEffectPos =_npcCtrl.GetPosition() + stateTimeRatio * (InGameMgr.instance.GetPlayerTransform().position - _npcCtrl.GetPosition());
			attackEffectPos.y = 0.2f;
			_npcCtrl.SetSpellEffectPosition(1, attackEffectPos);
            // This runs on every update where the ratio has reached 1, not just once.
            if (stateTimeRatio >= 1f)
            {
                InGameMgr.instance.PlayerDamageForce(10f);
            }
        }
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Debug.Log(stateInfo.normalizedTime);
	}
}
