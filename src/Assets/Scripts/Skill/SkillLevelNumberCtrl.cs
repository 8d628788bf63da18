using UnityEngine;

/// <summary>
/// The level-on marker and the open-key image are toggled on their own. Neither setter changes the
/// other, so callers set both.
/// </summary>
public class SkillLevelNumberCtrl : MonoBehaviour
{
    public GameObject _skillLevelOnImage;
    public GameObject _skillOpenKeyImage;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    public void SetActiveLevelOnImage(bool isON)
    {
        _skillLevelOnImage.SetActive(isON);
    }

    public void SetActiveSkillOpenKeyImage(bool active)
    {
        _skillOpenKeyImage.SetActive(active);
    }
}
