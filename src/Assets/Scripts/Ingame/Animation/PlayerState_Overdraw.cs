using UnityEngine;

public class PlayerState_Overdraw : StateMachineBehaviour
{
    PlayerCtrl _pcCtrl;

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _pcCtrl = animator.GetComponentInParent<PlayerCtrl>();

        // 줌인이 완료되는 시간에 맞춰 카메라 감속
        InGameMgr.instance._cameraMgr.SetZoom(stateInfo.length / stateInfo.speed, 0.06f, CameraMgr.ZoomPattern.Linear);
    }
}
