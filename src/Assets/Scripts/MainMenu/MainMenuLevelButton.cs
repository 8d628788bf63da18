/*
 * Drives one level-select button in a horizontally scrolling main-menu list. It shows the level
 * number, lock state, stars and best arrow and time records read from DataMgr, and scales and
 * fades itself by its distance from the scroll panel's center. A level is assigned through Reset
 * or SetLevelNumber, which raise _reset and call ResetInfo; if Awake has not yet cached
 * components, Update keeps retrying that refresh each frame. Update also adds the panel's x offset
 * to the button's own x and feeds it to UpdateScreenPosEffect. SetScrollPanel must be called
 * before the per-frame effect, GetPositionInScreen and clicks do anything.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuLevelButton : ButtonInScrollArea {

	/// <summary>
	/// Set only at the end of Awake; ResetInfo does nothing while it is false, so the cached
	/// components it uses are never null.
	/// </summary>
	bool _init;
	/// <summary>
	/// Pending-refresh flag; cleared only by a ResetInfo call that actually ran, so a refresh
	/// requested before Awake is picked up by Update.
	/// </summary>
	bool _reset;
	/// <summary>
	/// Makes the off-center reset in UpdateScreenPosEffect run once per exit from the center band
	/// instead of every frame.
	/// </summary>
	bool _outCenter;
    /// <summary>
    /// Zero-based level index; the on-screen number is this plus one.
    /// </summary>
    int _levelNumber;

	public GameObject _numberObject;
    MyNumber _numberManager;
    RectTransform _rectRT;

    LevelButtonScrollPanel _scrollPanelCtl;

    public GameObject _recordObject;
    RectTransform _recordObjectRectRT;
    Vector3 _recordObjectStartPos;
    Vector3 _recordObjectStartScale;

    public Image _arrowRecordNew;
    public GameObject _arrowRecordNumber;
    MyNumber _arrowRecordNumberMgr;
    public GameObject _arrowMaxNumber;
    MyNumber _arrowMaxNumberMgr;

    public GameObject _arrowHardRecordNumber;
    MyNumber _arrowHardRecordNumberMgr;
    public GameObject _arrowHardMaxNumber;
    MyNumber _arrowHardMaxNumberMgr;

    public Image _timeRecordNew;
    public GameObject _timeRecordMinNumber;
    MyNumber _timeRecordMinNumberMgr;
    public GameObject _timeRecordSecNumber;
    MyNumber _timeRecordSecNumberMgr;

    public GameObject _timeHardRecordMinNumber;
    MyNumber _timeHardRecordMinNumberMgr;
    public GameObject _timeHardRecordSecNumber;
    MyNumber _timeHardRecordSecNumberMgr;

    public GameObject[] _starArr = new GameObject[3];
    public GameObject[] _hardStarArr = new GameObject[3];
    public GameObject[] _hardStarRibbonArr = new GameObject[3];
    public GameObject[] _hardStarSmallStarArr = new GameObject[3];
    /// <summary>
    /// Per hard-star slot: [0] star, [1] ribbon, [2] small star image, filled in Awake so all three
    /// parts can be tinted together.
    /// </summary>
    Image[][] _hardStarSubImageArr = new Image[3][];
    Color _hardStarEmptyColor;

    public GameObject _lockIcon;
    public GameObject _button;
	Image _buttonImg;

    public GameObject _headIconCtrl;
    IconListCtrl _headIconList;
    public GameObject _headIcon;
    Image _headIconImage;

    // Use this for initialization
    void Awake () {
		_numberManager = _numberObject.GetComponent<MyNumber>();
        _arrowRecordNumberMgr = _arrowRecordNumber.GetComponent<MyNumber>();
        _arrowMaxNumberMgr = _arrowMaxNumber.GetComponent<MyNumber>();

        _arrowHardRecordNumberMgr = _arrowHardRecordNumber.GetComponent<MyNumber>();
        _arrowHardMaxNumberMgr = _arrowHardMaxNumber.GetComponent<MyNumber>();

        _recordObjectRectRT = _recordObject.GetComponent<RectTransform>();
        // Start position and scale are captured once; the centered effect scales the record panel
        // between these and zero.
        _recordObjectStartPos = _recordObjectRectRT.anchoredPosition3D;
        _recordObjectStartScale = _recordObjectRectRT.localScale;

        _timeRecordMinNumberMgr = _timeRecordMinNumber.GetComponent<MyNumber>();
        _timeRecordSecNumberMgr = _timeRecordSecNumber.GetComponent<MyNumber>();

        _timeHardRecordMinNumberMgr = _timeHardRecordMinNumber.GetComponent<MyNumber>();
        _timeHardRecordSecNumberMgr = _timeHardRecordSecNumber.GetComponent<MyNumber>();

        for (int i = 0; i < 3; i++) {
            _hardStarSubImageArr[i] = new Image[3];
            _hardStarSubImageArr[i][0] = _hardStarArr[i].GetComponent<Image>();
            _hardStarSubImageArr[i][1] = _hardStarRibbonArr[i].GetComponent<Image>();
            _hardStarSubImageArr[i][2] = _hardStarSmallStarArr[i].GetComponent<Image>();
        }
        // Tint for hard-star slots that are shown but not earned on hard, see SetActiveHardStar.
        _hardStarEmptyColor = MyUtil.GetColorRGBA256(84f, 84f, 84f, 112f);

        _rectRT = GetComponent<RectTransform>();
        _buttonImg = _button.GetComponent<Image>();
        _headIconList = _headIconCtrl.GetComponent<IconListCtrl>();
        _headIconImage = _headIcon.GetComponent<Image>();

        _init = true;
    }

    // Use this for initialization
    void Start () {
	}

    /// <summary>
    /// The slot index from the scroll area is used directly as the level number.
    /// </summary>
    public override void Reset(int idx) {
        _buttonIdx = idx;
        SetLevelNumber(_buttonIdx);
    }

    /// <summary>
    /// The offset is treated as the button's screen x, the same input Update computes itself.
    /// </summary>
    public override void UpdatePositionFromScreenCenter(float offset) {
        UpdateScreenPosEffect(offset);
    }

    public enum PositionInScreen { Left, In, Right }

    void ResetInfo() {
		if (_init) {

            {
                // The head icon shows the mob type this stage introduces and is hidden when there
                // is none.
                int newMob = DataMgr.Instance.GetStageNewMobType(_levelNumber);
                if (newMob != (int)MobKind.MOB_NONE) {
                    _headIconCtrl.SetActive(true);
                    _headIconImage.sprite = _headIconList.GetIconSprite(newMob);
                } else {
                    _headIconCtrl.SetActive(false);
                }
            }

            // SetNumber is skipped when the displayed number already matches.
            if (_levelNumber+1 != _numberManager.GetNumber()) {
                _numberManager.SetNumber(_levelNumber+1);
            }

            // Hidden here; UpdateScreenPosEffect shows it only while the button is inside the
            // center band.
            _recordObject.SetActive(false);

            // Locked means more than one past the last cleared level: with last clear 4, level 5
            // is open and level 6 is locked with no stars.
            if (_levelNumber > DataMgr.Instance.GetLastClearLevel() + 1) {
                _lockIcon.SetActive(true);
                SetActiveStar(0);
                SetActiveHardStar(0, 0);
            } else {
                // Normal stars are read with difficulty -1; hard stars also get the easy count so
                // unearned slots can be shown greyed.
                SetActiveStar(DataMgr.Instance.GetStageStarCount(_levelNumber, -1));
                SetActiveHardStar(DataMgr.Instance.GetStageStarCount(_levelNumber, (int)DataMgr.DifficultyType.Hard), DataMgr.Instance.GetStageStarCount(_levelNumber, (int)DataMgr.DifficultyType.Easy));
                _lockIcon.SetActive(false);

                // The first uncleared level has no records yet, so every field shows zero.
                if (_levelNumber == (DataMgr.Instance.GetLastClearLevel() + 1)) {
                    _arrowRecordNumberMgr.SetNumber(0);
                    _arrowMaxNumberMgr.SetNumber(0);

                    _timeRecordMinNumberMgr.SetNumber(0);
                    _timeRecordSecNumberMgr.SetNumber(0);

                    _arrowHardRecordNumberMgr.SetNumber(0);
                    _arrowHardMaxNumberMgr.SetNumber(0);

                    _timeHardRecordMinNumberMgr.SetNumber(0);
                    _timeHardRecordSecNumberMgr.SetNumber(0);
                } else {
                    // EASY
                    if (DataMgr.Instance.GetUseArrow(_levelNumber, (int)DataMgr.DifficultyType.Easy) == 0) {
                        _arrowRecordNumberMgr.SetNumber(0);
                        _arrowMaxNumberMgr.SetNumber(0);

                        _timeRecordMinNumberMgr.SetNumber(0);
                        _timeRecordSecNumberMgr.SetNumber(0);
                    } else {
                        // Shows arrows left over: with max 10 and 7 used it reads 3 of 10.
                        _arrowRecordNumberMgr.SetNumber(DataMgr.Instance.GetMaxArrowCountInLevel(_levelNumber, (int)DataMgr.DifficultyType.Easy) - DataMgr.Instance.GetUseArrow(_levelNumber, (int)DataMgr.DifficultyType.Easy));
                        _arrowMaxNumberMgr.SetNumber(DataMgr.Instance.GetMaxArrowCountInLevel(_levelNumber, (int)DataMgr.DifficultyType.Easy));

                        float curTime = DataMgr.Instance.GetClearTime(_levelNumber, (int)DataMgr.DifficultyType.Easy);
                        // The cast applies before the division: 125.5 seconds gives min 2, sec
                        // 5.5, and hundredths (int)(550) % 100 = 50.
                        int min = (int)curTime / 60;
                        _timeRecordMinNumberMgr.SetNumber(min);

                        float sec = curTime % 60;
                        _timeRecordSecNumberMgr.SetNumber((int)sec, (int)(sec*100)%100);
                    }

                    // HARD
                    if (DataMgr.Instance.GetUseArrow(_levelNumber, (int)DataMgr.DifficultyType.Hard) == 0) {
                        _arrowHardRecordNumberMgr.SetNumber(0);
                        _arrowHardMaxNumberMgr.SetNumber(0);

                        _timeHardRecordMinNumberMgr.SetNumber(0);
                        _timeHardRecordSecNumberMgr.SetNumber(0);
                    } else {
                        _arrowHardRecordNumberMgr.SetNumber(DataMgr.Instance.GetMaxArrowCountInLevel(_levelNumber, (int)DataMgr.DifficultyType.Hard) - DataMgr.Instance.GetUseArrow(_levelNumber, (int)DataMgr.DifficultyType.Hard));
                        _arrowHardMaxNumberMgr.SetNumber(DataMgr.Instance.GetMaxArrowCountInLevel(_levelNumber, (int)DataMgr.DifficultyType.Hard));

                        float curHardTime = DataMgr.Instance.GetClearTime(_levelNumber, (int)DataMgr.DifficultyType.Hard);
                        int min = (int)curHardTime / 60;
                        _timeHardRecordMinNumberMgr.SetNumber(min);

                        float sec = curHardTime % 60;
                        _timeHardRecordSecNumberMgr.SetNumber((int)sec, (int)(sec * 100) % 100);
                    }
                }
            }

            // Only reached when _init is true, so a refresh requested too early stays pending.
            _reset = false;
        }
    }

	// Update is called once per frame
	void Update () {
		if (_reset) {
			ResetInfo();
		}

        if (_scrollPanelCtl != null) {
            // Screen x is the button's anchored x plus the scroll panel's current offset.
            float screenXPos = GetRectTrX() + _scrollPanelCtl.GetRectTr().anchoredPosition3D.x;
            UpdateScreenPosEffect(screenXPos);
        }
	}

    public void UpdateScreenPosEffect(float screenXPos) {
        // The center band spans half a button width either side of the panel's zero point.
        if (screenXPos >= -GetWidth() * 0.5f && screenXPos <= GetWidth() * 0.5f) {
            _outCenter = false;

            // Normalized distance from center: 0 at center, 1 at the band edge, e.g. x of a
            // quarter width gives 0.5 before MyUtil.GetSignPatternValue reshapes it.
            float scaleT = Mathf.Abs((screenXPos / (GetWidth()*0.5f)));
            scaleT = MyUtil.GetSignPatternValue(scaleT);

            // At scaleT 1 this gives alpha 0.3 and scale 1.0, the same values the else branch sets
            // outside the band; at center alpha is 1 and scale 1.3.
            _buttonImg.color = new Color(1, 1, 1, 1f - 0.7f * scaleT);

            float scaleV = 1f + (0.3f - 0.3f * scaleT);
            _rectRT.localScale = new Vector3(scaleV, scaleV, 1f);

            // clear level and cur level only...
            if (_levelNumber <= DataMgr.Instance.GetLastClearLevel()+1) {
                _recordObject.SetActive(true);
                _recordObjectRectRT.anchoredPosition3D = new Vector3(_recordObjectStartPos.x * (1f - scaleT), _recordObjectStartPos.y * (1f - scaleT), _recordObjectStartPos.z);
                _recordObjectRectRT.localScale = new Vector3(_recordObjectStartScale.x * (1f - scaleT), _recordObjectStartScale.y * (1f - scaleT), 1f);
            }
        } else {
            // Runs once on leaving the band; _outCenter is cleared again the next time the button
            // enters it.
            if (_outCenter == false) {
                _outCenter = true;

                _rectRT.localScale = new Vector3(1f, 1f, 1f);
                _recordObjectRectRT.anchoredPosition3D = new Vector3(0f, 0f, _recordObjectStartPos.z);
                _buttonImg.color = new Color(1f, 1f, 1f, 0.3f);

                // Locked levels are skipped because ResetInfo already hid their record panel.
                if (_levelNumber <= DataMgr.Instance.GetLastClearLevel()+1) {
                    _recordObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Slots below the hard count are full white, slots below only the easy count are shown in the
    /// empty tint, the rest are hidden; hard 1 and easy 3 gives one white star and two grey ones.
    /// </summary>
    public void SetActiveHardStar(int starCount, int easyStarCount) {
        for (int i = 0; i < _hardStarArr.Length; i++) {
            if (i < starCount) {
                _hardStarArr[i].SetActive(true);

                // full white
                for (int j = 0; j < 3; j++) {
                    _hardStarSubImageArr[i][j].color = Color.white;
                }
            } else if (i < easyStarCount) {
                _hardStarArr[i].SetActive(true);

                // empty color
                for (int j = 0; j < 3; j++) {
                    _hardStarSubImageArr[i][j].color = _hardStarEmptyColor;
                }
            } else {
                _hardStarArr[i].SetActive(false);

            }
        }
    }

    /// <summary>
    /// Shows the first starCount stars and hides the rest; 0 hides all, counts above the array
    /// length show all.
    /// </summary>
    public void SetActiveStar(int starCount) {
        for (int i = 0; i < _starArr.Length; i++) {
            if (i < starCount)
                _starArr[i].SetActive(true);
            else
                _starArr[i].SetActive(false);
        }
    }

    /// <summary>
    /// Left when the button's right edge is past the panel's left edge, Right when its left edge is
    /// past the panel's right edge; without a panel it always reports In.
    /// </summary>
    public MainMenuLevelButton.PositionInScreen GetPositionInScreen() {
        if (_scrollPanelCtl != null) {
            if ((GetRectTrX()+GetWidth()*0.5f) + _scrollPanelCtl.GetRectTr().anchoredPosition3D.x < _scrollPanelCtl.GetRectTr().rect.width * -0.5f) {
                return PositionInScreen.Left;
            }

            if ((GetRectTrX() - GetWidth() * 0.5f) + _scrollPanelCtl.GetRectTr().anchoredPosition3D.x > _scrollPanelCtl.GetRectTr().rect.width * 0.5f) {
                return PositionInScreen.Right;
            }
        }

        return PositionInScreen.In;
    }

    public float GetRectTrX() {
        return _rectRT.anchoredPosition3D.x;
    }

    public float GetWidth() {
        return _rectRT.rect.width;
    }

    /// <summary>
    /// z is always reset to 0.
    /// </summary>
    public void SetRectTrPos(float x, float y) {
        _rectRT.anchoredPosition3D = new Vector3(x, y, 0);
    }

    public void SetScrollPanel(LevelButtonScrollPanel scrollPanel) {
        _scrollPanelCtl = scrollPanel;
    }

    /// <summary>
    /// The flag is set before ResetInfo so that, if Awake has not run, Update performs the refresh
    /// later.
    /// </summary>
    public void SetLevelNumber(int number) {
        _reset = true;
        _levelNumber = number;
        ResetInfo();
    }

    public int GetLevelNumber() {
        return _levelNumber;
    }

    /// <summary>
    /// Clicks are ignored with no panel or while it is scrolling; the first click on a level
    /// focuses it, and a click on the already focused level starts the game with a new save type.
    /// </summary>
    public void OnClickButton() {
        if (_scrollPanelCtl != null && !_scrollPanelCtl.NowScrollMoving()) {
            SoundMgr.Instance.PlayFX(EFFECT.UI_BUTTON_CLICK);

            if (_scrollPanelCtl.GetFocusedLevel() == _levelNumber) {
                MainMenuMgr.instance.GoInGame(_levelNumber, false, ReplayDataMgr.SaveType.New);
            } else {
                _scrollPanelCtl.SetFocuseLevel(_levelNumber);
            }
        }
    }
}
