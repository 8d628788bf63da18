/*
 * Sizes a skill level line's background to a given height and sets how full its gauge image is.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillLevelLineCtrl : MonoBehaviour
{
    public GameObject _bgImageObject;
    private RectTransform _bgImageObjectRT;

    public GameObject _gaugeImageObject;
    private Image _gaugeImage;

    private void Awake()
    {
        _bgImageObjectRT = _bgImageObject.GetComponent<RectTransform>();
        _gaugeImage = _gaugeImageObject.GetComponent<Image>();
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetHeight(float h)
    {
        // Only the height changes; the width is kept.
        _bgImageObjectRT.sizeDelta = new Vector2(_bgImageObjectRT.sizeDelta.x, h);
    }

    public void SetGaugeFillRatio(float r)
    {
        // Unity clamps fillAmount to 0–1, so any r outside that range shows an empty or a full
        // gauge.
        _gaugeImage.fillAmount = r;
    }
}
