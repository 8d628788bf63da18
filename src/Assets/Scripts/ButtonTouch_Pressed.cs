/*
 * Plays the button sound effect each time the animator enters this state.
 */
using UnityEngine;

public class ButtonTouch_Pressed : StateMachineBehaviour
{
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SoundMgr.Instance.PlayFX(SoundInfo.SFX.BUTTON);
    }
}
