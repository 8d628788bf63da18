/*
 * On entering the chase, plays a voice effect chosen by the NPC's look type, then runs the action
 * controller's Chase every frame while the NPC is not paused.
 */
using UnityEngine;

public class NPCState_Chase : StateMachineBehaviour {
    NPCCtrl _npcCtrl;
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        _npcCtrl = animator.GetComponentInParent<NPCCtrl>();
        float npcSoundVol = 1f;
        if(InGameMgr.instance.NowDefenceMode())
        {
            // In defence mode the voice plays at 0.6 volume instead of 1.
            npcSoundVol = 0.6f;
        }
        if (_npcCtrl._npcLookType == NPCCtrl.NPCLookType.Normal)
        {
            SoundMgr.Instance.PlayFX(11000, npcSoundVol);
        }
        else
        {
            // Non-normal look types map to consecutive sound IDs. An enum value of 2, for example,
            // gives 12000 + 1 = 12001.
            int npcVoiceKind = (int)_npcCtrl._npcLookType - 1;

            SoundMgr.Instance.PlayFX(12000 + npcVoiceKind, npcSoundVol);
        }
    }

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (_npcCtrl.IsPause() == false)
        {
            _npcCtrl._actionCtrl.Chase();
        }
    }
}
