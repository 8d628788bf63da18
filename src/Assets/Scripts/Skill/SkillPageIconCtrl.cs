/*
 * Drives one skill icon on the skill page: background and skill sprites, a level number, and
 * either an info button (auto-open) or a selection toggle with an arrow (select). InitIconType
 * stores the type, skill index, level and open level, then runs Reflesh. Reflesh locks the icon
 * while its open level is past the last clear level and otherwise syncs the toggle to DataMgr. The
 * firstToggleChange flag marks toggle changes made from code so that ChangeToggle skips them. Only
 * other changes are written to DataMgr and passed to the page through the registered delegate.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillPageIconCtrl : MonoBehaviour {

    public enum SKillIconType {
        AutoOpen,
        Select
    };

    public enum SKillIconState { 
        Disable,
        Idle,
        Enable
    }

    // Change Toggle시, 다른놈들을 비활성화 시키기위한 노티파이
    public delegate void NoticeChangeSelectInfo(int skillTypeIdx, int openLevel, bool isOn);
    public delegate void NoticeClickSkillInfoButton(int skillTypeIdx, int level, Vector3 position);

    SKillIconType           _iconType;
    SKillIconState          _iconState;
    int                     _skillTypeIdx;
    int                     _skillLevel;
    int                     _openLevel;
    public GameObject _skillBGObject;
    Image                   _skillBGImage;
    public GameObject _skillImgObject;
    Image                   _skillImage;
    public GameObject _infoButton;
    public GameObject _disableImg;
    public GameObject _selectToggle;
    Toggle                  _selectToggleCtrl;
    /// <summary>
    /// Set just before code changes isOn; ChangeToggle clears it and skips that one change instead
    /// of notifying.
    /// </summary>
    bool firstToggleChange = false;
    public GameObject _selectArrow;
    public GameObject _skillLevelObject;
    MyNumber                _skillLevelNumber;
    // 결과로 인포 팝업을 생성하도록 하기 위한 델리게이트
    NoticeClickSkillInfoButton _NoticeClickSkillInfoButton;
    NoticeChangeSelectInfo  _NoticeChangeSelectInfo;

    public GameObject _skillIconSpriteListPrefab;
    SkillIconSpriteList     _skillIconSpriteListCtrl;

    RectTransform           _rt;

    // Use this for initialization
    void Start() {
        // _rt is set only here, so GetPosition works only once the icon's Start has run, not
        // straight after Instantiate.
        _rt = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update() {
    }

    /// <summary>
    /// Has to run before Reflesh, SetLevelNumber or the toggle getters, since they use the
    /// components looked up here.
    /// </summary>
    public void InitIconType(SKillIconType iconType, int skillTypeIdx, int skillLevel, int openLevel) {
        _skillIconSpriteListCtrl = _skillIconSpriteListPrefab.GetComponent<SkillIconSpriteList>();
        _skillLevelNumber = _skillLevelObject.GetComponent<MyNumber>();
        _iconType = iconType;
        _skillTypeIdx = skillTypeIdx;
        _skillLevel = skillLevel;
        _openLevel = openLevel;
        
        _selectToggleCtrl = _selectToggle.GetComponent<Toggle>();
        _skillBGImage = _skillBGObject.GetComponent<Image>();
        _skillBGImage.sprite = _skillIconSpriteListCtrl.GetSkillIconBGSprite(skillTypeIdx);
        _skillImage = _skillImgObject.GetComponent<Image>();
        _skillImage.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite(skillTypeIdx, skillLevel);
        _skillImage.preserveAspect = true;
        Reflesh();
    }

    // 필요시 아이콘 정보 변경
    public void Reflesh() {
        // The toggle state is read before anything below changes it, to tell whether DataMgr's
        // selection differs.
        bool tempSelectToggleOn = _selectToggleCtrl.isOn;
        // 아이콘 타입에 뱐한 설정
        switch (_iconType) {
            case SKillIconType.AutoOpen:
                // Auto-open icons show their own level plus one; through SetLevelNumber this also
                // swaps the sprite to index _skillLevel.
                SetLevelNumber(_skillLevel + 1);
                _selectToggle.SetActive(false);
                _infoButton.SetActive(true);
            break;
            case SKillIconType.Select:
                _selectToggle.SetActive(true);
                _infoButton.SetActive(false);
            break;
        }

        // 현재 오픈 할 수 잇는 레벨이 아닐때
        if (_openLevel > DataMgr.Instance.GetLastClearLevel() && DataMgr.Instance.GetAllSkillOpen() == false) {
            // Locked while the open level is past the last clear level and not all skills are
            // open: overlay on, toggle off and unusable, arrow hidden, info button shown for both
            // icon types.
            _disableImg.SetActive(true);

            _selectToggleCtrl.interactable = false;
            _selectToggleCtrl.isOn = false;
            SetSelectArrowActive(false);

            _infoButton.SetActive(true);
        }
        // 오픈 할 수 있는 레벨일때 보유/비보유 스킬 여부에 따라 변경
        else {
            _disableImg.SetActive(false);
            bool selectSkillChanged = DataMgr.Instance.IsSelectedSkill(_skillTypeIdx, _openLevel);
            // isOn is changed only when DataMgr's selection differs, and the flag is set first so
            // that the ChangeToggle call it causes is ignored.
            if (tempSelectToggleOn != selectSkillChanged) {
                firstToggleChange = true;
                _selectToggleCtrl.isOn = selectSkillChanged;
            }
            _selectToggleCtrl.interactable = true;

            if (_iconType == SKillIconType.Select) {
                _infoButton.SetActive(false);

                // Select icons show the arrow while no skill is chosen at this open level
                // (EndIdx).
                if (DataMgr.Instance.SelectedSkillInOpenLevel(_openLevel) == InGameMgr.SkillType.EndIdx)
                    SetSelectArrowActive(true);
                else
                    SetSelectArrowActive(false);
            }
            else
                SetSelectArrowActive(false);
        }
    }

    public int GetSkillTypeIdx() {
        return _skillTypeIdx;
    }

    public SKillIconType GetSkillIconType() {
        return _iconType;
    }

    public bool GetToggleON() {
        return _selectToggleCtrl.isOn;
    }

    public void SetSelect(bool isOn) {
        // Same flag pattern as Reflesh; the page uses this to uncheck rival icons without writing
        // back to DataMgr.
        if(_selectToggleCtrl.isOn != isOn) {
            firstToggleChange = true;
            _selectToggleCtrl.isOn = isOn;
        }
    }

    public void SetSelectPossible(bool possible) {
        _selectToggleCtrl.interactable = possible;
    }

    public void SetSelectArrowActive(bool active) {
        _selectArrow.SetActive(active);
    }

    public void SetLevelNumber(int level, int multiplyNumber = 0) {
        _skillLevelNumber.SetNumber(level, multiplyNumber);

        // The sprite index is level + multiplyNumber - 1, so (3, 0) picks sprite 2 and (3, 1)
        // picks sprite 3.
        _skillImage.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite(_skillTypeIdx, level + multiplyNumber - 1);
    }

    public void OnClickInfoButton() {
        // Reports the icon's stored level, not the number it currently shows.
        _NoticeClickSkillInfoButton(_skillTypeIdx, _skillLevel, GetPosition());
    }

    // 스킬 정보 아이콘 버튼 플로우
    // SkillIconCtrl   => SkillPageCtrl   => SkillPageCtrl.InitIconType [델리게이트 할당]
    // SkillIconCtrl   <= SkillPageCtrl   <= AddNoticeClickSkillInfoButton [델리게이트 할당]
    // _NoticeClickSkillInfoButton() 인포 버튼 클릭시 해당 델리게이트 Invoke 실행
    public void AddNoticeClickSkillInfoButton(NoticeClickSkillInfoButton func) {
        // Added with +=, so every handler registered is called in turn.
        _NoticeClickSkillInfoButton += func;
    }

    // 변경정보 아이콘 체크 플로우
    // SkillIconCtrl   => SkillPageCtrl   => SkillPageCtrl.InitIconType [델리게이트 할당]
    // SkillIconCtrl   <= SkillPageCtrl   <= AddNoticeChangeSelectInfo  [델리게이트 할당]
    // _NoticeChangeSelectInfo() 체크 박스 value 변화시 해당 델리게이트 Invoke 실행
    public void AddNoticeChangeSelectInfo(NoticeChangeSelectInfo func) {
        _NoticeChangeSelectInfo += func;
    }

    public int GetOpenLevel() {
        return _openLevel;
    }

    public void ChangeToggle() {
        // A change made from code only clears the flag. Any other change first stores the
        // selection in DataMgr, then tells the page, whose handler reads the updated DataMgr
        // state.
        if (firstToggleChange) {
            firstToggleChange = false;
        } else {
            DataMgr.Instance.ChangeSelectSkillInClearLevel(_skillTypeIdx, _openLevel, _selectToggleCtrl.isOn);
            _NoticeChangeSelectInfo(_skillTypeIdx, _openLevel, _selectToggleCtrl.isOn);
        }
    }

    public Vector3 GetPosition() {
        // Position inside the content; SetActiveInfoPopup converts it to popup space.
        return _rt.anchoredPosition3D;
    }
}
