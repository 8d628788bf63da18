/*
 * Builds and maintains a scrollable skill-unlock page: one row per unlock level in DataMgr, each
 * with a level number and a progress line, plus one skill icon for every skill entry that has an
 * open level. Init runs from Start. It sizes the content, places rows and icons, and files each
 * icon in two lookup tables, one by row and one by skill type, which later updates walk. Icons
 * report info-button clicks and toggle changes back through delegates. The page answers by showing
 * the mini popup, unchecking rival choices in the same row, and renumbering icons. Reflesh
 * re-reads DataMgr state once Init has run, and Update hides the popup when the content scrolls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillPageCtrl : MonoBehaviour {
    public GameObject _skillAllOpenButton;
    public GameObject _skillAllOpenInfoPopup;
    public GameObject _skillAllOpenComplete;
    public GameObject _viewport;
    /// <summary>
    /// Viewport size is needed to set the starting scroll offset and to place and clamp the popup.
    /// </summary>
    RectTransform           _viewportRectTransform;
    public GameObject _content;
    /// <summary>
    /// Content y recorded when the popup was last opened; Update measures scrolling against it.
    /// </summary>
    float                   _beforeContentY;
    RectTransform           _contentRectTransform;
    public GameObject _skillOpenLevelLinePrefab;
    public GameObject _skillOpenLevelNumberPrfab;
    public GameObject _skillIconPrefab;
    RectTransform           _skillIconRectTransForm;
    /// <summary>
    /// Width and height of the icon prefab's rect, read once in Init and used as the unit for all
    /// spacing on the page.
    /// </summary>
    Vector2                 _skillIconRect;
    public GameObject _skillInfoMiniPopup;
    SkillInfoMiniPopupCtrl  _skillInfoMiniPopupCtrl;

    void Start() {
        Init();
    }

    // Update is called once per frame
    void Update() {
        // 미니스킬팝업이 Active일때, Content의 Pos변화시 비활성화
        if (_skillInfoMiniPopupCtrl.isActive()) {
            // Hides the popup once the content has moved more than 5 units from where it was when
            // the popup opened, so the popup doesn't drift away from its icon while scrolling.
            if (Mathf.Abs(_beforeContentY - _contentRectTransform.anchoredPosition3D.y) > 5f)
                _skillInfoMiniPopupCtrl.SetActivePopup(false);
        }
    }

    // 스킬 한방에 오픈 버튼 Sync
    void SyncSkillAllOpenButton() {
        // Three exclusive states. At or past the max level, neither the button nor the complete
        // mark shows. With all skills already open, only the complete mark shows. Otherwise the
        // button shows.
        if(DataMgr.Instance.GetLastClearLevel() >= DataMgr.Instance.GetMaxLevel()) {
            _skillAllOpenButton.SetActive(false);
            _skillAllOpenComplete.SetActive(false);
        }
        else if(DataMgr.Instance.GetAllSkillOpen()) {
            _skillAllOpenButton.SetActive(false);
            _skillAllOpenComplete.SetActive(true);
        }
        else {
            _skillAllOpenButton.SetActive(true);
            _skillAllOpenComplete.SetActive(false);

            // The flag is kept in DataMgr, so the info popup opens only on the first sync that
            // offers the button, and not on later syncs or page instances while the flag stays
            // set.
            if (!DataMgr.Instance._skillAllOpenButtonInfoPopup) {
                DataMgr.Instance._skillAllOpenButtonInfoPopup = true;
                _skillAllOpenInfoPopup.SetActive(true);
            }
        }
    }

    // 행 에 따른 아이콘 컨트롤
    List<SkillPageIconCtrl>[]                               _iconCtrlArr_LineNumber;
    /// <summary>
    /// Gap as a fraction of icon size. With a 100-unit icon the gap is 30, so each column and row
    /// step is 130.
    /// </summary>
    Vector2                                 _iconPositionGapRatio = new Vector2(0.3f, 0.3f); // X , Y
    // 스킬타입 에 따른 아이콘 컨트롤
    List<SkillPageIconCtrl>[]                               _iconCtrlArr_SkillType;
    // 줄 단계별 레벨선 컨트롤러
    SkillLevelLineCtrl[]                                    _levelLineCtrlArr;
    /// <summary>
    /// Parallel to _levelLineCtrlArr: index i holds the number and gauge line of unlock row i,
    /// which Reflesh updates in place.
    /// </summary>
    SkillLevelNumberCtrl[]                                  _levelNumberCtrlArr;

    void Init() {
        SyncSkillAllOpenButton();
        _skillInfoMiniPopupCtrl = _skillInfoMiniPopup.GetComponent<SkillInfoMiniPopupCtrl>();
        _skillInfoMiniPopupCtrl.Init();
        // One list per unlock row; an icon goes into the row whose open level equals its own.
        _iconCtrlArr_LineNumber = new List<SkillPageIconCtrl>[DataMgr.Instance.GetSkillOpenLevelListCount()];
        for (int i = 0; i < _iconCtrlArr_LineNumber.Length; i++)
            _iconCtrlArr_LineNumber[i] = new List<SkillPageIconCtrl>();

        // Sized for five skill types; every k up to GetSkillInfoDataLength indexes it, so that
        // count must stay within five.
        _iconCtrlArr_SkillType = new List<SkillPageIconCtrl>[5];
        for (int i = 0; i < _iconCtrlArr_SkillType.Length; i++)
            _iconCtrlArr_SkillType[i] = new List<SkillPageIconCtrl>();

        _skillIconRectTransForm = _skillIconPrefab.GetComponent<RectTransform>();

        _skillIconRect.x = _skillIconRectTransForm.rect.width;
        _skillIconRect.y = _skillIconRectTransForm.rect.height;

        // 콘텐츠 사이즈 조절
        _contentRectTransform = _content.GetComponent<RectTransform>();
        // Height is N icon heights plus N+1 gaps for N unlock rows. For N = 4 and a 100-unit icon
        // that is 400 + 30*5 = 550. A width delta of 0 keeps the anchored width.
        _contentRectTransform.sizeDelta = new Vector2(0, _skillIconRect.y * DataMgr.Instance.GetSkillOpenLevelListCount() + _skillIconRect.y * _iconPositionGapRatio.y * (DataMgr.Instance.GetSkillOpenLevelListCount() + 1));
        _viewportRectTransform = _viewport.GetComponent<RectTransform>();
        // The starting y offset is content height minus viewport height, e.g. 550 - 400 = 150.
        _contentRectTransform.anchoredPosition3D = new Vector3(0, _contentRectTransform.sizeDelta.y - _viewportRectTransform.rect.height, 0);

        // Three columns around x 0. startX + gapX lands on 0, startX + 2*gapX one step right, and
        // startX itself one step left. With a 100-unit icon these are -130, 0 and 130.
        float startX = -(_skillIconRect.x + _skillIconRect.x * _iconPositionGapRatio.x);
        float gapX = _skillIconRect.x + _skillIconRect.x * _iconPositionGapRatio.x;
        float gapY = _skillIconRect.y + _skillIconRect.y * _iconPositionGapRatio.y;
        // Rows begin one gap above zero and climb by gapY, so row i sits at startY + gapY*i.
        float startY = _skillIconRect.y * _iconPositionGapRatio.y;

        // Created only while null; the loop below fills every slot, one per unlock row.
        if (_levelLineCtrlArr == null) {
            _levelLineCtrlArr = new SkillLevelLineCtrl[DataMgr.Instance.GetSkillOpenLevelListCount()];
        }
        if (_levelNumberCtrlArr == null) {
            _levelNumberCtrlArr = new SkillLevelNumberCtrl[DataMgr.Instance.GetSkillOpenLevelListCount()];
        }

        // 해금 레벨표기 
        for (int i = 0; i < DataMgr.Instance.GetSkillOpenLevelListCount(); i++) {
            // 단계별 레벨 숫자 표기
            GameObject levelNumberObj = Instantiate(_skillOpenLevelNumberPrfab, _content.transform);
            RectTransform levelNumberRectTransform = levelNumberObj.GetComponent<RectTransform>();
            SkillLevelNumberCtrl skillLevelNumberCtrl = levelNumberObj.GetComponent<SkillLevelNumberCtrl>();
            _levelNumberCtrlArr[i] = skillLevelNumberCtrl;

            // The number sits 35 units in from the content's left edge. Its y starts at minus half
            // the content height, then adds the first gap, half the scaled icon height and gapY
            // per row, which lines it up with row i.
            levelNumberRectTransform.anchoredPosition3D = new Vector3(_contentRectTransform.rect.width * -0.5f + 35f, _contentRectTransform.sizeDelta.y * -0.5f + startY + _skillIconRect.y * _skillIconRectTransForm.localScale.y * 0.5f + gapY * i, 0f);
            // 표시되는 레벨 변경
            MyNumber numberCtrl = levelNumberObj.GetComponent<MyNumber>();
            // The displayed level is the stored open level plus one.
            numberCtrl.SetNumber(DataMgr.Instance.GetSkillOpenLevel(i) + 1, 0);

            // 레벨선 표기 인스턴스
            GameObject levelLineObj = Instantiate(_skillOpenLevelLinePrefab, _content.transform);
            RectTransform levelLineRectTransform = levelLineObj.GetComponent<RectTransform>();
            SkillLevelLineCtrl levelLineCtrl = levelLineObj.GetComponent<SkillLevelLineCtrl>();
            // Each line spans the gap between two numbers, minus the number's height and a 10-unit
            // margin; the first row's line is half that length.
            _levelLineCtrlArr[i] = levelLineCtrl;

            // 레벨선 크기
            if (i == 0)
                levelLineRectTransform.sizeDelta = new Vector2(levelLineRectTransform.rect.width, (gapY - levelNumberRectTransform.rect.height - 10) * 0.5f);
            else
                levelLineRectTransform.sizeDelta = new Vector2(levelLineRectTransform.rect.width, gapY - levelNumberRectTransform.rect.height - 10f);

            // The line sits 17 units left of the number and starts 5 units below its lower edge.
            levelLineRectTransform.anchoredPosition3D = new Vector3(levelNumberRectTransform.anchoredPosition3D.x - 17f, levelNumberRectTransform.anchoredPosition3D.y - levelNumberRectTransform.rect.height * 0.5f - 5, 0f);

            // 레벨에 따른 값 변경
            if (DataMgr.Instance.GetSkillOpenLevel(i) <= DataMgr.Instance.GetLastClearLevel() || DataMgr.Instance.GetAllSkillOpen()) {
                // A row counts as unlocked when its open level is cleared or all skills are open.
                // It gets a full gauge and a lit number, plus the key image when everything is
                // open.
                levelLineCtrl.SetGaugeFillRatio(1f);
                skillLevelNumberCtrl.SetActiveLevelOnImage(true);
                if (DataMgr.Instance.GetAllSkillOpen())
                    skillLevelNumberCtrl.SetActiveSkillOpenKeyImage(true);
            }
            else {
                // In this branch the row's open level is above the last clear level, so row 0
                // always fills from level 0 up to its open level. A later row fills only once the
                // row before it is cleared, measured from the level after that row's open level;
                // otherwise it stays empty.
                if (i == 0) {
                    if (DataMgr.Instance.GetSkillOpenLevel(i) > DataMgr.Instance.GetLastClearLevel())
                        levelLineCtrl.SetGaugeFillRatio(GetOpenLevelGaugeRatio(0, DataMgr.Instance.GetSkillOpenLevel(i)));
                }
                else {
                    if (DataMgr.Instance.GetSkillOpenLevel(i - 1) <= DataMgr.Instance.GetLastClearLevel())
                        levelLineCtrl.SetGaugeFillRatio(GetOpenLevelGaugeRatio(DataMgr.Instance.GetSkillOpenLevel(i - 1) + 1, DataMgr.Instance.GetSkillOpenLevel(i)));
                    else
                        levelLineCtrl.SetGaugeFillRatio(0f);
                }
                // Locked rows show their number without the lit image.
                skillLevelNumberCtrl.SetActiveLevelOnImage(false);
            }
        }

        // 아이콘 배치
        // Y에 따른 스킬 배치 ( 위치표 : n(n=0) ... n k(k=1) ... n k k(k=2) ... )
        int[] lineSelectIconAddCutMax = new int[DataMgr.Instance.GetSkillInfoDataLength()];
        // All select icons of one skill type share a column, chosen the first time that type needs
        // one. CutIdx starts at 2 and advances, so successive types get columns 2, 0, 1, 2, and so
        // on: right, left, centre with the x values above.
        int CutMax = 3;
        int CutIdx = CutMax - 1;

        for (int k = 0; k < DataMgr.Instance.GetSkillInfoDataLength(); k++) {
            // -1 marks that type k has no select column yet.
            lineSelectIconAddCutMax[k] = -1;
            for (int i = 0; i < DataMgr.Instance.GetSkillInfoDataLenthWithSkillType(k); i++) {
                int sklLevel = DataMgr.Instance.GetSkillOpenLevel(k, i);

                // Entries with a negative open level get no icon.
                if (sklLevel > -1) {
                    Vector2 iconPos = new Vector2(startX, startY);
                    SkillPageIconCtrl.SKillIconType skillIconType = SkillPageIconCtrl.SKillIconType.AutoOpen;

                    // The open level has to match an entry in the unlock list, because the row
                    // index comes from that match.
                    int iconLineNum = GetIconLineNumber(sklLevel);

                    // y comes from the row. The first entry of a type (i == 0), or any entry at a
                    // level where DataMgr reports a single skill, becomes an auto-open icon in the
                    // centre column; every other entry becomes a select icon in its type's column.
                    iconPos.y += gapY * iconLineNum;
                    // 한개만 선택할 수 있을때
                    if (DataMgr.Instance.IsOnlyOneSkillInClearLevel((InGameMgr.SkillType)k, sklLevel) || i == 0)
                        iconPos.x += gapX;
                    else {
                        // 1개 이상 선택 가능할때
                        if (lineSelectIconAddCutMax[k] == -1) {
                            lineSelectIconAddCutMax[k] = CutIdx % CutMax;
                            CutIdx++;
                        }
                        iconPos.x += gapX * lineSelectIconAddCutMax[k];
                        skillIconType = SkillPageIconCtrl.SKillIconType.Select;
                    }

                    // 스킬아이콘 인스턴스
                    GameObject skillIconObj = Instantiate(_skillIconPrefab, _content.transform);
                    RectTransform skillIconRectTransform = skillIconObj.GetComponent<RectTransform>();
                    skillIconRectTransform.anchoredPosition3D = new Vector3(iconPos.x, iconPos.y);
                    SkillPageIconCtrl skillPageIconCtrl = skillIconObj.GetComponent<SkillPageIconCtrl>();
                    // InitIconType sets the sprites and runs the icon's own Reflesh, so its lock
                    // and toggle state match DataMgr before the page hooks its callbacks.
                    skillPageIconCtrl.InitIconType(skillIconType, k, i, sklLevel);
                    skillPageIconCtrl.AddNoticeClickSkillInfoButton(NoticeClickSkillInfoButton);
                    skillPageIconCtrl.AddNoticeChangeSelectInfo(NoticeChangeIconSelectInfo);
                    // Filed twice: the row table serves the rival unchecking in
                    // NoticeChangeIconSelectInfo, and the type table serves numbering in
                    // UpdateSkillIconLevel.
                    _iconCtrlArr_LineNumber[iconLineNum].Add(skillPageIconCtrl);
                    _iconCtrlArr_SkillType[k].Add(skillPageIconCtrl);
                }
            }
            // Numbering runs only after all of this type's icons exist, because each number
            // depends on the icons before it in the list.
            UpdateSkillIconLevel(k, false);
        }
        // Marks the page as built; Reflesh does nothing before this.
        isInit = true;
    }

    bool isInit = false;
    /// <summary>
    /// Re-reads DataMgr after changes without rebuilding anything. It passes reflesh=true so each
    /// icon also re-runs its own Reflesh, then applies Init's row gauge rules to the stored line
    /// and number controllers.
    /// </summary>
    public void Reflesh() {
        if(isInit) {
            SyncSkillAllOpenButton();

            for (int j = 0; j < DataMgr.Instance.GetSkillInfoDataLength(); j++)
                UpdateSkillIconLevel(j, true);

            // 줄 진행 게이지바
            for (int i = 0; i < DataMgr.Instance.GetSkillOpenLevelListCount(); i++) {
                // Same row rules as in Init: a row is full when its open level is cleared or
                // everything is open, and locked rows get a partial or empty gauge.
                if (DataMgr.Instance.GetSkillOpenLevel(i) <= DataMgr.Instance.GetLastClearLevel() || DataMgr.Instance.GetAllSkillOpen()) {
                    _levelLineCtrlArr[i].SetGaugeFillRatio(1f);
                    _levelNumberCtrlArr[i].SetActiveLevelOnImage(true);
                    if (DataMgr.Instance.GetAllSkillOpen())
                        _levelNumberCtrlArr[i].SetActiveSkillOpenKeyImage(true);
                }
                else {
                    if (i == 0) {
                        if (DataMgr.Instance.GetSkillOpenLevel(i) > DataMgr.Instance.GetLastClearLevel())
                            _levelLineCtrlArr[i].SetGaugeFillRatio(GetOpenLevelGaugeRatio(0, DataMgr.Instance.GetSkillOpenLevel(i)));
                    }
                    else {
                        if (DataMgr.Instance.GetSkillOpenLevel(i - 1) <= DataMgr.Instance.GetLastClearLevel())
                            _levelLineCtrlArr[i].SetGaugeFillRatio(GetOpenLevelGaugeRatio(DataMgr.Instance.GetSkillOpenLevel(i - 1) + 1, DataMgr.Instance.GetSkillOpenLevel(i)));
                        else
                            _levelLineCtrlArr[i].SetGaugeFillRatio(0f);
                    }
                    _levelNumberCtrlArr[i].SetActiveLevelOnImage(false);
                }
            }
        }
    }

    // 스킬 타입별로 아이콘 레벨 (보유한 +레벨) 업데이트
    // reflesh : 오픈 조건등 다 변경된 후 아이콘 리플레시 할때 / false => 값 변경 될때
    void UpdateSkillIconLevel(int skillIdx, bool reflesh = false) {
        // Numbers one type's icons in creation order. Auto-open icons, and select icons that are
        // open and checked, take consecutive order numbers 1, 2, 3 and so on. Every other select
        // icon shows the next skill level with a multiplier of 1. For example, auto, checked and
        // unchecked icons get 1, 2 and nextSkillLevel.
        int nextSkillOpenOrderLevel = 1;
        int nextSkillLevel = 1 + DataMgr.Instance.GetSkillLevel((InGameMgr.SkillType)skillIdx);
        // A skill level of -1 would give 0, so it is raised to 1, the same result as level 0.
        if (nextSkillLevel == 0) nextSkillLevel = 1;
        int notYetOpenSkillCount = 1;

        for (int i = 0; i < _iconCtrlArr_SkillType[skillIdx].Count; i++) {
            SkillPageIconCtrl skillPageIconCtrl = _iconCtrlArr_SkillType[skillIdx][i];
            if (reflesh)
                skillPageIconCtrl.Reflesh();

            // 자동오픈 아이콘
            if (skillPageIconCtrl.GetSkillIconType() == SkillPageIconCtrl.SKillIconType.AutoOpen) {
                skillPageIconCtrl.SetLevelNumber(nextSkillOpenOrderLevel);
                nextSkillOpenOrderLevel++;
            }
            // 선택 아이콘 스킬레벨에 따른 아이콘 변경
            else {
                // 개방가능한 아이콘
                if (skillPageIconCtrl.GetOpenLevel() <= DataMgr.Instance.GetLastClearLevel() || DataMgr.Instance.GetAllSkillOpen()) {
                    // A checked, open select icon joins the consecutive order count; an unchecked
                    // one shows the next skill level instead.
                    if (skillPageIconCtrl.GetToggleON()) {
                        skillPageIconCtrl.SetLevelNumber(nextSkillOpenOrderLevel);
                        nextSkillOpenOrderLevel++;
                    }
                    else
                        skillPageIconCtrl.SetLevelNumber(nextSkillLevel, 1);
                }
                // 개방불가능한 아이콘
                else {
                    skillPageIconCtrl.SetLevelNumber(nextSkillLevel, 1);
                    notYetOpenSkillCount++;
                }
            }
        }
    }

    /// <summary>
    /// Only hides the popup; passing true changes nothing.
    /// </summary>
    public void SetActivePopup(bool active) {
        if(!active) _skillInfoMiniPopup.SetActive(false);
    }

    // 두 레벨 사이의 게이지 충전 비율 반환
    float GetOpenLevelGaugeRatio(int startLevel, int endLevel) {
        // Levels are weighted by their level-up exp. The total covers startLevel to endLevel
        // inclusive. The gained part covers cleared levels, plus current exp when endLevel isn't
        // reached. E.g. levels 3 to 5 at 100 exp each, last clear 3 and 40 exp gives (100 + 40) /
        // 300 ≈ 0.47.
        float ratio = 0f;
        float totalValue = 0f;
        float getValue = 0f;

        for (int i = startLevel; i <= endLevel; i++) {
            totalValue += DataMgr.Instance.GetLevelUpExpWithLevel(i);

            if (DataMgr.Instance.GetLastClearLevel() >= i)
                getValue += DataMgr.Instance.GetLevelUpExpWithLevel(i);
        }

        if (DataMgr.Instance.GetLastClearLevel() < endLevel)
            getValue += DataMgr.Instance.GetPCExp();

        ratio = (float)getValue / (float)totalValue;
        return ratio;
    }

    // 스킬 아이콘의 행 번호 반환
    int GetIconLineNumber(int openLevel) {
        // Linear search of the unlock list; the first match wins, and -1 comes back when nothing
        // matches.
        for (int i = 0; i < DataMgr.Instance.GetSkillOpenLevelListCount(); i++) {
            if (openLevel == DataMgr.Instance.GetSkillOpenLevel(i))
                return i;
        }
        return -1;
    }

    // 체크박스를 통해 바꿔야할 아이콘의 위치의 인포팝업을 띄우고 레벨선택을 변경하는 함수
    void SetActiveInfoPopup(int skillIdx, Vector3 iconPosition, bool isNormalInfo, int level = -1) {

        // With an explicit level, the popup describes that level; with -1 it uses the player's
        // current level for this type. In both cases the number shown is the level plus one.
        if(level != -1) {
            _skillInfoMiniPopupCtrl.SetLevelNumber(level + 1);
            _skillInfoMiniPopupCtrl.SetString(skillIdx, level, isNormalInfo);
        } else {
            _skillInfoMiniPopupCtrl.SetLevelNumber(DataMgr.Instance.GetSkillLevel((InGameMgr.SkillType)skillIdx) + 1);
            _skillInfoMiniPopupCtrl.SetString(skillIdx, DataMgr.Instance.GetSkillLevel((InGameMgr.SkillType)skillIdx), isNormalInfo);
        }

        // 팝업위치 정하기
        _beforeContentY = _contentRectTransform.anchoredPosition3D.y;
        // Converts the icon's content position to popup space. It subtracts the content height,
        // then adds the current scroll offset, half the viewport height and one icon height. The
        // result is capped at half the viewport height.
        float popupPosY = iconPosition.y - _contentRectTransform.rect.height + _contentRectTransform.anchoredPosition3D.y + _viewportRectTransform.rect.height * 0.5f + _skillIconRect.y;

        if (popupPosY > _viewportRectTransform.rect.height * 0.5f)
            popupPosY  = _viewportRectTransform.rect.height * 0.5f;


        _skillInfoMiniPopupCtrl.SetPosition(iconPosition.x, popupPosY);
        _skillInfoMiniPopupCtrl.SetActivePopup(true);
    }

    // 인포버튼을 각 스킬 아이콘에서 클릭했을때 불리우는 함수
    public void NoticeClickSkillInfoButton(int skillIdx, int level, Vector3 position) {
        // Info-button path: normal info for the level the icon reports.
        SetActiveInfoPopup(skillIdx, position, true, level);
    }

    // 체크박스를 통해 각 스킬 아이콘에서 클릭했을때 불리우는 함수
    public void NoticeChangeIconSelectInfo(int skillIdx, int openLevel, bool isOn) {
        // Checking an icon unchecks and renumbers every rival select icon of another type in the
        // same row. It opens the popup at this type's icon and hides the row's arrows, since the
        // row now has a choice.
        if (isOn) {
            int iconListIdx = GetIconLineNumber(openLevel);

            for (int i = 0; i < _iconCtrlArr_LineNumber[iconListIdx].Count; i++) {
                SkillPageIconCtrl tempSkillPageCtrl = _iconCtrlArr_LineNumber[iconListIdx][i];

                if (tempSkillPageCtrl.GetSkillIconType() == SkillPageIconCtrl.SKillIconType.Select) {
                    if (tempSkillPageCtrl.GetSkillTypeIdx() != skillIdx) {
                        tempSkillPageCtrl.SetSelect(false);
                        UpdateSkillIconLevel(tempSkillPageCtrl.GetSkillTypeIdx(), false);
                    }
                    else
                        SetActiveInfoPopup(skillIdx, tempSkillPageCtrl.GetPosition(), false);
                    // Arrows go off for every select icon in the row, including the one just
                    // checked.
                    tempSkillPageCtrl.SetSelectArrowActive(false);
                }
            }
            SoundMgr.Instance.PlayFX(3, 1f);
        } else {
            // 선택가능 각 스킬 팝업 체크박스 앞의 화살표를 모두 나타냄
            if (DataMgr.Instance.SelectedSkillInOpenLevel(openLevel) == InGameMgr.SkillType.EndIdx) {
                SoundMgr.Instance.PlayFX(SoundInfo.SFX.BUTTON, 1f);
                int iconListIdx = GetIconLineNumber(openLevel);
                for (int i = 0; i < _iconCtrlArr_LineNumber[iconListIdx].Count; i++) {
                    SkillPageIconCtrl tempSkillPageCtrl = _iconCtrlArr_LineNumber[iconListIdx][i];
                    if (tempSkillPageCtrl.GetSkillTypeIdx() == skillIdx)
                        SetActiveInfoPopup(skillIdx, tempSkillPageCtrl.GetPosition(), false);
                    if (tempSkillPageCtrl.GetSkillIconType() == SkillPageIconCtrl.SKillIconType.Select)
                        tempSkillPageCtrl.SetSelectArrowActive(true);
                }
            }
        }
        // This type is renumbered in every case, because its checked state just changed.
        UpdateSkillIconLevel(skillIdx, false);
    }
}
