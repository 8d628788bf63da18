using UnityEngine;

public class NPCState_Awake : StateMachineBehaviour {
    NPCCtrl _npcCtrl;
    // OnStateEnter is called before OnStateEnter is called on any state inside this state machine
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // Looked up on each entry because this behaviour has no scene reference of its own.
        _npcCtrl = animator.GetComponentInParent<NPCCtrl>();
        _npcCtrl._actionCtrl.Awake_Start();
    }

    // OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

        // Only the per-frame step is paused; Awake_Start and ExitAwake always run.
        if (_npcCtrl.IsPause() == false)
        {
            _npcCtrl._actionCtrl.Awake();
        }
    }
    // OnStateExit is called before OnStateExit is called on any state inside this state machine
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        _npcCtrl._actionCtrl.ExitAwake();
    }
}
