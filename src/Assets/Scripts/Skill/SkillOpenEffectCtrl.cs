/*
 * Shows a skill opening effect that a touch can close only after the opening animation has
 * reported its end.
 */
using UnityEngine;

public class SkillOpenEffectCtrl : MonoBehaviour
{
    public GameObject _sunShine1;
    public GameObject _sunShine2;
    public GameObject _skillBG;
    public GameObject _skillIcon;

    /// <summary>
    /// Cleared on each SetActiveEffect, so AniEnd must be called again before a touch can close the
    /// effect.
    /// </summary>
    private bool _openAniEnd = false;
    private Animator _ani;

    // Use this for initialization
    void Start()
    {
        _ani = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetActiveEffect(bool active)
    {
        _openAniEnd = false;
        gameObject.SetActive(active);
    }

    public void AniEnd()
    {
        _openAniEnd = true;
    }

    public void CloseAniEnd()
    {
        SetActiveEffect(false);
    }

    public void OnClickEndTouchArea() //터치영역
    {
        if(_openAniEnd == true)
        {
            // Starts the close animation; CloseAniEnd then hides the object.
            _ani.SetTrigger("tClose");
        }
    }

}
