/*
 * Shows a small skill info popup that grows from scale 0 to 1, stays for about three seconds, then
 * shrinks and deactivates itself. SetActivePopup starts the grow or the shrink through a
 * ChangeValueWithTimeRatioInfo, and Update both advances that animation and counts _activeTime
 * down. SetString fills the text either with a fixed description or with a format string filled
 * from DataMgr values. Init hides the object, so the popup starts hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using static MyUtil;
using System.Text;
public class SkillInfoMiniPopupCtrl : MonoBehaviour
{
    public GameObject _levelNumber;
    private MyNumber _levelNumberMgr;

    public GameObject _infoText;
    private Text _infoTextText;
    private RectTransform _rt;

    /// <summary>
    /// The open and close animations share this; _targetV shows which one is running, 1 for open
    /// and 0 for close.
    /// </summary>
    private ChangeValueWithTimeRatioInfo _activeAniInfo;
    const float _smallScale = 0.0f;

    /// <summary>
    /// Seconds left before the popup closes itself; 0 means no countdown is running.
    /// </summary>
    private float _activeTime;
    private StringBuilder _infoTextBuilder = new StringBuilder();

    private bool _isInit = false;

    void Awake()
    {
        Init();
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        UpdateActiveAnimation();

        // The countdown only really starts once the open animation finishes, because
        // UpdateActiveAnimation refills it to 3 on every frame the animation runs. Reaching 0
        // starts the shrink rather than hiding the popup at once.
        if (_activeTime > 0f)
        {
            _activeTime -= Time.deltaTime;
            if (_activeTime <= 0f)
            {
                SetActivePopup(false);
            }
        }
    }

    public void Init()
    {
        if (_isInit == false)
        {
            _isInit = true;

            _activeTime = 0f;

            _levelNumberMgr = _levelNumber.GetComponent<MyNumber>();
            _infoTextText = _infoText.GetComponent<Text>();
            _rt = gameObject.GetComponent<RectTransform>();

            _activeAniInfo._isChanging = false;

            // Hides the popup right after caching, so it stays hidden until SetActivePopup(true).
            gameObject.SetActive(false);
        }
    }

    public void SetPosition(float x, float y)
    {
        // Keeps the current z while moving x and y.
        _rt.anchoredPosition3D = new Vector3(x, y, _rt.anchoredPosition3D.z);
    }

    public void SetLevelNumber(int level)
    {
        _levelNumberMgr.SetNumber(level, 0);
    }

    public void SetString(int skillIdx, int skillLevel, bool normalInfo)
    {
        // Normal info picks a fixed description per type; otherwise a format string is filled with
        // DataMgr values. Each string ID is looked up in _multiLangMgr, and the font is taken from
        // the same manager.
        if (normalInfo == true)
        {
            switch ((InGameMgr.SkillType)skillIdx)
            {
                case InGameMgr.SkillType.Penetrate:
                    _infoTextText.text = DataMgr.Instance._multiLangMgr.GetString(20007);
                    break;
                case InGameMgr.SkillType.Concentrate:
                    _infoTextText.text = DataMgr.Instance._multiLangMgr.GetString(20008);
                    break;
                case InGameMgr.SkillType.DetailedAngle:
                    _infoTextText.text = DataMgr.Instance._multiLangMgr.GetString(20009);
                    break;
                case InGameMgr.SkillType.BentShot:
                    _infoTextText.text = DataMgr.Instance._multiLangMgr.GetString(20010);
                    break;
                case InGameMgr.SkillType.MultiShot:
                    _infoTextText.text = DataMgr.Instance._multiLangMgr.GetString(20011);
                    break;
                default:
                    _infoTextText.text = "error";
                    break;
            }

            _infoTextText.font = DataMgr.Instance._multiLangMgr.GetFont();
        }
        else
        {
            // Clears the reused builder before appending.
            _infoTextBuilder.Remove(0, _infoTextBuilder.Length);
            switch ((InGameMgr.SkillType)skillIdx)
            {
                case InGameMgr.SkillType.Concentrate:
                    _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(20002),
                        DataMgr.Instance.GetSkillActiveTime(InGameMgr.SkillType.Concentrate),
                DataMgr.Instance.GetSkillCoolTime(InGameMgr.SkillType.Concentrate));
                    break;
                case InGameMgr.SkillType.Penetrate:
                    _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(20006),
                        DataMgr.Instance.GetSkillPenetrateMaxCount(),
                        DataMgr.Instance.GetSkillPenetrateMaxCount_MultiShotArrow());
                    break;
                case InGameMgr.SkillType.MultiShot:
                    _infoTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(20004),
                        DataMgr.Instance.GetSkillMultiShotCount(skillLevel));
                    break;
                // DetailedAngle and BentShot end up here: the text becomes "error" and the method
                // returns early, leaving the font unchanged.
                default:
                    _infoTextText.text = "error";
                    return;
            }

            _infoTextText.text = _infoTextBuilder.ToString();
            _infoTextText.font = DataMgr.Instance._multiLangMgr.GetFont();
        }
    }

    public bool isActive()
    {
        return gameObject.activeSelf;
    }

    public void SetActivePopup(bool active)
    {
        if(active == true)
        {
            // Clears any running countdown and starts from scale 0, so every opening grows over
            // 0.3 s.
            _activeTime = 0;
            _rt.localScale = new Vector3(_smallScale, _smallScale, _smallScale);
            InitValueWithTimeRatio(ref _activeAniInfo, _smallScale, 1f, 0.3f);
            gameObject.SetActive(true);
        }
        else
        {
            // If the popup is already shrinking, it is left alone so the shrink does not restart.
            // Otherwise the shrink starts from full size 1, even when the popup was only partly
            // grown.
            if (_activeAniInfo._isChanging == true && _activeAniInfo._targetV == 0)
            {

            }
            else
            {
                InitValueWithTimeRatio(ref _activeAniInfo, 1f, 0, 0.3f);
            }
        }
    }

    private void UpdateActiveAnimation()
    {
        if(_activeAniInfo._isChanging == true)
        {
            UpdateValueWithTimeRatio(ref _activeAniInfo, Time.deltaTime, true);
            _rt.localScale = new Vector3(_activeAniInfo._currentV, _activeAniInfo._currentV, _activeAniInfo._currentV);

            // Hides the object only when the shrink has finished; on every other frame the
            // animation runs, the countdown is held at 3 seconds.
            if (_activeAniInfo._isChanging == false && _activeAniInfo._targetV == 0)
            {
                gameObject.SetActive(false);
            }
            else
            {
                _activeTime = 3;
            }
        }
    }
}
