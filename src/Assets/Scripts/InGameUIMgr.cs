/*
 * Drives the in-game HUD (arrow, score and play-time readouts, skill and ability buttons) and the
 * menu, fail, continue, mode-end, success and review popups. Awake and Start cache components and
 * lay out the UI by game mode and saved settings. The first Update registers callbacks with
 * InGameMgr, which then pushes game-complete, game-over, number-refresh and skill-state events
 * back into this class. SetActivePopup opens or closes a popup by seeding animation infos. The
 * per-frame Update* methods advance those animations and, when one reaches its target, finish the
 * job: they unpause, hide objects or chain the next effect. Reward and interstitial ads go through
 * PluginMgr callbacks that pause the game, then show the pending popup or replay the pending
 * button action when the ad closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// One component on the UI canvas; Awake reads a CanvasScaler from this same object. Unity
/// lifecycle methods, UI button events and callbacks registered with InGameMgr, PluginMgr, StoreMgr
/// and the UIMovingCtrl/MyNumber helpers all enter through the members below, and share the popup
/// state fields.
/// </summary>
public class InGameUIMgr : MonoBehaviour
{
	/// <summary>
	/// Stays false until the first Update has registered the InGameMgr callbacks and filled the
	/// readouts; InitInfoText sets it, so that registration block runs exactly once.
	/// </summary>
	private bool _isInit;
	/// <summary>
	/// True while a popup or the menu buttons are animating or a button's delayed close is pending.
	/// The click handlers and the back key ignore input while it is set. The animation update
	/// methods and NoticeContinuePopupAniEnd clear it when an animation ends.
	/// </summary>
	private bool _waitButtonAnimation;
	/// <summary>
	/// The popup currently on screen, or None. The back key, WaitOffCurrentPopup, CheckReviewPopup
	/// and the fail-popup animation all branch on it, and closing a popup resets it to None at
	/// once, before the closing animation has finished.
	/// </summary>
	private InGamePopupType _popupType;
	private bool _appPause;

	/// <summary>
	/// The popups SetActivePopup can open. Fail_Dead, Fail_Arrow and ModeEnd all reuse the single
	/// _failPopup object and differ only in which child pieces they switch on.
	/// </summary>
	public enum InGamePopupType
	{
		None = 0,
		Menu,
		Fail_Dead,
		Fail_Arrow,
		Continue,
		ModeEnd,
		Success,
		Review
	}

	/// <summary>
	/// Records how the player left the continue popup. None is the cancel or countdown-expired
	/// path, and it makes NoticeContinuePopupAniEnd open the ModeEnd popup. Ads also triggers the
	/// info-text slide after the fail popup has closed.
	/// </summary>
	public enum ContinueGameType
	{
		None = 0,
		Ads,
		Gold
	}

	/// <summary>
	/// Names the button whose action was interrupted by an interstitial ad; NoticeInterstitialClose
	/// calls that button's handler again once the ad closes.
	/// </summary>
	public enum ExitInGameType
	{
		None = 0,
		ExitMenu,
		Restart,
		Next
	}

	/// <summary>
	/// Holds what GameComplete or GameOver was about to show while a reward ad plays, so that
	/// NoticeRewardAdClose can show it afterwards. showAd is set back to false only in
	/// InitContinuePopup here, so once an ad has run RunRewardAd keeps returning false and the
	/// stored popup is shown directly.
	/// </summary>
	private struct AfterRewardAdPopupInfo
	{
		public bool showAd;
		public bool isGameComplete;
		public DataMgr.ClearLevelNewRecordType newRecordType;
		public InGameMgr.GameOverType gameOverType;
		public bool rewarded;
	}

	/// <summary>
	/// Six buttons in a fixed order: 0 DetailedAngle, 1 Concentrate, 2 BentShot, and 3 to 5 the
	/// first three ability/item use buttons (filled in Awake). Index i is the key passed to
	/// DataMgr.GetSkillSelectSlot(i) in SyncSkillButtonSetting, so reordering changes which saved
	/// slot each button takes.
	/// </summary>
	private GameObject[] _skillButtonList = new GameObject[6];

	// 게이지 때문에 버튼 사이즈 조절이 가능하게 바뀌면서 수정함.
	private float _skillButtonBaseVOffet = 115.0f;
	/// <summary>
	/// Awake replaces both spacing defaults (the vertical one above and this one) with values
	/// measured from the authored layout. This value becomes the left center's x position and is
	/// then mirrored for the right center.
	/// </summary>
	private float _skillButtonCenterHOffset = 55.0f;

	// 일시정지 버튼
	private float _menuPopupButtonStartX = 350.0f;
	/// <summary>
	/// Menu buttons fly between this (350, 650) point and their recorded home positions. Reaching
	/// this point again, as the X target, is how UpdateMenuPopupButtonsAnimation recognises a
	/// close.
	/// </summary>
	private float _menuPopupButtonStartY = 650.0f;
	/// <summary>
	/// One duration is shared by the backdrop fade, the menu buttons, the fail, success and review
	/// popups, so their animations start and end together.
	/// </summary>
	private float _menuPopupButtonAniTime = 0.4f;
	/// <summary>
	/// The open pair (0.05 at 0.7) and the close pair (-0.1 at 0.3) are passed as the last two
	/// arguments of every popup open and close animation, giving openings and closings different
	/// easing.
	/// </summary>
	private float _menuPopupOpenElaR = 0.05f;
	private float _menuPopupOpenElaTiming = 0.7f;
	private float _menuPopupCloseElaR = -0.1f;
	private float _menuPopupCloseElaTiming = 0.3f;

	// 실패 화면
	private float _failPopupStartYPos = -1200.0f;

	// 성공 화면
	private int _successStarCount = 1;
	/// <summary>
	/// The success popup starts 1200 above its authored y, and the fail popup starts 1200 below it.
	/// On close each slides back to that start y, and the update methods tell a close from an open
	/// by comparing the animation's target with it.
	/// </summary>
	private float _successPopupStartYPos = 1200.0f;
	/// <summary>
	/// One ribbon per star, indexed by star number; they are only shown on Hard difficulty
	/// (StartSuccessPopupHeroRibbonAni).
	/// </summary>
	public GameObject[] _successPopupStarHeroRibbonArr = new GameObject[3];

	// 카메라
	public Camera _uiCamera = null;
	public GameObject _uiPanel = null;
	/// <summary>
	/// Its rect width and height serve as the UI-space size that every gold-coin effect position is
	/// computed against.
	/// </summary>
	private RectTransform _uiPanelRT = null;

	public GameObject _joystick = null;
	public GameObject _arrowJoystick = null;
	private ArrowJoystickCtrl _arrowJoystickCtrl = null;

	public GameObject _heroDifficultyIcon = null;

	public GameObject _arrowNumberBG = null;
	private Image _arrowNumberBGImg = null;
	public GameObject _arrowNumberProgressBG = null;
	public GameObject _arrowNumberProgress = null;
	private Image _arrowNumberProgressImg = null;
	public GameObject _arrowAddEffect = null;
	private ParticleSystem _arrowAddParticle = null;
	public GameObject _haveArrowNumber = null;
	private MyNumber _haveArrowNumberMgr = null;
	public GameObject _haveArrowNumberSlash = null;
	public GameObject _maxArrowNumber = null;
	private MyNumber _maxArrowNumberMgr = null;
	/// <summary>
	/// Last arrow count written to the HUD. RefreshUINumber only updates the number and plays the
	/// add effect when the live count differs from it.
	/// </summary>
	private int _currentCount = 0;
	public GameObject _playTimeObject = null;
	public GameObject _playTimeMinNumber = null;
	private MyNumber _playTimeMinNumberMgr = null;
	public GameObject _playTimeSecNumber = null;
	private MyNumber _playTimeSecNumberMgr = null;
	public GameObject _playTimeModeSlash = null;
	public GameObject _playTimeModeTimeLimitNumber = null;
	private MyNumber _playTimeModeTimeLimitNumberMgr = null;

	public GameObject _levelNumberBG = null;
	public GameObject _levelNumber = null;
	private MyNumber _levelNumberMgr = null;

	public GameObject _inGameModeScoreBG = null;
	public GameObject _inGameModeScoreNumber = null;
	private MyNumber _inGameModeScoreNumberMgr = null;

	public GameObject _restartQuickButton = null;
	public GameObject _rePlayIconBG = null;

	public GameObject _abilityNItemBufCenter = null;
	public GameObject _bufIconObject = null;
	// for Buf
	private AbilityNItemButtonCtrl[] _bufIconCtrl = null;
	public GameObject _skillButtonLeftCenter = null;
	private RectTransform _skillButtonLeftCenterRT = null;
	public GameObject _skillButtonRightCenter = null;
	private RectTransform _skillButtonRightCenterRT = null;
	public GameObject _skillButtonUnderCenter = null;
	private RectTransform _skillButtonUnderCenterRT = null;
	/// <summary>
	/// Parallel to _skillButtonList, caching each button's RectTransform so that
	/// SetSkillButtonPosition can place a button by index.
	/// </summary>
	private RectTransform[] _skillButtonRTList = null;
	/// <summary>
	/// Shared y of the left and right button centers, read once in Awake and reapplied whenever the
	/// centers' x is rescaled.
	/// </summary>
	private float _skillButtonCenterY = 0.0f;
	public GameObject[] _abilityNItemUseButton = null;
	private SkillButtonStateCtrl[] _abilityNItemUseButtonStateCtrl = null;
	public GameObject[] _abilityNItemIconObject = null;
	// for Defence AbilityNItem
	private AbilityNItemButtonCtrl[] _abilityNItemUseButtonCtrl = null;

	public GameObject _skillDetailedAngleButton = null;
	public GameObject _skillDetailedAngleGauge = null;
	public GameObject _skillDetailedAngleIcon = null;
	private Image _skillDetailedAngleIconImg = null;

	public GameObject _skillPenetrateButton = null;
	public GameObject _skillPenetrateGauge = null;
	public GameObject _skillPenetrateLevelNumber = null;
	public GameObject _skillPenetrateIcon = null;
	private Image _skillPenetrateIconImg = null;

	public GameObject _skillConcentrateButton = null;
	public GameObject _skillConcentrateGauge = null;
	public GameObject _skillConcentrateLevelNumber = null;
	private Image _skillConcentrateGaugeImage = null;
	public GameObject _skillConcentrateIcon = null;
	private Image _skillConcentrateIconImg = null;

	public GameObject _skillMultiShotButton = null;
	public GameObject _skillMultiShotGauge = null;
	public GameObject _skillMultiShotLevelNumber = null;
	public GameObject _skillMultiShotIcon = null;
	private Image _skillMultiShotIconImg = null;

	public GameObject _skillBentShotButton = null;
	public GameObject _skillBentShotShadow = null;
	public GameObject _skillBentShotLeft = null;
	public GameObject _skillBentShotRight = null;

	public GameObject _popupPanel = null;
	/// <summary>
	/// Authored alpha of the dark backdrop, captured in Start; every popup fades the backdrop from
	/// 0 up to this value and back down.
	/// </summary>
	private float _popupPanelAlpha = 0.0f;
	private MyUtil.ChangeValueWithTimeRatioInfo _popupPanelAniInfo;
	private Image _popupPanelImg = null;

	// Menu
	public GameObject _menuPopup = null;
	public GameObject _starArrowObject = null;
	public GameObject _starTimeObject = null;
	public GameObject _menuHaveArrowCount = null;
	private MyNumber _menuHaveArrowCountCtrl = null;
	public GameObject _menuMaxArrowCount = null;
	private MyNumber _menuMaxArrowCountCtrl = null;
	public GameObject _menuTimeLimitMin = null;
	private MyNumber _menuTimeLimitMinCtrl = null;
	public GameObject _menuTimeLimitSec = null;
	private MyNumber _menuTimeLimitSecCtrl = null;
	public GameObject _exitButton = null;
	/// <summary>
	/// Each menu button has a separate X and Y animation info so that it can travel diagonally from
	/// the corner point to its home position.
	/// </summary>
	private MyUtil.ChangeValueWithTimeRatioInfo _exitButtonMoveInfo;
	private MyUtil.ChangeValueWithTimeRatioInfo _exitButtonMoveYInfo;
	private RectTransform _exitRectTranform = null;
	/// <summary>
	/// Home position recorded in InitMenuPopup, before any animation moves the button; this is the
	/// open target and the close start.
	/// </summary>
	private float _exitButtonXpos = 0.0f;
	private float _exitButtonYpos = 0.0f;

	public GameObject _resumeButton = null;
	private MyUtil.ChangeValueWithTimeRatioInfo _resumeButtonMoveInfo;
	private MyUtil.ChangeValueWithTimeRatioInfo _resumeButtonMoveYInfo;
	private RectTransform _resumeRectTranform = null;
	private float _resumeButtonXpos = 0.0f;
	private float _resumeButtonYpos = 0.0f;

	public GameObject _restartButton = null;
	private MyUtil.ChangeValueWithTimeRatioInfo _restartButtonMoveInfo;
	private MyUtil.ChangeValueWithTimeRatioInfo _restartButtonMoveYInfo;
	private RectTransform _restartRectTranform = null;
	private float _restartButtonXpos = 0.0f;
	private float _restartButtonYpos = 0.0f;

	public GameObject _optionButton = null;
	private MyUtil.ChangeValueWithTimeRatioInfo _optionButtonMoveInfo;
	private MyUtil.ChangeValueWithTimeRatioInfo _optionButtonMoveYInfo;
	private RectTransform _optionRectTranform = null;
	private float _optionButtonXpos = 0.0f;
	private float _optionButtonYpos = 0.0f;

	public GameObject _optionSubPopup = null;
	private UIMovingCtrl _optionSubPopupMovingCtrl = null;

	public GameObject _skillButtonSettingPopup = null;
	private UIMovingCtrl _skillButtonSettingPopupCtrl = null;

	public GameObject _bgmOnImg = null;
	public GameObject _bgmOffImg = null;
	public GameObject _fxOnImg = null;
	public GameObject _fxOffImg = null;
	public GameObject _shadowOnImg = null;
	public GameObject _shadowOffImg = null;
	public GameObject _shadowOnText = null;
	public GameObject _shadowOffText = null;
	public GameObject _bloodRed = null;
	public GameObject _bloodBlack = null;

	public GameObject _joystickImage = null;
	public GameObject _joystickSensitivityObject = null;
	private Slider _joystickSensitivitySlider = null;
	public GameObject _joystickSensitivityNumber = null;
	private MyNumber _joystickSensitivityNumberCtrl = null;
	public GameObject _joystickSizeSliderObjet = null;
	private Slider _joystickSizeSlider = null;

	// Fail Popup
	private MyUtil.ChangeValueWithTimeRatioInfo _failPopupMoveInfo;
	public GameObject _failPopup = null;
	private RectTransform _failPopupRectTranform = null;
	/// <summary>
	/// Authored resting y of the fail popup, captured before anything moves it, and used as the
	/// open target.
	/// </summary>
	private float _failPopupYPos = 0.0f;
	public GameObject _failPopupDeadImg = null;
	public GameObject _failPopupZero = null;

	public GameObject _modeScore = null;
	public GameObject _modeScoreBG = null;
	private RectTransform _modeScoreBGRT = null;
	public GameObject _modeCurrentScoreNumber = null;
	private MyNumber _modeCurrentScoreNumberMgr = null;
	public GameObject _modeBestScoreNumber = null;
	private MyNumber _modeBestScoreNumberMgr = null;
	public GameObject _arrowFailContinueAddNumber = null;
	private MyNumber _arrowFailaddArrowNumberCtrl = null;
	public GameObject _defenceNextGrade = null;
	public GameObject _defenceNextGradeText = null;
	private Text _defenceNextGradeTextCtrl = null;
	public GameObject _defenceTipText = null;
	public GameObject _goldx2ModButton = null;
	/// <summary>
	/// Set from StartRewardAd's result so that a second tap cannot start another doubling ad.
	/// NoticeGoldX2AdClose clears it again if the ad closed without a reward.
	/// </summary>
	private bool _goldX2Complete = false;

	/// <summary>
	/// State for the defence-mode score count-up, new-best, medal and next-grade sequence driven by
	/// UpdateNewRecordEffect.
	/// </summary>
	private ModeRecordChangeInfo _modeRecordChangeInfo;
	private Animator _modeBestScoreAnimator = null;
	public GameObject _modeNewBestEffect = null;
	private ParticleSystem _modeNewBesetEffectParticle = null;
	public GameObject _defenceMedalObject = null;
	private ModeMedalCtrl _defenceMedalCtrl = null;

	// Fail + Ads
	public GameObject _rewardAdsButton = null;

	// Continue
	public GameObject _continueADButton = null;
	public GameObject _continueGoldButton = null;
	public GameObject _continueGoldNumber = null;
	private MyNumber _continueGoldNumberCtrl = null;

	// Success
	private MyUtil.ChangeValueWithTimeRatioInfo _successPopupMoveInfo;
	public GameObject _successPopup = null;
	private RectTransform _successPopupRectTranform = null;
	private float _successPopupYPos = 0.0f;

	public GameObject _successPopupNewArrowCountImg = null;
	public GameObject _successPopupNewTimeCountImg = null;
	public GameObject _successPopupHaveArrowNumber = null;
	public GameObject _successPopupMaxArrowNumber = null;
	private MyNumber _successPopupHaveArrowNumberMgr = null;
	private MyNumber _successPopupMaxArrowNumberMgr = null;
	public GameObject _successPopupTimeMinNumber = null;
	public GameObject _successPopupTimeSecNumber = null;
	private MyNumber _successPopupTimeMinNumberMgr = null;
	private MyNumber _successPopupTimeSecNumberMgr = null;
	/// <summary>
	/// Stored by GameComplete before the Success popup opens, and read there to choose which "new
	/// record" badges to show.
	/// </summary>
	private DataMgr.ClearLevelNewRecordType _successPopupNewRecordType;
	public GameObject _successPopupSunshine = null;
	public GameObject _successPopupStar_1 = null;
	public GameObject _successPopupStar_2 = null;
	public GameObject _successPopupStar_3 = null;
	private RectTransform[] _successPopupStarRT = null;
	private UIMovingCtrl[] _successPopupStarHeroRibbonCtrl = null;
	public GameObject _arrowCountStar_haveArrowNumber = null;
	public GameObject _arrowCountStar_maxArrowNumber = null;
	public GameObject _arrowCountStarCheck = null;
	public GameObject _timeLimitStarCheck = null;
	public GameObject _timeLimitStar_MinNumber = null;
	public GameObject _timeLimitStar_SecNumber = null;
	public GameObject _bestArrowHave = null;
	public GameObject _bestArrowMax = null;
	public GameObject _bestTimeMin = null;
	public GameObject _bestTimeSec = null;
	public GameObject _timeScoreNumber = null;
	public GameObject _arrowScoreNumber = null;
	public GameObject _bestTimeScoreNumber = null;
	public GameObject _bestArrowScoreNumber = null;
	private MyNumber _timeScoreNumberMgr = null;
	private MyNumber _arrowScoreNumberMgr = null;
	private MyNumber _bestTimeScoreNumberMgr = null;
	private MyNumber _bestArrowScoreNumberMgr = null;
	public GameObject _addArrowPlus = null;
	public GameObject _addArrowNumber = null;
	private MyNumber _addArrowNumberCtrl = null;
	public GameObject _nextButton = null;
	public GameObject _goldx2Button = null;

	// Gold UI
	public GameObject _goldCoinUI = null;
	private GoldCointUICtrl _goldCoinUICtrl = null;
	private UIMovingCtrl _goldCoinUIMovingCtrl = null;

	// LevelUP Info UI
	private MyUtil.ChangeValueWithTimeRatioInfo _playerLevelEffectInfo;
	/// <summary>
	/// False while the success or level bar effects are still running. SetClearEffectDone sets it
	/// and pays out star gold once. Next, Gold x2 and the continue buttons on the Success popup
	/// wait for it.
	/// </summary>
	private bool _clearEffectDone = false;
	public GameObject _playerLevelInfo = null;
	private RectTransform _playerLevelInfoTransform = null;
	private float _playerLevelInfoYPos = 0.0f;
	public GameObject _playerExpBar = null;
	private Image _playerExpBarImage = null;
	public GameObject _playerIconCursir = null;
	private RectTransform _playerIconCursirRT = null;
	/// <summary>
	/// Left end of the level bar in panel x. _playerIconRunLength is the distance from it to the
	/// end-point marker, so the cursor sits at first x plus an offset in the range 0 to run length.
	/// </summary>
	private float _playerIconCursirFirstX = 0.0f;
	private float _playerIconRunLength = 0.0f;
	public GameObject _playerIconEndPoint = null;
	private RectTransform _playerIconEndPosintRT = null;
	public GameObject _skillOpenIconBG = null;
	private Image _skillOpenIconBGImage = null;
	public GameObject _skillOpenIcon = null;
	private Image _skillOpenIconImage = null;
	public GameObject _skillLevelUpIcon = null;
	public GameObject _skillOpenLevelPoint = null;
	private RectTransform _skillOpenLevelPointRT = null;
	public GameObject _playerLevelUpEffect = null;
	public GameObject _skillNewSelectSkillNoti = null;
	public GameObject _skillOpenCanvas = null;
	public GameObject _skillOpenEffect = null;
	public GameObject _skillIconBG = null;
	private Image _skillIconBGImg = null;
	public GameObject _skillIconObject = null;
	private Image _skillIconImg = null;
	public GameObject _skillIconArrPrefab = null;
	private SkillIconSpriteList _skillIconSpriteListCtrl = null;

	// Review Popup
	private MyUtil.ChangeValueWithTimeRatioInfo _reviewPopupMoveInfo;
	public GameObject _reviewPopup = null;
	private ReviewPopupCtrl _reviewPopupCtrl = null;
	private RectTransform _reviewPopupRT = null;

	// Continue Popup
	public GameObject _continuePopup = null;
	private UIMovingCtrl _continuePopupMovingCtrl = null;
	public GameObject _continuePopupCountObject = null;
	private MyNumber _continuePopupCountNumber = null;
	/// <summary>
	/// Set by the continue, reward-ad and cancel handlers before the popup closes, and read once
	/// the close animation finishes.
	/// </summary>
	private ContinueGameType _selectContinue;
	public GameObject _continuePopupAdsInfoText = null;
	private UIMovingCtrl _continuePopupAdsInfoTextCtrl = null;

	// Show Number

	StringBuilder _uiTextBuilder = new StringBuilder();

	/// <summary>
	/// See AfterRewardAdPopupInfo; reset in InitContinuePopup and filled by StartRewardAd,
	/// GameComplete, GameOver and NoticeAdRewarded.
	/// </summary>
	private AfterRewardAdPopupInfo _afterRewardAdPopupInfo;

	public GameObject _storeCanvas = null;

	/// <summary>
	/// Set only when CheckFullScreenAds actually shows an ad, and consumed by
	/// NoticeInterstitialClose.
	/// </summary>
	private ExitInGameType _afterInterstitialPopupButtonType = ExitInGameType.None;

	public GameObject _fpsObject = null;

	/// <summary>
	/// Runs before Start; caches the components and computes layout values that Start's setup calls
	/// (SyncSkillButtonSetting and the popup inits) rely on.
	/// </summary>
	void Awake()
	{
		CanvasScaler canvasScaler = GetComponent<CanvasScaler>();

		// Compares the reference aspect (height over width) with the device aspect. For example, a
		// 720x1280 reference gives about 1.78, and a 1080x2340 device gives about 2.17.
		float checkScaleRatio = canvasScaler.referenceResolution.y / canvasScaler.referenceResolution.x;
		float deviceWidth = Screen.width;
		float deviceHeight = Screen.height;
		float deviceScaleRatio = deviceHeight / deviceWidth;

		// A taller device (2.17 against 1.78) leans the scaler mostly to width, and a wider device
		// matches height fully. An exactly equal aspect keeps the scaler's authored value.
		if (deviceScaleRatio > checkScaleRatio)	// 홀쭉이 기기.
		{
			canvasScaler.matchWidthOrHeight = 0.25f;
		}
		else if (deviceScaleRatio < checkScaleRatio) // 뚱뚱한 기기
		{
			canvasScaler.matchWidthOrHeight = 1.0f;
		}
		_uiPanelRT = _uiPanel.GetComponent<RectTransform>();
		// On that device class the panel gets the extra height as its sizeDelta and is shifted up
		// by half of it, and the play-time readout is moved down by the full offset.
		if (MyUtil.IsIphoneX())
		{
			RectTransform tempRT = _uiPanel.GetComponent<RectTransform>();
			tempRT.sizeDelta = new Vector2(0.0f, MyUtil._iPhoneXOffsetY);
			tempRT.anchoredPosition3D = new Vector3(tempRT.anchoredPosition3D.x, tempRT.anchoredPosition3D.y + MyUtil._iPhoneXOffsetY * 0.5f, tempRT.anchoredPosition3D.z);

			RectTransform playTimeTempRT = _playTimeObject.GetComponent<RectTransform>();
			playTimeTempRT.anchoredPosition3D = new Vector3(playTimeTempRT.anchoredPosition3D.x, playTimeTempRT.anchoredPosition3D.y - MyUtil._iPhoneXOffsetY, playTimeTempRT.anchoredPosition3D.z);
		}

		_arrowAddParticle = _arrowAddEffect.GetComponent<ParticleSystem>();
		_goldCoinUICtrl = _goldCoinUI.GetComponent<GoldCointUICtrl>();
		_goldCoinUIMovingCtrl = _goldCoinUI.GetComponent<UIMovingCtrl>();
		// Whenever the gold panel finishes a move, NoticeGoldUIMoving hides it if it has returned
		// to position 0.
		_goldCoinUIMovingCtrl.AddNoticeMovingEnd(NoticeGoldUIMoving);

		_modeScoreBGRT = _modeScoreBG.GetComponent<RectTransform>();

		_successPopupStarRT = new RectTransform[3];
		_successPopupStarRT[0] = _successPopupStar_1.GetComponent<RectTransform>();
		_successPopupStarRT[1] = _successPopupStar_2.GetComponent<RectTransform>();
		_successPopupStarRT[2] = _successPopupStar_3.GetComponent<RectTransform>();

		_skillButtonLeftCenterRT = _skillButtonLeftCenter.GetComponent<RectTransform>();
		_skillButtonRightCenterRT = _skillButtonRightCenter.GetComponent<RectTransform>();

		// The first three slots are fixed skill buttons; the Penetrate and MultiShot buttons are
		// not part of the movable list.
		_skillButtonList[0] = _skillDetailedAngleButton;
		_skillButtonList[1] = _skillConcentrateButton;
		_skillButtonList[2] = _skillBentShotButton;

		// Both arrays are sized by the number of use buttons and indexed by ability/item slot in
		// every later call (OnClickAbilityNItemActiveButton, SetAbilityNItemButtonInfo,
		// NoticeAbillityInfoChange).
		_abilityNItemUseButtonStateCtrl = new SkillButtonStateCtrl[_abilityNItemUseButton.Length];
		_abilityNItemUseButtonCtrl = new AbilityNItemButtonCtrl[_abilityNItemUseButton.Length];
		for (int i = 0; i < _abilityNItemIconObject.Length; ++i)
		{
			_abilityNItemUseButtonStateCtrl[i] = _abilityNItemUseButton[i].GetComponent<SkillButtonStateCtrl>();
			_abilityNItemUseButtonCtrl[i] = _abilityNItemIconObject[i].GetComponent<AbilityNItemButtonCtrl>();
		}

		// Slots 3 to 5 take the first three use buttons, so _abilityNItemUseButton must hold at
		// least three entries or Awake throws IndexOutOfRangeException.
		for (int i = 0; i < 3; ++i )
		{
			_skillButtonList[3 + i] = _abilityNItemUseButton[i];
		}
		_skillButtonRTList = new RectTransform[_skillButtonList.Length];
		for (int i = 0; i < _skillButtonRTList.Length; ++i)
		{
			_skillButtonRTList[i] = _skillButtonList[i].GetComponent<RectTransform>();
		}

		// The per-order spacing that SetSkillButtonPosition uses is the authored y of button 0
		// minus the authored y of button 2. This must run before SyncSkillButtonSetting moves any
		// button, because after that the positions no longer reflect the scene layout.
		_skillButtonBaseVOffet = _skillButtonRTList[0].anchoredPosition3D.y - _skillButtonRTList[2].anchoredPosition3D.y;
		_skillButtonCenterHOffset = _skillButtonLeftCenterRT.anchoredPosition.x;
		_skillButtonCenterY = _skillButtonLeftCenterRT.anchoredPosition.y;

		// Hands the store canvas controller to StoreMgr and lets StoreMgr ask this class to play a
		// gold-gain effect at a given RectTransform.
		StoreMgr.Instance.SetStoreCtrl(_storeCanvas.GetComponent<StoreCtrl>());
		StoreMgr.Instance.AddCreateGoldAddEffect(CreateGoldAddEffect);
	}

	// Use this for initialization
	private void Start()
	{
		// Both flags start cleared so that the first Update performs callback registration and no
		// input is blocked.
		_isInit = false;
		_waitButtonAnimation = false;
		// Must be cached before InitUI, which reads skill icon sprites from this list.
		_skillIconSpriteListCtrl = _skillIconArrPrefab.GetComponent<SkillIconSpriteList>();

		InitUI();

		_popupPanelImg = _popupPanel.GetComponent<Image>();
		// Reads the alpha authored on the backdrop image before the panel is hidden; each popup's
		// fade then targets this value.
		_popupPanelAlpha = _popupPanelImg.color.a;

		// The quick restart button only exists in Story mode; InitUI has already hidden it during
		// replays.
		if (InGameMgr.instance._eInGameMode != InGameMgr.InGameMode.Story)
		{
			_restartQuickButton.SetActive(false);
		}

		_popupPanel.SetActive(false);

		if (DataMgr.Instance.GetCurrentDifficulty() == (int)DataMgr.DifficultyType.Easy)
		{
			_heroDifficultyIcon.SetActive(false);
		}
		else
		{
			_heroDifficultyIcon.SetActive(true);
		}

		// Button placement runs after Awake has filled _skillButtonList and measured the spacing,
		// and before the popups are initialised.
		SyncSkillButtonSetting();
		InitAbilityNItemButtons();
		InitMenuPopup();
		InitContinuePopup();
		InitFailPopup();
		InitSuccessPopup();
		InitReviewPopup();
		InitLevelUpInfoUI();

		_fpsObject.SetActive(false);

		_fpsObject.SetActive(false);

		// Preloads one interstitial and one reward video so that they can be ready when
		// CheckFullScreenAds or the reward buttons check readiness.
		PluginMgr.Instance.AdMobRequestInterstitial();
		PluginMgr.Instance.AdMobRequestRewardBasedVideo();

		// InGameMgr calls this back with a screen position and an amount whenever gold is picked
		// up in the game world.
		InGameMgr.instance.AddNoticeCreateGoldEffect(CreateGoldEffectAtInGameWorld);
	}

	#region Ad Callback

	/// <summary>
	/// 리워드 광고 재생, resume 다 끝난 후 들어오는 곳.
	/// </summary>
	public void NoticeRewardAdClose()
	{
		// Unregisters itself first, so that the next StartRewardAd with a different close handler
		// does not also trigger this one.
		PluginMgr.Instance.DeleteNoticeAdClose(NoticeRewardAdClose);
		AfterEndAdPopup();
		// The ad interrupted either GameComplete or GameOver; the struct says which, and
		// re-calling that method now shows its popup, because showAd is set and RunRewardAd
		// returns false.
		if (_afterRewardAdPopupInfo.isGameComplete)
		{
			// 게임 마무리 화면에서 보였으면 보상 갱신.
			if (!_afterRewardAdPopupInfo.rewarded)
			{
				// Without a reward the completed level is treated as running out of arrows. For
				// example, a level cleared after a continue whose ad was skipped opens Fail_Arrow
				// instead of Success.
				GameOver(InGameMgr.GameOverType.EmptyArrow);
			}
			else
			{
				GameComplete(_afterRewardAdPopupInfo.newRecordType);
			}
		}
		else
		{
			GameOver(_afterRewardAdPopupInfo.gameOverType);
		}
	}

	/// <summary>
	/// PluginMgr calls this when the video grants its reward, which happens before the close
	/// callback. It unregisters itself so that it only counts once per ad.
	/// </summary>
	public void NoticeAdRewarded()
	{
		_afterRewardAdPopupInfo.rewarded = true;
		PluginMgr.Instance.DeleteNoticeAdRewarded(NoticeAdRewarded);
	}

	/// <summary>
	/// 광고 열리고 닫혔을때의 처리.
	/// </summary>
	public void NoticeGoldX2AdClose()
	{
		// Close handler for the gold-doubling ad; AfterEndAdPopup unpauses and restarts the music
		// whether or not a reward was granted.
		PluginMgr.Instance.DeleteNoticeAdClose(NoticeGoldX2AdClose);
		AfterEndAdPopup();
		if (_afterRewardAdPopupInfo.rewarded)
		{
			// Doubling is done by paying the same reward sum again, on top of the gold already
			// paid when the popup opened or the stars paid out.
			int gold = GetRewardGoldSum();
			PluginMgr.Instance.AddGold(gold);
			UIMovingCtrl tempMovingCtrl = null;
			Animator tempAnimator = null;
			if (InGameMgr.instance.NowDefenceMode())
			{
				tempMovingCtrl = _goldx2ModButton.GetComponent<UIMovingCtrl>();
				tempAnimator = _goldx2ModButton.GetComponent<Animator>();
				CreateGoldAddEffect(gold, _goldx2ModButton.GetComponent<RectTransform>());
			}
			else
			{
				tempMovingCtrl = _goldx2Button.GetComponent<UIMovingCtrl>();
				tempAnimator = tempMovingCtrl.GetComponent<Animator>();
				CreateGoldAddEffect(gold, _goldx2Button.GetComponent<RectTransform>());
			}
			// The button's animator is switched off so that it cannot fight the scale-down. The
			// button shrinks from 1 to 0 to show that the bonus has been used.
			tempAnimator.enabled = false;
			tempMovingCtrl.SetScale(1);
			tempMovingCtrl.StartScale(0, 0.0f, -0.05f, 0.3f, true);
		}
		else
		{
			// No reward, so the button is allowed to be tapped again.
			_goldX2Complete = false;
		}
	}
	#endregion

	#region Ads
	/// <summary>
	/// 리워드 광고 양식에 맞게 들어오는 녀석.
	/// </summary>
	public bool RunRewardAd()
	{
		// A post-game reward ad runs only after the player used a continue, and only once: showAd
		// blocks a second one. When this returns false, callers show their popup immediately.
		if (InGameMgr.instance.IsUsedContinue() && !_afterRewardAdPopupInfo.showAd)
		{
			return StartRewardAd(NoticeRewardAdClose);
		}
		return false;
	}

	/// <summary>
	/// 광고 틀어줌.
	/// </summary>
	public bool StartRewardAd(PluginMgr.NoticeAdClose func)
	{
		// The close handler is registered before the ad is shown so that it cannot miss a fast
		// close.
		PluginMgr.Instance.AddNoticeAdClose(func);
		bool rewardState = PluginMgr.Instance.AdMobShowRewardBasedVideo();
		bool _runAd = rewardState;
		if (_runAd)
		{
			// While the ad plays, the game is paused, all sound stops, and the interstitial play
			// counter is reset so that a full-screen ad does not follow straight after.
			InGameMgr.instance.SetPause(true);
			SoundMgr.Instance.StopFX();
			SoundMgr.Instance.StopBGM();

			DataMgr.Instance.InitInGamePlayCount();

			// Marks the ad as shown and clears the reward flag; NoticeAdRewarded sets the flag
			// again if the video completes.
			_afterRewardAdPopupInfo.showAd = true;
			PluginMgr.Instance.AddNoticeAdRewarded(NoticeAdRewarded);
			_afterRewardAdPopupInfo.rewarded = false;
		}
		else
		{
			// 광고 못 보여줬으면 바로 삭제. OnClose 함수가 안 불림.
			PluginMgr.Instance.DeleteNoticeAdClose(func);
		}
		return rewardState;
	}

	/// <summary>
	/// Shared cleanup after any reward ad closes; removing the rewarded handler here also covers
	/// ads closed without a reward.
	/// </summary>
	public void AfterEndAdPopup()
	{
		PluginMgr.Instance.DeleteNoticeAdRewarded(NoticeAdRewarded);
		InGameMgr.instance.SetPause(false);
		InGameMgr.instance.PlayBGM();
	}
	#endregion

	#region GameFlow
	/// <summary>
	/// Entry from InGameMgr when a level is cleared. It either defers to a reward ad, stashing the
	/// record type, or opens the Success popup at once.
	/// </summary>
	public void GameComplete(DataMgr.ClearLevelNewRecordType newRecordType)
	{
		if (RunRewardAd())
		{
			_afterRewardAdPopupInfo.isGameComplete = true;
			_afterRewardAdPopupInfo.newRecordType = newRecordType;
		}
		else
		{
			_successPopupNewRecordType = newRecordType;
			SetActivePopup(InGamePopupType.Success, true);
		}
	}

	/// <summary>
	/// Entry from InGameMgr when play ends without a clear. It either defers to a reward ad,
	/// stashing the reason, or opens the popup that matches the reason.
	/// </summary>
	public void GameOver(InGameMgr.GameOverType gameOverType)
	{
		if (RunRewardAd())
		{
			_afterRewardAdPopupInfo.isGameComplete = false;
			_afterRewardAdPopupInfo.gameOverType = gameOverType;
		}
		else
		{
			switch (gameOverType)
			{
				case InGameMgr.GameOverType.None:
					break;
				case InGameMgr.GameOverType.Dead:
					SetActivePopup(InGamePopupType.Fail_Dead, true);
					break;
				case InGameMgr.GameOverType.EmptyArrow:
					SetActivePopup(InGamePopupType.Fail_Arrow, true);
					break;
				case InGameMgr.GameOverType.ModeEnd:
					// In defence mode an ended run first offers the continue popup if an ad
					// continue (allowed and ad ready) or a gold continue is possible; otherwise it
					// goes straight to the mode-end results.
					if (InGameMgr.instance.NowDefenceMode() && ((InGameMgr.instance.PossibleContinue() && PluginMgr.Instance.RewardAdsReady())
						|| (InGameMgr.instance.PossibleGoldContinue())))
					{
						SetActivePopup(InGamePopupType.Continue, true);
					}
					else
					{
						SetActivePopup(InGamePopupType.ModeEnd, true);
					}
					break;
			}
		}
	}
	#endregion

	/// <summary>
	/// Called from Start after the sprite list is cached. It hides controls that do not apply to
	/// replays, caches number widgets, and shapes the HUD for the current game mode and unlocked
	/// skills.
	/// </summary>
	private void InitUI()
	{
		if (DataMgr.Instance._replayDataMgr.NowReplaying())
		{
			_joystick.SetActive(false);
			_restartQuickButton.SetActive(false);
			_rePlayIconBG.SetActive(true);
		}
		else
		{
			_rePlayIconBG.SetActive(false);
			// If reading the gold total throws, the readout shows 0 instead of leaving the HUD
			// half initialised.
			try
			{
				_goldCoinUICtrl.SetGoldNumber(PluginMgr.Instance.GetGoldSum());
			}
			catch
			{
				_goldCoinUICtrl.SetGoldNumber(0);
			}
		}
		_arrowJoystickCtrl = _arrowJoystick.GetComponent<ArrowJoystickCtrl>();

		_arrowNumberBGImg = _arrowNumberBG.GetComponent<Image>();
		_arrowNumberProgressImg = _arrowNumberProgress.GetComponent<Image>();

		_levelNumberMgr = _levelNumber.GetComponent<MyNumber>();
		_haveArrowNumberMgr = _haveArrowNumber.GetComponent<MyNumber>();
		_maxArrowNumberMgr = _maxArrowNumber.GetComponent<MyNumber>();
		_playTimeMinNumberMgr = _playTimeMinNumber.GetComponent<MyNumber>();
		_playTimeSecNumberMgr = _playTimeSecNumber.GetComponent<MyNumber>();
		_playTimeModeTimeLimitNumberMgr = _playTimeModeTimeLimitNumber.GetComponent<MyNumber>();
		_inGameModeScoreNumberMgr = _inGameModeScoreNumber.GetComponent<MyNumber>();

		_successPopupStar_1.SetActive(false);
		_successPopupStar_2.SetActive(false);
		_successPopupStar_3.SetActive(false);

		switch (InGameMgr.instance._eInGameMode)
		{
			case InGameMgr.InGameMode.Story:
				_arrowNumberProgressBG.SetActive(false);
				_arrowNumberProgress.SetActive(false);
				_haveArrowNumberSlash.SetActive(true);
				_maxArrowNumber.SetActive(true);
				_inGameModeScoreBG.SetActive(false);
				_levelNumberBG.SetActive(true);
				_levelNumber.SetActive(true);
				_playTimeObject.SetActive(true);
				_playTimeModeSlash.SetActive(false);
				_playTimeModeTimeLimitNumber.SetActive(false);
				break;
			case InGameMgr.InGameMode.Defence:
				_arrowNumberProgressBG.SetActive(true);
				_arrowNumberProgress.SetActive(true);
				// In defence mode the arrow background turns white and the fill bar takes its
				// original colour. The fill amount then shows the arrow regeneration progress set
				// each frame in Update.
				Color tempColor = _arrowNumberBGImg.color;
				_arrowNumberBGImg.color = Color.white;
				_arrowNumberProgressImg.color = tempColor;

				_haveArrowNumberSlash.SetActive(false);
				_maxArrowNumber.SetActive(false);
				_inGameModeScoreNumberMgr.SetNumber(0);
				_levelNumberBG.SetActive(false);
				_levelNumber.SetActive(false);
				_inGameModeScoreBG.SetActive(true);
				_playTimeObject.SetActive(true);
				_playTimeModeSlash.SetActive(false);
				_playTimeModeTimeLimitNumber.SetActive(false);
				SetActiveGoldUIForDefenceModeStart();
				break;
			// Target range shows "have/max" arrows and "time/limit"; the limit number itself is
			// written later in InitInfoText.
			case InGameMgr.InGameMode.TargetRange:
				_haveArrowNumberSlash.SetActive(true);
				_maxArrowNumber.SetActive(true);
				_inGameModeScoreNumberMgr.SetNumber(0);
				_levelNumberBG.SetActive(false);
				_levelNumber.SetActive(false);
				_inGameModeScoreBG.SetActive(true);
				_playTimeObject.SetActive(true);
				_playTimeModeSlash.SetActive(true);
				_playTimeModeTimeLimitNumber.SetActive(true);
				break;
		}

		_skillConcentrateGaugeImage = _skillConcentrateGauge.GetComponent<Image>();
		// Walks every skill type up to EndIdx. Each enabled skill shows its button, with the gauge
		// overlay visible while the skill is inactive, and a sprite matching its level.
		for (int i = 0; i< (int)InGameMgr.SkillType.EndIdx; ++i)
		{
			InGameMgr.SkillType type = (InGameMgr.SkillType)i;
			if (DataMgr.Instance.GetSkillEnable(type))
			{
				switch (type)
				{
					case InGameMgr.SkillType.DetailedAngle:
						_skillDetailedAngleButton.SetActive(true);
						_skillDetailedAngleGauge.SetActive(!InGameMgr.instance.GetSkillActive(type));
						_skillDetailedAngleIconImg = _skillDetailedAngleIcon.GetComponent<Image>();
						_skillDetailedAngleIconImg.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite(i, DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.DetailedAngle));
						break;
					case InGameMgr.SkillType.Penetrate:
						_skillPenetrateButton.SetActive(true);
						_skillPenetrateGauge.SetActive(!InGameMgr.instance.GetSkillActive(type));
						MyNumber numberCtrl = _skillPenetrateLevelNumber.GetComponent<MyNumber>();
						// Levels are stored from 0, so the badge shows level + 1; for example, a
						// stored level 2 displays 3.
						numberCtrl.SetNumber(DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.Penetrate) + 1);
						_skillPenetrateIconImg = _skillPenetrateIcon.GetComponent<Image>();
						_skillPenetrateIconImg.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite(i, DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.Penetrate));
						break;
					case InGameMgr.SkillType.Concentrate:
						_skillConcentrateButton.SetActive(true);
						numberCtrl = _skillConcentrateLevelNumber.GetComponent<MyNumber>();
						numberCtrl.SetNumber(DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.Concentrate) + 1);
						_skillConcentrateIconImg = _skillConcentrateIcon.GetComponent<Image>();
						_skillConcentrateIconImg.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite(i, DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.Concentrate));
						break;
					case InGameMgr.SkillType.MultiShot:
						_skillMultiShotButton.SetActive(true);
						_skillMultiShotGauge.SetActive(!InGameMgr.instance.GetSkillActive(type));
						numberCtrl = _skillMultiShotLevelNumber.GetComponent<MyNumber>();
						numberCtrl.SetNumber(DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.MultiShot) + 1);
						_skillMultiShotIconImg = _skillMultiShotIcon.GetComponent<Image>();
						_skillMultiShotIconImg.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite(i, DataMgr.Instance.GetSkillLevel(InGameMgr.SkillType.MultiShot));
						break;
					case InGameMgr.SkillType.BentShot:
						_skillBentShotButton.SetActive(true);
						_skillBentShotShadow.SetActive(true);
						break;
					default:
						break;
				}
			}
			else
			{
				switch (type)
				{
					case InGameMgr.SkillType.DetailedAngle:
						_skillDetailedAngleButton.SetActive(false);
						break;
					case InGameMgr.SkillType.Penetrate:
						_skillPenetrateButton.SetActive(false);
						break;
					case InGameMgr.SkillType.Concentrate:
						_skillConcentrateButton.SetActive(false);
						break;
					case InGameMgr.SkillType.MultiShot:
						_skillMultiShotButton.SetActive(false);
						break;
					case InGameMgr.SkillType.BentShot:
						// BentShot is the one skill whose shadow stays visible even when it is
						// disabled, marking the slot as unusable.
						_skillBentShotButton.SetActive(false);
						// 사용 불가 비쥬얼
						_skillBentShotShadow.SetActive(true);
						break;
					default:
						break;
				}
			}
		}
	}

	/// <summary>
	/// Runs from the first Update, after InGameMgr has its starting values. Both the "have" and
	/// "max" arrow numbers get the starting count, because play has not spent any arrows yet.
	/// </summary>
	private void InitInfoText()
	{
		// 시작하면 바로 한번은 Refresh를 해줘야 한다.
		_currentCount = InGameMgr.instance.GetHaveArrowCount();

		_haveArrowNumberMgr.SetNumber(_currentCount);
		_maxArrowNumberMgr.SetNumber(_currentCount);
		// Levels are 0-based internally, so level index 4 is shown as 5.
		_levelNumberMgr.SetNumber(InGameMgr.instance.GetCurrentLevel() + 1);

		if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.TargetRange)
		{
			_playTimeModeTimeLimitNumberMgr.SetNumber((int)InGameMgr.instance.GetModeTimeLimit());
		}

		_isInit = true;
	}

	/// <summary>
	/// Hides the menu, shows the Story star targets, and records each menu button's home position
	/// as the open target for SetMenuPopupButtonsAnimation.
	/// </summary>
	private void InitMenuPopup()
	{
		_menuPopup.SetActive(false);

		_menuHaveArrowCountCtrl = _menuHaveArrowCount.GetComponent<MyNumber>();
		_menuMaxArrowCountCtrl = _menuMaxArrowCount.GetComponent<MyNumber>();

		if (InGameMgr.instance._eInGameMode != InGameMgr.InGameMode.Story)
		{
			_starArrowObject.SetActive(false);
			_starTimeObject.SetActive(false);
		}
		else
		{
			// The star target is shown as the arrows that may remain. For example, a max of 10
			// with a condition of 3 arrows used shows 7/10.
			_menuHaveArrowCountCtrl.SetNumber(InGameMgr.instance.GetMaxArrowCount() - DataMgr.Instance.GetStageStarConditionUseArrowCount(InGameMgr.instance.GetCurrentLevel()));
			_menuMaxArrowCountCtrl.SetNumber(InGameMgr.instance.GetMaxArrowCount());
		}

		int playSecond = DataMgr.Instance.GetStageStarConditionPlaySecond(InGameMgr.instance.GetCurrentLevel());
		_menuTimeLimitMinCtrl = _menuTimeLimitMin.GetComponent<MyNumber>();
		// The time target is split into minutes and seconds; for example, 95 seconds shows 1 and
		// 35.
		_menuTimeLimitMinCtrl.SetNumber(playSecond / 60);
		_menuTimeLimitSecCtrl = _menuTimeLimitSec.GetComponent<MyNumber>();
		_menuTimeLimitSecCtrl.SetNumber(playSecond % 60);

		// Clearing _isChanging keeps UpdateMenuPopupButtonsAnimation idle until the menu is first
		// opened.
		_exitButtonMoveInfo._isChanging = false;
		_exitButtonMoveYInfo._isChanging = false;
		_exitRectTranform = _exitButton.GetComponent<RectTransform>();

		_exitButtonXpos = _exitRectTranform.anchoredPosition3D.x;
		_exitButtonYpos = _exitRectTranform.anchoredPosition3D.y;

		_resumeButtonMoveInfo._isChanging = false;
		_resumeButtonMoveYInfo._isChanging = false;
		_resumeRectTranform = _resumeButton.GetComponent<RectTransform>();

		_resumeButtonXpos = _resumeRectTranform.anchoredPosition3D.x;
		_resumeButtonYpos = _resumeRectTranform.anchoredPosition3D.y;

		_restartButtonMoveInfo._isChanging = false;
		_restartButtonMoveYInfo._isChanging = false;
		_restartRectTranform = _restartButton.GetComponent<RectTransform>();

		_restartButtonXpos = _restartRectTranform.anchoredPosition3D.x;
		_restartButtonYpos = _restartRectTranform.anchoredPosition3D.y;

		if (DataMgr.Instance._replayDataMgr.NowReplaying())
		{
			_restartButton.SetActive(false);
		}

		_optionButtonMoveInfo._isChanging = false;
		_optionButtonMoveYInfo._isChanging = false;
		_optionRectTranform = _optionButton.GetComponent<RectTransform>();

		_optionButtonXpos = _optionRectTranform.anchoredPosition3D.x;
		_optionButtonYpos = _optionRectTranform.anchoredPosition3D.y;

		_optionSubPopupMovingCtrl = _optionSubPopup.GetComponent<UIMovingCtrl>();
		// Once the options sub-popup finishes scaling, NoticeOptionSubPopupScale hides it if it
		// scaled down to index 0.
		_optionSubPopupMovingCtrl.AddNoticeScaleEnd(NoticeOptionSubPopupScale);

		_joystickSensitivitySlider = _joystickSensitivityObject.GetComponent<Slider>();
		_joystickSensitivityNumberCtrl = _joystickSensitivityNumber.GetComponent<MyNumber>();

		_joystickSizeSlider = _joystickSizeSliderObjet.GetComponent<Slider>();

		_skillButtonSettingPopupCtrl = _skillButtonSettingPopup.GetComponent<UIMovingCtrl>();
		// The skill button layout popup hides itself the same way when its close scale ends.
		_skillButtonSettingPopupCtrl.AddNoticeScaleEnd(NoticeSkillButtonPopupScale);
	}

	private void InitContinuePopup()
	{
		_continuePopup.SetActive(false);
		_continuePopupMovingCtrl = _continuePopup.GetComponent<UIMovingCtrl>();
		// The continue popup's scale-end callback starts the countdown after it opens and routes
		// the player's choice after it closes.
		_continuePopupMovingCtrl.AddNoticeScaleEnd(NoticeContinuePopupAniEnd);
		_continuePopupCountNumber = _continuePopupCountObject.GetComponent<MyNumber>();
		// When the countdown number reaches its target, NoticeContinueCountEnd treats it as a
		// cancel.
		_continuePopupCountNumber.AddNoticeNumberChangeEnd(NoticeContinueCountEnd);
		_selectContinue = ContinueGameType.None;

		_continuePopupAdsInfoTextCtrl = _continuePopupAdsInfoText.GetComponent<UIMovingCtrl>();
		// The "ad continue" info text is driven through its move positions by
		// NoticeAdsInfoTextMovingEnd.
		_continuePopupAdsInfoTextCtrl.AddNoticeMovingEnd(NoticeAdsInfoTextMovingEnd);

		// Resets the reward-ad bookkeeping for this scene, so a reward ad can run once per game
		// screen.
		_afterRewardAdPopupInfo.showAd = false;
		_afterRewardAdPopupInfo.rewarded = false;

		_afterInterstitialPopupButtonType = ExitInGameType.None;

		_continueGoldNumberCtrl = _continueGoldNumber.GetComponent<MyNumber>();
	}

	private void InitFailPopup()
	{
		_failPopup.SetActive(false);
		_failPopupMoveInfo._isChanging = false;
		_failPopupRectTranform = _failPopup.GetComponent<RectTransform>();

		// Recorded before any animation, so this stays the popup's authored resting y, which is
		// the open target and the close start.
		_failPopupYPos = _failPopupRectTranform.anchoredPosition3D.y;

		_failPopupDeadImg.SetActive(false);
		_failPopupZero.SetActive(false);

		_modeScore.SetActive(false);
		_modeCurrentScoreNumberMgr = _modeCurrentScoreNumber.GetComponent<MyNumber>();
		_modeBestScoreNumberMgr = _modeBestScoreNumber.GetComponent<MyNumber>();
		_modeBestScoreAnimator = _modeBestScoreNumber.GetComponent<Animator>();
		_modeNewBestEffect.SetActive(false);
		_modeNewBesetEffectParticle = _modeNewBestEffect.GetComponent<ParticleSystem>();
		_defenceMedalCtrl = _defenceMedalObject.GetComponent<ModeMedalCtrl>();
		_modeRecordChangeInfo.beforeContinueBestScore = -1;

		_arrowFailaddArrowNumberCtrl = _arrowFailContinueAddNumber.GetComponent<MyNumber>();

		_defenceNextGrade.SetActive(false);
		_defenceNextGradeTextCtrl = _defenceNextGradeText.GetComponent<Text>();

	}

	/// <summary>
	/// Hides the success popup and its badges and ribbons, records its resting y, and caches its
	/// number widgets.
	/// </summary>
	private void InitSuccessPopup()
	{
		_successPopup.SetActive(false);
		_successPopupMoveInfo._isChanging = false;
		_successPopupRectTranform = _successPopup.GetComponent<RectTransform>();

		_successPopupYPos = _successPopupRectTranform.anchoredPosition3D.y;

		_successPopupNewArrowCountImg.SetActive(false);
		_successPopupNewTimeCountImg.SetActive(false);
		_successPopupHaveArrowNumberMgr = _successPopupHaveArrowNumber.GetComponent<MyNumber>();
		_successPopupMaxArrowNumberMgr = _successPopupMaxArrowNumber.GetComponent<MyNumber>();
		_successPopupTimeMinNumberMgr = _successPopupTimeMinNumber.GetComponent<MyNumber>();
		_successPopupTimeSecNumberMgr = _successPopupTimeSecNumber.GetComponent<MyNumber>();
		_timeScoreNumberMgr = _timeScoreNumber.GetComponent<MyNumber>();
		_arrowScoreNumberMgr = _arrowScoreNumber.GetComponent<MyNumber>();
		_bestTimeScoreNumberMgr = _bestTimeScoreNumber.GetComponent<MyNumber>();
		_bestArrowScoreNumberMgr = _bestArrowScoreNumber.GetComponent<MyNumber>();
		_addArrowNumberCtrl = _addArrowNumber.GetComponent<MyNumber>();

		_addArrowPlus.SetActive(false);
		_skillNewSelectSkillNoti.SetActive(false);

		_successPopupStarHeroRibbonCtrl = new UIMovingCtrl[_successPopupStarHeroRibbonArr.Length];
		for (int i = 0; i < _successPopupStarHeroRibbonArr.Length; ++i)
		{
			_successPopupStarHeroRibbonCtrl[i] = _successPopupStarHeroRibbonArr[i].GetComponent<UIMovingCtrl>();
			_successPopupStarHeroRibbonArr[i].SetActive(false);
		}
	}

	private void InitReviewPopup()
	{
		_reviewPopup.SetActive(false);
		_reviewPopupCtrl = _reviewPopup.GetComponent<ReviewPopupCtrl>();
		_reviewPopupRT = _reviewPopup.GetComponent<RectTransform>();
	}

	/// <summary>
	/// Records the level bar geometry: the cursor's starting x and the run length to the end
	/// marker. The level effect animates an offset within that length.
	/// </summary>
	private void InitLevelUpInfoUI()
	{
		_playerLevelEffectInfo._isChanging = false;

		_playerLevelInfo.SetActive(false);
		_playerLevelInfoTransform = _playerLevelInfo.GetComponent<RectTransform>();
		_playerLevelInfoYPos = _playerLevelInfoTransform.anchoredPosition3D.y;
		_playerExpBarImage = _playerExpBar.GetComponent<Image>();
		_playerIconCursirRT = _playerIconCursir.GetComponent<RectTransform>();
		_playerIconCursirFirstX = _playerIconCursirRT.anchoredPosition3D.x;
		_playerIconEndPosintRT = _playerIconEndPoint.GetComponent<RectTransform>();
		_playerIconRunLength = _playerIconEndPosintRT.anchoredPosition3D.x - _playerIconCursirFirstX;

		_skillOpenIconBGImage = _skillOpenIconBG.GetComponent<Image>();
		_skillOpenIconImage = _skillOpenIcon.GetComponent<Image>();
		_skillOpenLevelPointRT = _skillOpenLevelPoint.GetComponent<RectTransform>();

		_playerLevelUpEffect.SetActive(false);

		_skillIconBGImg = _skillIconBG.GetComponent<Image>();
		_skillIconImg = _skillIconObject.GetComponent<Image>();
	}

	/// <summary>
	/// r is written straight to the fill amount, so the value is expected to lie between 0 and 1.
	/// </summary>
	public void SetArrowCountProgress(float r)
	{
		_arrowNumberProgressImg.fillAmount = r;
	}

	/// <summary>
	/// Reads _popupType when the delay ends, not when the coroutine starts, so it closes whatever
	/// popup is open at that moment.
	/// </summary>
	private IEnumerator WaitOffCurrentPopup()
	{
		// 확인 누르고 시간 지난 후 팝업 닫는다.
		yield return new WaitForSeconds(0.15f);
		SetActivePopup(_popupType, false);
	}

	/// <summary>
	/// Reuses one StringBuilder: it clears it and formats the localized template with the score as
	/// argument {0}, avoiding a new builder on each call.
	/// </summary>
	public string GetDefenceNextGradeString(int score)
	{
		_uiTextBuilder.Remove(0, _uiTextBuilder.Length);
		_uiTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30023), score);
		return _uiTextBuilder.ToString();
	}

	/// <summary>
	/// Called at the end of every gold panel move; the panel is only deactivated once it is back at
	/// position 0.
	/// </summary>
	public void NoticeGoldUIMoving()
	{
		if (_goldCoinUIMovingCtrl.GetCurrentPosition() == 0)
		{
			_goldCoinUI.SetActive(false);
		}
	}

	/// <summary>
	/// One-shot handler added by SetActiveGoldUI with autoClose. It removes itself, then sends the
	/// panel back toward position 0 so that it closes after opening.
	/// </summary>
	public void NoticeGoldUIOpenEnd()
	{
		_goldCoinUIMovingCtrl.DeleteNoticeMovingEnd(NoticeGoldUIOpenEnd);
		_goldCoinUIMovingCtrl.StartMove(0, 1.5f, 0.04f, 0.3f);
	}

	/// <summary>
	/// Defence mode keeps the gold panel active but parked at position 0 from the start.
	/// </summary>
	public void SetActiveGoldUIForDefenceModeStart()
	{
		_goldCoinUI.SetActive(true);
		_goldCoinUIMovingCtrl.SetPosition(0);
	}

	/// <summary>
	/// Replays never show the gold panel. Opening always snaps to position 0 before moving to 1, so
	/// repeated opens restart the slide. Closing moves to 0, and NoticeGoldUIMoving then
	/// deactivates the panel.
	/// </summary>
	public void SetActiveGoldUI(bool active, bool autoClose = false)
	{
		if (!DataMgr.Instance._replayDataMgr.NowReplaying())
		{
			if (active)
			{
				_goldCoinUI.SetActive(true);
				_goldCoinUIMovingCtrl.SetPosition(0);
				_goldCoinUIMovingCtrl.StartMove(1, 0.0f, 0.04f, 0.7f);
				if (autoClose)
				{
					_goldCoinUIMovingCtrl.AddNoticeMovingEnd(NoticeGoldUIOpenEnd);
				}
			}
			else
			{
				_goldCoinUIMovingCtrl.StartMove(0, 0.5f, 0.04f, 0.3f);
			}
		}
	}

	/// <summary>
	/// Opening records the type, fades the backdrop in from alpha 0, and seeds the popup's entry
	/// animation; the Update* methods finish it. Closing seeds the reverse animation and clears
	/// _popupType at once; hiding happens when that animation ends.
	/// </summary>
	private void SetActivePopup(InGamePopupType popupType, bool active)
	{
		if (popupType == InGamePopupType.None)
		{
			_popupType = InGamePopupType.None;
			return;
		}

		if (active)
		{
			_popupType = popupType;
			MyUtil.InitValueWithTimeRatio(ref _popupPanelAniInfo, 0.0f, _popupPanelAlpha, _menuPopupButtonAniTime, 0.0f, 0.0f, 0.0f);
			_popupPanelImg.color = new Color(_popupPanelImg.color.r, _popupPanelImg.color.g, _popupPanelImg.color.b, _popupPanelAniInfo._currentV);
			_popupPanel.SetActive(true);

			switch (popupType)
			{
				case InGamePopupType.None:
					break;
				case InGamePopupType.Menu:
					// The menu pauses play at once; UpdateMenuPopupButtonsAnimation unpauses only
					// after the close animation returns the buttons to their corner point.
					InGameMgr.instance.SetPause(true);
					SetMenuPopupButtonsAnimation(true);
					break;
				case InGamePopupType.Fail_Dead:
					// Seeds the slide from 1200 below up to the resting y, then places the popup
					// at the animation's current value so that the first frame does not flash at
					// the resting spot.
					MyUtil.InitValueWithTimeRatio(ref _failPopupMoveInfo, _failPopupStartYPos, _failPopupYPos, _menuPopupButtonAniTime, 0.0f, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
					_failPopupRectTranform.anchoredPosition3D = new Vector3(_failPopupRectTranform.anchoredPosition3D.x, _failPopupMoveInfo._currentV, _failPopupRectTranform.anchoredPosition3D.z);
					_failPopup.SetActive(true);
					_failPopupDeadImg.SetActive(true);
					_failPopupZero.SetActive(false);
					_rewardAdsButton.SetActive(false);
					break;
				case InGamePopupType.Fail_Arrow:
					MyUtil.InitValueWithTimeRatio(ref _failPopupMoveInfo, _failPopupStartYPos, _failPopupYPos, _menuPopupButtonAniTime, 0.0f, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
					_failPopupRectTranform.anchoredPosition3D = new Vector3(_failPopupRectTranform.anchoredPosition3D.x, _failPopupMoveInfo._currentV, _failPopupRectTranform.anchoredPosition3D.z);
					_failPopup.SetActive(true);
					_failPopupDeadImg.SetActive(false);
					_failPopupZero.SetActive(true);
					// The reward-arrow button appears only when this level's fail count exceeds
					// the configured threshold, an ad is ready, and no continue has been used yet.
					// Its label shows the configured reward arrow count.
					if (DataMgr.Instance.GetFailCancelSum(InGameMgr.instance.GetCurrentLevel()) > DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSettingData.ShowFailholdCount)
						&& PluginMgr.Instance.RewardAdsReady() && !InGameMgr.instance.IsUsedContinue())
					{
						_rewardAdsButton.SetActive(true);
						_arrowFailaddArrowNumberCtrl.SetNumber(DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSettingData.RewardArrowCount));
					}
					else
					{
						_rewardAdsButton.SetActive(false);
					}
					break;
				case InGamePopupType.Continue:
					SetActiveGoldUI(true);
					_continuePopupMovingCtrl.SetScale(0);
					_continuePopupMovingCtrl.StartScale(1, 0.0f, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
					// The countdown starts at 10 but only begins counting toward 0 once the open
					// scale ends (NoticeContinuePopupAniEnd).
					_continuePopupCountNumber.SetNumber(10);
					_continuePopup.SetActive(true);
					if (InGameMgr.instance.PossibleContinue() && PluginMgr.Instance.RewardAdsReady())
					{
						_continueADButton.SetActive(true);
					}
					else
					{
						_continueADButton.SetActive(false);
					}
					if (InGameMgr.instance.PossibleGoldContinue())
					{
						_continueGoldButton.SetActive(true);
						_continueGoldNumberCtrl.SetNumber(InGameMgr.instance.GetContinueGoldCurrentCount());
					}
					else
					{
						_continueGoldButton.SetActive(false);
					}
					break;
				case InGamePopupType.ModeEnd:
					// Defence gold for the score is paid as soon as the results open; the coin
					// effect that shows it comes later in EndModeRecordChangeState.
					PluginMgr.Instance.AddGold(DataMgr.Instance.GetDefenceReward(InGameMgr.instance.GetModeScore()));
					SetActiveGoldUI(true);
					MyUtil.InitValueWithTimeRatio(ref _failPopupMoveInfo, _failPopupStartYPos, _failPopupYPos, _menuPopupButtonAniTime, 0.0f, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
					_failPopupRectTranform.anchoredPosition3D = new Vector3(_failPopupRectTranform.anchoredPosition3D.x, _failPopupMoveInfo._currentV, _failPopupRectTranform.anchoredPosition3D.z);
					_failPopup.SetActive(true);
					_failPopupDeadImg.SetActive(false);
					_failPopupZero.SetActive(false);
					_modeScore.SetActive(true);
					_modeBestScoreAnimator.ResetTrigger("tNew");
					_modeBestScoreAnimator.ResetTrigger("tIdle");
					_modeNewBestEffect.SetActive(false);

					// Rank indexes are looked up for the old best and for this run's score at the
					// current defence difficulty. The medal starts at the old rank and may be
					// upgraded later by the record sequence.
					int beforeBestRankIdx = DataMgr.Instance.GetDefenceRank(InGameMgr.instance.GetModeBeforeBestScore(), DataMgr.Instance.GetDefenceDifficulty());
					int afterBestRankIdx = DataMgr.Instance.GetDefenceRank(InGameMgr.instance.GetModeScore(), DataMgr.Instance.GetDefenceDifficulty());
					_defenceMedalCtrl.SetIconImg(beforeBestRankIdx, DataMgr.Instance.GetDefenceDifficulty());
					_modeBestScoreAnimator.SetTrigger("tIdle");
					
					_defenceTipText.SetActive(false);
					// The next-grade hint is based on the higher of the two ranks.
					int checkRankIdx = beforeBestRankIdx;
					if (afterBestRankIdx > beforeBestRankIdx)
					{
						checkRankIdx = afterBestRankIdx;
					}
					// If that rank is below the top rank (count - 1), the hint shows the points
					// still needed. For example, a next-rank score of 1500 with best(1200, 800) =
					// 1200 shows 300.
					if (checkRankIdx < DataMgr.Instance.GetDefenceRankCount() - 1)
					{
						_modeRecordChangeInfo.highestRank = false;

						int maxScore = InGameMgr.instance.GetModeScore();
						if (InGameMgr.instance.GetModeBeforeBestScore() > maxScore)
						{
							maxScore = InGameMgr.instance.GetModeBeforeBestScore();
						}
						maxScore = DataMgr.Instance.GetDefenceRankScore(checkRankIdx + 1, DataMgr.Instance.GetDefenceDifficulty()) - maxScore;
						_defenceNextGradeTextCtrl.text = GetDefenceNextGradeString(maxScore);
					}
					else
					{
						_modeRecordChangeInfo.highestRank = true;
					}
					// A new best makes both numbers start at the old best. The current number
					// counts up once the slide-in ends, and the best number jumps after a delay in
					// UpdateNewRecordEffect.
					if (InGameMgr.instance.GetModeBeforeBestScore() < InGameMgr.instance.GetModeScore())
					{
						_modeRecordChangeInfo.newRecord = true;
						_modeRecordChangeInfo.state = ModeRecordChangeInfo.ModeRecordChangeState.Ready;

						// 숫자 New Record + 소리.
						_modeBestScoreNumberMgr.SetNumber(InGameMgr.instance.GetModeBeforeBestScore());
						_modeCurrentScoreNumberMgr.SetNumber(InGameMgr.instance.GetModeBeforeBestScore());

						// The medal only animates when the new score crosses into a different
						// rank.
						if (beforeBestRankIdx != afterBestRankIdx)
						{
							_modeRecordChangeInfo.changeMedal = true;
							_modeRecordChangeInfo.newRankIdx = afterBestRankIdx;
						}
						else
						{
							_modeRecordChangeInfo.changeMedal = false;
						}
					}
					else
					{
						_modeRecordChangeInfo.newRecord = false;
						_modeRecordChangeInfo.state = ModeRecordChangeInfo.ModeRecordChangeState.NoRecord;
						_modeRecordChangeInfo.changeMedal = false;

						_modeBestScoreNumberMgr.SetNumber(InGameMgr.instance.GetModeBeforeBestScore());
						_modeCurrentScoreNumberMgr.SetNumber(InGameMgr.instance.GetModeScore());

						// With no new record, the tip appears when the top rank is not reached and
						// the last cleared level is under 60% of the maximum. For example, with a
						// maximum of 100 levels it appears while the last cleared level is below
						// 60.
						if (!_modeRecordChangeInfo.highestRank && DataMgr.Instance.GetLastClearLevel() < DataMgr.Instance.GetMaxLevel() * 0.6f)
						{
							_defenceTipText.SetActive(true);
						}
					}
					_rewardAdsButton.SetActive(false);

					// The doubling button appears only when there is gold to double and a reward
					// ad is ready.
					if (GetRewardGoldSum() > 0)
					{
						if (PluginMgr.Instance.RewardAdsReady())
						{
							_goldx2ModButton.SetActive(true);
						}
						else
						{
							_goldx2ModButton.SetActive(false);
						}
					}
					else
					{
						_goldx2ModButton.SetActive(false);
					}
					break;
				case InGamePopupType.Success:
					SetActiveGoldUI(true);
					MyUtil.InitValueWithTimeRatio(ref _successPopupMoveInfo, _successPopupStartYPos, _successPopupYPos, _menuPopupButtonAniTime, 0.0f, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
					_successPopupRectTranform.anchoredPosition3D = new Vector3(_successPopupRectTranform.anchoredPosition3D.x, _successPopupMoveInfo._currentV, _successPopupRectTranform.anchoredPosition3D.z);
					_successPopup.SetActive(true);

					_successPopupHaveArrowNumberMgr.SetNumber(InGameMgr.instance.GetHaveArrowCount());
					_successPopupMaxArrowNumberMgr.SetNumber(InGameMgr.instance.GetMaxArrowCount());
					// After a continue, the reward arrows count as used, and the "+N" label shows
					// how many were added.
					int addArrowCount = 0;
					if (InGameMgr.instance.IsUsedContinue())
					{
						_addArrowPlus.SetActive(true);
						addArrowCount += DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSettingData.RewardArrowCount);
						_addArrowNumberCtrl.SetNumber(addArrowCount);
					}
					// Arrows used = max - remaining + continue bonus. For example, 10 max, 4
					// remaining and a 3-arrow continue count as 9 used, which feeds both the
					// extra-star count and the arrow score.
					int useArrowCount = InGameMgr.instance.GetMaxArrowCount() - InGameMgr.instance.GetHaveArrowCount() + addArrowCount;
					_successStarCount = 1 + DataMgr.Instance.GetStageAddStarCount(InGameMgr.instance.GetCurrentLevel(), useArrowCount, InGameMgr.instance.GetPlayTime());

					float clearTime = InGameMgr.instance.GetPlayTime();
					// The integer cast happens before the division. For example, 65.5 seconds
					// gives minute 1, second 5 and hundredths (int)6550 % 100 = 50.
					int minute = (int)clearTime / 60;
					_successPopupTimeMinNumberMgr.SetNumber(minute);
					int second = (int)clearTime % 60;
					int fsec = (int)(clearTime * 100) % 100;
					_successPopupTimeSecNumberMgr.SetNumber(second, fsec);

					_arrowScoreNumberMgr.SetNumber((int)DataMgr.Instance.GetArrowScore(useArrowCount));
					_timeScoreNumberMgr.SetNumber((int)DataMgr.Instance.GetTimeScore(clearTime));

					MyNumber tempNumberCtrl = _arrowCountStar_haveArrowNumber.GetComponent<MyNumber>();
					tempNumberCtrl.SetNumber(InGameMgr.instance.GetMaxArrowCount() - DataMgr.Instance.GetStageStarConditionUseArrowCount(InGameMgr.instance.GetCurrentLevel()));
					tempNumberCtrl = _arrowCountStar_maxArrowNumber.GetComponent<MyNumber>();
					tempNumberCtrl.SetNumber(InGameMgr.instance.GetMaxArrowCount());
					// Uses the same arrows-used value as above, so a continue can cost the arrow
					// star; the time star needs play time no greater than the stage's condition.
					if (InGameMgr.instance.GetMaxArrowCount() - InGameMgr.instance.GetHaveArrowCount() + addArrowCount <= DataMgr.Instance.GetStageStarConditionUseArrowCount(InGameMgr.instance.GetCurrentLevel()))
					{
						_arrowCountStarCheck.SetActive(true);
					}
					else
					{
						_arrowCountStarCheck.SetActive(false);
					}
					int conditionTime = DataMgr.Instance.GetStageStarConditionPlaySecond(InGameMgr.instance.GetCurrentLevel());
					tempNumberCtrl = _timeLimitStar_MinNumber.GetComponent<MyNumber>();
					tempNumberCtrl.SetNumber(conditionTime / 60);
					tempNumberCtrl = _timeLimitStar_SecNumber.GetComponent<MyNumber>();
					tempNumberCtrl.SetNumber(conditionTime % 60);
					if (InGameMgr.instance.GetPlayTime() <= conditionTime)
					{
						_timeLimitStarCheck.SetActive(true);
					}
					else
					{
						_timeLimitStarCheck.SetActive(false);
					}

					tempNumberCtrl = _bestArrowHave.GetComponent<MyNumber>();
					// The previous best for this level is shown beside this run with its own arrow
					// and time scores, computed by the same DataMgr score functions.
					InGameMgr.BeforeLevelBestScore score = InGameMgr.instance.GetBeforeBestRecord();
					tempNumberCtrl.SetNumber(InGameMgr.instance.GetMaxArrowCount() - score.useArrow);
					tempNumberCtrl = _bestArrowMax.GetComponent<MyNumber>();
					tempNumberCtrl.SetNumber(InGameMgr.instance.GetMaxArrowCount());
					_bestArrowScoreNumberMgr.SetNumber((int)DataMgr.Instance.GetArrowScore(score.useArrow));

					minute = (int)score.clearTime / 60;
					tempNumberCtrl = _bestTimeMin.GetComponent<MyNumber>();
					tempNumberCtrl.SetNumber(minute);
					second = (int)score.clearTime % 60;
					fsec = (int)(score.clearTime * 100) % 100;
					tempNumberCtrl = _bestTimeSec.GetComponent<MyNumber>();
					tempNumberCtrl.SetNumber(second, fsec);
					_bestTimeScoreNumberMgr.SetNumber((int)DataMgr.Instance.GetTimeScore(score.clearTime));

					// New and All both light both badges; None lights neither.
					switch (_successPopupNewRecordType)
					{
						case DataMgr.ClearLevelNewRecordType.None:
							_successPopupNewArrowCountImg.SetActive(false);
							_successPopupNewTimeCountImg.SetActive(false);
							break;
						case DataMgr.ClearLevelNewRecordType.Arrow:
							_successPopupNewArrowCountImg.SetActive(true);
							_successPopupNewTimeCountImg.SetActive(false);
							break;
						case DataMgr.ClearLevelNewRecordType.Time:
							_successPopupNewArrowCountImg.SetActive(false);
							_successPopupNewTimeCountImg.SetActive(true);
							break;
						case DataMgr.ClearLevelNewRecordType.New:
						case DataMgr.ClearLevelNewRecordType.All:
							_successPopupNewArrowCountImg.SetActive(true);
							_successPopupNewTimeCountImg.SetActive(true);
							break;
					}

					// Replays show no level bar, Next or doubling buttons. Otherwise the doubling
					// button needs a star reward for this clear (reward not -1) and a ready reward
					// ad.
					if (!DataMgr.Instance._replayDataMgr.NowReplaying())
					{
						SetSkillOpenStateInfo();
						_nextButton.SetActive(true);
						if (InGameMgr.instance._currentStarRewardInfo.reward != -1 && PluginMgr.Instance.RewardAdsReady())
						{
							_goldx2Button.SetActive(true);
						}
						else
						{
							_goldx2Button.SetActive(false);
						}
					}
					else
					{
						_nextButton.SetActive(false);
						_goldx2Button.SetActive(false);
					}
					break;
				case InGamePopupType.Review:
					MyUtil.InitValueWithTimeRatio(ref _reviewPopupMoveInfo, 0.0f, 1.0f, _menuPopupButtonAniTime, 0.0f, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
					_reviewPopupRT.localScale = new Vector3(_reviewPopupMoveInfo._currentV, _reviewPopupMoveInfo._currentV, _reviewPopupMoveInfo._currentV);
					_reviewPopup.SetActive(true);
					break;
				default:
					break;
			}
		}
		else
		{

			// Closing any popup stops the coin-count sound that the gold and score count-ups may
			// have left running.
			SoundMgr.Instance.StopFX((int)SoundMgr.ActiveFXSoundUintType.GoldCoin);
			MyUtil.InitValueWithTimeRatio(ref _popupPanelAniInfo, _popupPanelAlpha,0.0f , _menuPopupButtonAniTime, 0.0f, 0.0f, 0.0f);

			switch (popupType)
			{
				case InGamePopupType.None:
					break;
				case InGamePopupType.Menu:
					// Only the buttons are sent back here; the menu, the backdrop and the pause
					// are released when that animation ends.
					SetMenuPopupButtonsAnimation(false);
					break;
				case InGamePopupType.Fail_Dead:
				case InGamePopupType.Fail_Arrow:
					MyUtil.InitValueWithTimeRatio(ref _failPopupMoveInfo, _failPopupYPos, _failPopupStartYPos, _menuPopupButtonAniTime, 0.0f, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
					_failPopupRectTranform.anchoredPosition3D = new Vector3(_failPopupRectTranform.anchoredPosition3D.x, _failPopupMoveInfo._currentV, _failPopupRectTranform.anchoredPosition3D.z);
					break;
				case InGamePopupType.Continue:
					SetActiveGoldUI(false);
					// The continue popup scales to 0, and NoticeContinuePopupAniEnd then hides it
					// and acts on _selectContinue.
					_continuePopupMovingCtrl.StartScale(0, 0.0f, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
					break;
				case InGamePopupType.ModeEnd:
					SetActiveGoldUI(false);
					MyUtil.InitValueWithTimeRatio(ref _failPopupMoveInfo, _failPopupYPos, _failPopupStartYPos, _menuPopupButtonAniTime, 0.0f, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
					_failPopupRectTranform.anchoredPosition3D = new Vector3(_failPopupRectTranform.anchoredPosition3D.x, _failPopupMoveInfo._currentV, _failPopupRectTranform.anchoredPosition3D.z);
					break;
				case InGamePopupType.Success:
					SetActiveGoldUI(false);
					MyUtil.InitValueWithTimeRatio(ref _successPopupMoveInfo, _successPopupYPos, _successPopupStartYPos, _menuPopupButtonAniTime, 0.0f, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
					_successPopupRectTranform.anchoredPosition3D = new Vector3(_successPopupRectTranform.anchoredPosition3D.x, _successPopupMoveInfo._currentV, _successPopupRectTranform.anchoredPosition3D.z);
					break;
				case InGamePopupType.Review:
					// The review popup shrinks to 0.3 rather than 0; UpdateReviewPopupAnimation
					// hides it when the target is not 1.
					MyUtil.InitValueWithTimeRatio(ref _reviewPopupMoveInfo, 1.0f, 0.3f, _menuPopupButtonAniTime, 0.0f, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
					break;
				default:
					break;
			}

			// Cleared before the closing animation ends, so code that checks for ModeEnd, such as
			// the level panel following the fail popup, only acts during the opening slide.
			_popupType = InGamePopupType.None;
		}
	}

	/// <summary>
	/// Seeds X and Y animations for the four menu buttons. All use the same duration, so the exit
	/// button's info alone tells UpdateMenuPopupButtonsAnimation when all of them are done.
	/// </summary>
	public void SetMenuPopupButtonsAnimation(bool showFlag)
	{
		// Input stays blocked until the buttons settle.
		_waitButtonAnimation = true;
		if (showFlag)
		{
			MyUtil.InitValueWithTimeRatio(ref _exitButtonMoveInfo, _menuPopupButtonStartX, _exitButtonXpos, _menuPopupButtonAniTime, 0.0f, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
			MyUtil.InitValueWithTimeRatio(ref _exitButtonMoveYInfo, _menuPopupButtonStartY, _exitButtonYpos, _menuPopupButtonAniTime, 0.0f, _menuPopupOpenElaR, _menuPopupOpenElaTiming);

			// Each button is placed at its animation start immediately, so it does not appear at
			// its home position for one frame.
			_exitRectTranform.anchoredPosition3D = new Vector3(_exitButtonMoveInfo._currentV, _exitButtonMoveYInfo._currentV, _exitRectTranform.anchoredPosition3D.z);

			MyUtil.InitValueWithTimeRatio(ref _resumeButtonMoveInfo, _menuPopupButtonStartX, _resumeButtonXpos, _menuPopupButtonAniTime, 0.0f, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
			MyUtil.InitValueWithTimeRatio(ref _resumeButtonMoveYInfo, _menuPopupButtonStartY, _resumeButtonYpos, _menuPopupButtonAniTime, 0.0f, _menuPopupOpenElaR, _menuPopupOpenElaTiming);

			_resumeRectTranform.anchoredPosition3D = new Vector3(_resumeButtonMoveInfo._currentV, _resumeButtonMoveYInfo._currentV, _resumeRectTranform.anchoredPosition3D.z);

			MyUtil.InitValueWithTimeRatio(ref _restartButtonMoveInfo, _menuPopupButtonStartX, _restartButtonXpos, _menuPopupButtonAniTime, 0.0f, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
			MyUtil.InitValueWithTimeRatio(ref _restartButtonMoveYInfo, _menuPopupButtonStartY, _restartButtonYpos, _menuPopupButtonAniTime, 0.0f, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
			
			_restartRectTranform.anchoredPosition3D = new Vector3(_restartButtonMoveInfo._currentV, _restartButtonMoveYInfo._currentV, _restartRectTranform.anchoredPosition3D.z);

			MyUtil.InitValueWithTimeRatio(ref _optionButtonMoveInfo, _menuPopupButtonStartX, _optionButtonXpos, _menuPopupButtonAniTime, 0.0f, _menuPopupOpenElaR, _menuPopupOpenElaTiming);
			MyUtil.InitValueWithTimeRatio(ref _optionButtonMoveYInfo, _menuPopupButtonStartY, _optionButtonYpos, _menuPopupButtonAniTime, 0.0f, _menuPopupOpenElaR, _menuPopupOpenElaTiming);

			_optionRectTranform.anchoredPosition3D = new Vector3(_optionButtonMoveInfo._currentV, _optionButtonMoveYInfo._currentV, _optionRectTranform.anchoredPosition3D.z);

			_menuPopup.SetActive(true);
		}
		else
		{
			MyUtil.InitValueWithTimeRatio(ref _exitButtonMoveInfo, _exitButtonXpos, _menuPopupButtonStartX, _menuPopupButtonAniTime, 0.0f, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
			MyUtil.InitValueWithTimeRatio(ref _exitButtonMoveYInfo, _exitButtonYpos, _menuPopupButtonStartY, _menuPopupButtonAniTime, 0.0f, _menuPopupCloseElaR, _menuPopupCloseElaTiming);

			MyUtil.InitValueWithTimeRatio(ref _resumeButtonMoveInfo, _resumeButtonXpos, _menuPopupButtonStartX, _menuPopupButtonAniTime, 0.0f, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
			MyUtil.InitValueWithTimeRatio(ref _resumeButtonMoveYInfo, _resumeButtonYpos, _menuPopupButtonStartY, _menuPopupButtonAniTime, 0.0f, _menuPopupCloseElaR, _menuPopupCloseElaTiming);

			MyUtil.InitValueWithTimeRatio(ref _restartButtonMoveInfo, _restartButtonXpos, _menuPopupButtonStartX, _menuPopupButtonAniTime, 0.0f, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
			MyUtil.InitValueWithTimeRatio(ref _restartButtonMoveYInfo, _restartButtonYpos, _menuPopupButtonStartY, _menuPopupButtonAniTime, 0.0f, _menuPopupCloseElaR, _menuPopupCloseElaTiming);

			MyUtil.InitValueWithTimeRatio(ref _optionButtonMoveInfo, _optionButtonXpos, _menuPopupButtonStartX, _menuPopupButtonAniTime, 0.0f, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
			MyUtil.InitValueWithTimeRatio(ref _optionButtonMoveYInfo, _optionButtonYpos, _menuPopupButtonStartY, _menuPopupButtonAniTime, 0.0f, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
		}
	}

	/// <summary>
	/// Called at the end of each options sub-popup scale; only the scale-down end (index 0) hides
	/// it.
	/// </summary>
	public void NoticeOptionSubPopupScale()
	{
		if (_optionSubPopupMovingCtrl.GetCurrentScaleIdx() == 0)
		{
			_optionSubPopup.SetActive(false);
		}
	}

	/// <summary>
	/// Open only acts while the popup is inactive, and close only while it is active, so repeated
	/// calls do nothing. Opening refreshes every toggle and slider from DataMgr before scaling in
	/// from 0.
	/// </summary>
	private void SetActiveOptionSubPopup(bool active)
	{
		if (!_optionSubPopup.activeSelf && active)
		{
			SyncBGMFlag();
			SyncFXFlag();
			SyncShadowFlag();
			SyncBloodEffect();
			float sensitivity = DataMgr.Instance.GetJosystickSensitivity();
			// Sensitivity, kept in 0.2 to 1.0, maps onto a 0 to 1 slider. For example, 0.6 gives
			// (0.6 - 0.2) / 0.8 = 0.5.
			_joystickSensitivitySlider.value = (sensitivity - 0.2f) / (1 - 0.2f);
			// The whole part and the hundredths are shown as two numbers.
			_joystickSensitivityNumberCtrl.SetNumber((int)sensitivity, (int)(sensitivity * 100) % 100);
			// Joystick scale, kept in 0.5 to 1.0, maps onto the slider the same way; for example,
			// 0.75 gives 0.5.
			_joystickSizeSlider.value = (DataMgr.Instance.GetJoystickScale() - 0.5f) / (1.0f - 0.5f);
			_joystickImage.transform.localScale = Vector3.one * DataMgr.Instance.GetJoystickScale();
			_optionSubPopup.SetActive(true);
			_optionSubPopupMovingCtrl.SetScale(0);
			_optionSubPopupMovingCtrl.StartScale(1, 0.0f, 0.05f, 0.7f);
		}
		else if (_optionSubPopup.activeSelf && !active)
		{
			_optionSubPopupMovingCtrl.StartScale(0, 0.0f, -0.05f, 0.4f);
		}
	}

	/// <summary>
	/// Each Sync* method shows exactly one of an on/off pair according to the saved DataMgr flag.
	/// </summary>
	public void SyncBGMFlag()
	{
		_bgmOnImg.SetActive(DataMgr.Instance.GetBGMFlag());
		_bgmOffImg.SetActive(!DataMgr.Instance.GetBGMFlag());
	}

	public void SyncFXFlag()
	{
		_fxOnImg.SetActive(DataMgr.Instance.GetFXFlag());
		_fxOffImg.SetActive(!DataMgr.Instance.GetFXFlag());
	}

	public void SyncShadowFlag()
	{
		_shadowOnImg.SetActive(DataMgr.Instance.GetShadowFlag());
		_shadowOnText.SetActive(DataMgr.Instance.GetShadowFlag());
		_shadowOffImg.SetActive(!DataMgr.Instance.GetShadowFlag());
		_shadowOffText.SetActive(!DataMgr.Instance.GetShadowFlag());
	}

	public void SyncBloodEffect()
	{
		if (DataMgr.Instance.GetBloodEffectFlag())
		{
			_bloodRed.SetActive(true);
			_bloodBlack.SetActive(false);
		}
		else
		{
			_bloodRed.SetActive(false);
			_bloodBlack.SetActive(true);
		}
	}

	/// <summary>
	/// Toggles the saved blood flag and redraws the red/black choice.
	/// </summary>
	public void OnClickBloodTypeButton()
	{
		DataMgr.Instance.SetBloodEffectFlag(!DataMgr.Instance.GetBloodEffectFlag());
		SyncBloodEffect();
	}

	/// <summary>
	/// Inverse of the mapping used when the popup opens. For example, a slider at 0.5 gives 0.2 +
	/// 0.8 × 0.5 = 0.6.
	/// </summary>
	public void OnClickJoystickSensitivity()
	{
		float calcSensitivity = 0.2f + ((1.0f - 0.2f) * _joystickSensitivitySlider.value);
		// Anything above 0.99 snaps to 1.0. For example, a slider at 0.99 gives 0.992, which
		// becomes 1.0 and is shown as 1 and 0.
		if (calcSensitivity > 0.99f)
		{
			calcSensitivity = 1.0f;
		}
		_joystickSensitivityNumberCtrl.SetNumber((int)calcSensitivity, (int)(calcSensitivity * 100) % 100);
		DataMgr.Instance.SetJoystickSensitivity(calcSensitivity);
	}

	public void OnClickJoystickSize()
	{
		// For example, a slider at 0.5 gives 0.5 + 0.5 × 0.5 = 0.75; the preview image scales at
		// once, and the real joystick is resynced in OnClickOptionSubpopupExit.
		float calcSize = 0.5f + ((1.0f - 0.5f) * _joystickSizeSlider.value);
		DataMgr.Instance.SetJoystickScale(calcSize);
		_joystickImage.transform.localScale = Vector3.one * calcSize;
	}

	/// <summary>
	/// Only runs when this clear is a new highest level and some skill is still locked. It lays out
	/// the bar for the stretch of levels that leads to the next skill-unlock level, and readies the
	/// cursor to advance by one level.
	/// </summary>
	private void SetSkillOpenStateInfo()
	{
		if (InGameMgr.instance.BeforeLastClearLevel() < InGameMgr.instance.GetCurrentLevel() && !DataMgr.Instance.GetAllSkillOpen())
		{
			int targetSkillOpenLevel = -1;
			int startLevel = DataMgr.Instance.GetSkillOpenLevel(0);
			// Finds the first unlock level at or above the current level; that segment starts one
			// level after the previous unlock level, or at 0. For example, unlock levels [4, 9]
			// and current level 6 give start 5 and target 9.
			for (int i = 0; i < DataMgr.Instance.GetSkillOpenLevelListCount(); ++i)
			{
				if (InGameMgr.instance.GetCurrentLevel() <= DataMgr.Instance.GetSkillOpenLevel(i))
				{
					if (i > 0)
					{
						startLevel = DataMgr.Instance.GetSkillOpenLevel(i - 1) + 1;
					}
					else
					{
						startLevel = 0;
					}
					targetSkillOpenLevel = DataMgr.Instance.GetSkillOpenLevel(i);
					break;
				}
			}

			if (targetSkillOpenLevel != -1)
			{
				// Continuing the example: 9 - 5 + 1 = 5 levels, each L/5 long, with the current
				// level at local index 1.
				int levelCount = targetSkillOpenLevel - startLevel + 1;
				float levelLen = _playerIconRunLength / levelCount;
				int currentLocalLevelIdx = InGameMgr.instance.GetCurrentLevel() - startLevel;

				// One tick is cloned per inner boundary, so the 5-level segment gets 4 ticks at
				// L/5, 2L/5, 3L/5 and 4L/5.
				for (int idx = 0; idx < levelCount - 1; ++idx)
				{
					GameObject tempObj = Instantiate(_skillOpenLevelPoint, _skillOpenLevelPoint.transform.parent);
					RectTransform tempRT = tempObj.GetComponent<RectTransform>();
					float xPos = _playerIconCursirFirstX + levelLen * (idx + 1);
					tempRT.anchoredPosition3D = new Vector3(xPos, _skillOpenLevelPointRT.anchoredPosition3D.y, _skillOpenLevelPointRT.anchoredPosition3D.z);
					tempObj.SetActive(true);
				}

				// The cursor will move from L/5 to 2L/5. It and the fill are set to the start now,
				// and _isChanging is forced false so that the move waits for
				// StartPlayerLevelEffect after the stars.
				MyUtil.InitValueWithTimeRatio(ref _playerLevelEffectInfo, levelLen * currentLocalLevelIdx, levelLen * (currentLocalLevelIdx + 1), 1.0f, 0.2f, 0.0f, 0.0f);
				_playerIconCursirRT.anchoredPosition3D = new Vector3(_playerIconCursirFirstX + (levelLen * currentLocalLevelIdx), _playerIconCursirRT.anchoredPosition3D.y, _playerIconCursirRT.anchoredPosition3D.z);
				_playerExpBarImage.fillAmount = (levelLen * (currentLocalLevelIdx)) / _playerIconRunLength;
				_playerLevelEffectInfo._isChanging = false;
				_clearEffectDone = false;

				int skillIdx = DataMgr.Instance.GetOpenSkillInClearLevel(targetSkillOpenLevel);
				// If the target unlock level opens a new skill, its icon is previewed at its
				// unlock level, clamped to 0 or more; otherwise the level-up icon stands in.
				if ((InGameMgr.SkillType)skillIdx != InGameMgr.SkillType.EndIdx)
				{
					_skillOpenIconBGImage.sprite = _skillIconSpriteListCtrl.GetSkillIconBGSprite(skillIdx);
					int skillLevel = DataMgr.Instance.GetOpenSkillLevelInClearLevel(targetSkillOpenLevel, skillIdx);
					if (skillLevel < 0)
					{
						skillLevel = 0;
					}
					_skillOpenIconImage.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite(skillIdx, skillLevel);

					_skillLevelUpIcon.SetActive(false);
					_skillOpenIcon.SetActive(true);
				}
				else
				{
					_skillLevelUpIcon.SetActive(true);
					_skillOpenIcon.SetActive(false);
				}

				_playerLevelInfo.SetActive(true);

				bool tempNewSelect = DataMgr.Instance.GetSelectSkillInClearLevel(InGameMgr.instance.GetCurrentLevel());
				if (tempNewSelect)
				{
					_skillNewSelectSkillNoti.SetActive(true);
				}
			}
			else
			{
				_playerLevelInfo.SetActive(false);
			}
		}
		else
		{
			_playerLevelInfo.SetActive(false);
		}
	}

	/// <summary>
	/// Alternative bar setup that runs on experience rather than level ticks. It fills from the old
	/// experience toward old plus gained experience, with the start held until _isChanging is set.
	/// </summary>
	private void SetPlayerLevelInfo()
	{
		InGameMgr.PlayerLevelUpInfo infoInfo = InGameMgr.instance.GetLevelUpInfo();
		MyUtil.InitValueWithTimeRatio(ref _playerLevelEffectInfo, infoInfo.beforeExp, infoInfo.beforeExp + infoInfo.addExp, 1.0f, 0.2f, 0.0f, 0.0f);
		_playerLevelInfo.SetActive(true);
		float needExp = DataMgr.Instance.GetLevelUpExpWithLevel(infoInfo.beforeLevel);
		_playerExpBarImage.fillAmount = (infoInfo.beforeExp) / needExp;
		_playerLevelEffectInfo._isChanging = false;
		_clearEffectDone = false;

		if (infoInfo.newSelectSkill)
		{
			_skillNewSelectSkillNoti.SetActive(true);
		}
	}

	/// <summary>
	/// Escape (the Android back key) first dismisses a tutorial waiting for OK. Otherwise, unless
	/// an animation is running, it triggers the action that fits the open popup: opening the menu,
	/// closing nested menus, exiting, going next or cancelling a continue.
	/// </summary>
	private void UpdateAndroidBackButton()
	{
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			if (TutorialMgr.Instance.WaitOkButton())
			{
				TutorialMgr.Instance.EndTutorial(TutorialData.CompleteType.OKButton);
			}
			else if (!_waitButtonAnimation)
			{
				switch (_popupType)
				{
					case InGamePopupType.None:
						OnClickMenuButton();
						break;
					case InGamePopupType.Menu:
						if (_skillButtonSettingPopup.activeSelf)
						{
							OnClickSkillSettingPopupClose();
						}
						else if (_optionSubPopup.activeSelf)
						{
							OnClickOptionSubpopupExit();
						}
						else
						{
							OnClickResumeButton();
						}
						break;
					case InGamePopupType.Fail_Dead:
						OnClickEXITButton();
						break;
					case InGamePopupType.Fail_Arrow:
						OnClickEXITButton();
						break;
					case InGamePopupType.Success:
						OnClickNextButton();
						break;
					case InGamePopupType.Review:
						OnClickReviewPopupEnd();
						break;
					case InGamePopupType.ModeEnd:
						OnClickEXITButton();
						break;
					case InGamePopupType.Continue:
						OnClickContinueCancel();
						break;
				}
			}
		}
	}

	#region UpdateFunc
	/// <summary>
	/// Called every frame from Update: it advances the backdrop fade, then each popup's own
	/// animation.
	/// </summary>
	private void UpdatePopupAni()
	{
		if (_popupPanelAniInfo._isChanging)
		{
			MyUtil.UpdateValueWithTimeRatio(ref _popupPanelAniInfo, Time.deltaTime);
			_popupPanelImg.color = new Color(_popupPanelImg.color.r, _popupPanelImg.color.g, _popupPanelImg.color.b, _popupPanelAniInfo._currentV);
		}
		UpdateMenuPopupButtonsAnimation();
		UpdateFailPopupAnimation();
		UpdateSuccessPopupAnimation();
		UpdateReviewPopupAnimation();
		UpdateSkillOpenStateAnimation();
	}

	/// <summary>
	/// Moves all four buttons every frame while the exit button's X animation runs; they share
	/// timing with it.
	/// </summary>
	private void UpdateMenuPopupButtonsAnimation()
	{
		if (_exitButtonMoveInfo._isChanging)
		{
			MyUtil.UpdateValueWithTimeRatio(ref _exitButtonMoveInfo, Time.deltaTime);
			MyUtil.UpdateValueWithTimeRatio(ref _exitButtonMoveYInfo, Time.deltaTime);
			_exitRectTranform.anchoredPosition3D = new Vector3(_exitButtonMoveInfo._currentV, _exitButtonMoveYInfo._currentV, _exitRectTranform.anchoredPosition3D.z);

			MyUtil.UpdateValueWithTimeRatio(ref _resumeButtonMoveInfo, Time.deltaTime);
			MyUtil.UpdateValueWithTimeRatio(ref _resumeButtonMoveYInfo, Time.deltaTime);
			_resumeRectTranform.anchoredPosition3D = new Vector3(_resumeButtonMoveInfo._currentV, _resumeButtonMoveYInfo._currentV, _resumeRectTranform.anchoredPosition3D.z);

			MyUtil.UpdateValueWithTimeRatio(ref _restartButtonMoveInfo, Time.deltaTime);
			MyUtil.UpdateValueWithTimeRatio(ref _restartButtonMoveYInfo, Time.deltaTime);
			_restartRectTranform.anchoredPosition3D = new Vector3(_restartButtonMoveInfo._currentV, _restartButtonMoveYInfo._currentV, _restartRectTranform.anchoredPosition3D.z);

			MyUtil.UpdateValueWithTimeRatio(ref _optionButtonMoveInfo, Time.deltaTime);
			MyUtil.UpdateValueWithTimeRatio(ref _optionButtonMoveYInfo, Time.deltaTime);
			_optionRectTranform.anchoredPosition3D = new Vector3(_optionButtonMoveInfo._currentV, _optionButtonMoveYInfo._currentV, _optionRectTranform.anchoredPosition3D.z);

			if (!_exitButtonMoveInfo._isChanging)
			{
				// Matching the X target against the corner X is what marks a close; the object
				// hiding and the unpause happen only on that path, and an open simply releases
				// input.
				_waitButtonAnimation = false;

				// 팝업 창을 닫는 방식인 경우 팝업을 닫아 줘야 한다.
				if (_exitButtonMoveInfo._targetV == _menuPopupButtonStartX)
				{
					InGameMgr.instance.SetPause(false);
					_menuPopup.SetActive(false);
					_popupPanel.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// At scale index 1 the popup has just opened. Any other index means it has closed, and the
	/// choice stored in _selectContinue decides what follows.
	/// </summary>
	public void NoticeContinuePopupAniEnd()
	{
		if (_continuePopupMovingCtrl.GetCurrentScaleIdx() == 1)
		{
			// 카운트 시작만.
			_continuePopupCountNumber.SetChangeTargetNumber(0, 1.0f);
		}
		else
		{
			_popupPanel.SetActive(false);
			_continuePopup.SetActive(false);
			_waitButtonAnimation = false;

			switch (_selectContinue)
			{
				case ContinueGameType.None:
					SetActivePopup(InGamePopupType.ModeEnd, true);
					break;
				case ContinueGameType.Ads:
					// For an ad continue, the info text slides in and a sound plays; the arrow
					// reward follows when the text finishes its moves.
					_continuePopupAdsInfoText.SetActive(true);
					_continuePopupAdsInfoTextCtrl.SetPosition(0);
					_continuePopupAdsInfoTextCtrl.StartMove(1, 0, 0.06f, 0.8f);
					SoundMgr.Instance.PlayFX(SoundMgr.FXType.getPotion, 1.0f);
					break;
				case ContinueGameType.Gold:
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// The countdown reaching 0 behaves like the cancel button, which leads to the ModeEnd results.
	/// </summary>
	public void NoticeContinueCountEnd()
	{
		OnClickContinueCancel();
	}

	/// <summary>
	/// The info text moves 0, then 1, then 2. Reaching 1 starts the move to 2. Reaching 2 hides the
	/// text and, in Story mode only, plays the add effect and grants the continue arrows.
	/// </summary>
	public void NoticeAdsInfoTextMovingEnd()
	{
		if (_continuePopupAdsInfoTextCtrl.GetCurrentPosition() == 1)
		{
			_continuePopupAdsInfoTextCtrl.StartMove(2, 3.0f, _menuPopupCloseElaR, _menuPopupCloseElaTiming);
		}
		else if (_continuePopupAdsInfoTextCtrl.GetCurrentPosition() == 2)
		{
			// 화살 추가.
			_continuePopupAdsInfoText.SetActive(false);
			if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Story)
			{
				SoundMgr.Instance.PlayFX(SoundMgr.FXType.addArrow, 1.0f);
				SoundMgr.Instance.PlayFX(SoundMgr.FXType.magicShield, 1.0f);
				_arrowAddEffect.SetActive(true);
				_arrowAddParticle.Play();
				InGameMgr.instance.ContinueArrowUp();
			}
		}
	}

	/// <summary>
	/// Defence new-record sequence, advanced once per frame from UpdateFailPopupAnimation. It runs
	/// Ready, then CurrentNumberUp (started when the slide-in ends), then NewBestEffect, then
	/// optionally MedalEffect, then End. NoRecord and End do nothing.
	/// </summary>
	private void UpdateNewRecordEffect()
	{
		switch (_modeRecordChangeInfo.state)
		{
			case ModeRecordChangeInfo.ModeRecordChangeState.NoRecord:
				// 기록 갱신 안됨.
				break;
			case ModeRecordChangeInfo.ModeRecordChangeState.Ready:
				// 기록 갱신 처리
				break;
			case ModeRecordChangeInfo.ModeRecordChangeState.CurrentNumberUp:
				// When the score count-up finishes, the coin sound stops and a 0.8 second wait
				// starts, measured in game delta time.
				if (!_modeCurrentScoreNumberMgr.ChangingNumber())
				{
					SoundMgr.Instance.StopFX((int)SoundMgr.ActiveFXSoundUintType.GoldCoin);
					_modeRecordChangeInfo.delayTime = 0.8f;
					_modeRecordChangeInfo.state = ModeRecordChangeInfo.ModeRecordChangeState.NewBestEffect;
				}
				break;
			case ModeRecordChangeInfo.ModeRecordChangeState.NewBestEffect:
				if (_modeRecordChangeInfo.delayTime > 0.0f)
				{
					_modeRecordChangeInfo.delayTime -= InGameMgr.instance.GetInGameDeltaTime();
					if (_modeRecordChangeInfo.delayTime <= 0.0f)
					{
						// After the wait, the best score jumps to the new score with particles, an
						// animator trigger and a sound. Then the sequence either waits on the
						// medal change or finishes.
						_modeBestScoreNumberMgr.SetNumber(InGameMgr.instance.GetModeScore());
						_modeNewBestEffect.SetActive(true);
						_modeNewBesetEffectParticle.Play();
						_modeBestScoreAnimator.SetTrigger("tNew");
						SoundMgr.Instance.PlayFX(SoundMgr.FXType.newRecord, 1.0f);
						if (_modeRecordChangeInfo.changeMedal)
						{
							_defenceMedalCtrl.PlayChangeEffect(1.2f, _modeRecordChangeInfo.newRankIdx);
							_modeRecordChangeInfo.state = ModeRecordChangeInfo.ModeRecordChangeState.MedalEffect;
						}
						else
						{
							EndModeRecordChangeState();
						}
					}
				}
				break;
			case ModeRecordChangeInfo.ModeRecordChangeState.MedalEffect:
				if (!_defenceMedalCtrl.ChangingRank())
				{
					// Once the medal change ends, the new rank is reported as a ModeGrade
					// achievement for this difficulty.
					MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.ModeGrade, DataMgr.Instance.GetDefenceDifficulty(), _modeRecordChangeInfo.newRankIdx);
					EndModeRecordChangeState();
				}
				break;
			case ModeRecordChangeInfo.ModeRecordChangeState.End:
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Final step of the record sequence, on both the new-record and no-record paths. It shows the
	/// next-grade hint when not at the top rank and flies the defence reward coins.
	/// </summary>
	private void EndModeRecordChangeState()
	{
		_modeRecordChangeInfo.state = ModeRecordChangeInfo.ModeRecordChangeState.End;
		if (!_modeRecordChangeInfo.highestRank)
		{
			SetActiveNextDefenceGrade();
		}

		if (GetRewardGoldSum() > 0)
		{
			CreateModeRewardEffect();
		}
	}

	private void CreateModeRewardEffect()
	{
		_goldCoinUICtrl.SetUIInfo(_uiCamera, _uiPanelRT.rect.width, _uiPanelRT.rect.height);
		Vector3 screenPos = MyUtil.GetScreenPosition(_uiCamera, _modeScoreBGRT, _uiPanelRT.rect.width, _uiPanelRT.rect.height);
		// Coins start at the score background's screen position, shifted by (60, 25).
		screenPos += new Vector3(60.0f, 25.0f);
		_goldCoinUICtrl.DelayCreateGoldGetEffect(screenPos, GetRewardGoldSum(), 0.4f, 0);
	}

	private void SetActiveNextDefenceGrade()
	{
		_defenceNextGrade.SetActive(true);
	}

	/// <summary>
	/// The record sequence is advanced first, every frame, even when no slide is running. The slide
	/// then moves the fail popup and, while ModeEnd is open, drags the level panel by the same
	/// offset from its resting y.
	/// </summary>
	private void UpdateFailPopupAnimation()
	{
		UpdateNewRecordEffect();
		if (_failPopupMoveInfo._isChanging)
		{
			MyUtil.UpdateValueWithTimeRatio(ref _failPopupMoveInfo, Time.deltaTime);
			_failPopupRectTranform.anchoredPosition3D = new Vector3(_failPopupRectTranform.anchoredPosition3D.x, _failPopupMoveInfo._currentV, _failPopupRectTranform.anchoredPosition3D.z);
			if (_popupType == InGamePopupType.ModeEnd)
			{
				float yMoveDelta = _failPopupRectTranform.anchoredPosition3D.y - _failPopupYPos;
				_playerLevelInfoTransform.anchoredPosition3D = new Vector3(_playerLevelInfoTransform.anchoredPosition3D.x, _playerLevelInfoYPos + yMoveDelta, _playerLevelInfoTransform.anchoredPosition3D.z);
			}

			if (!_failPopupMoveInfo._isChanging)
			{
				_waitButtonAnimation = false;

				// A finished close unpauses and hides the popup. If an ad continue was chosen, the
				// info text starts here, since that path closes the fail popup rather than the
				// continue popup.
				if (_failPopupMoveInfo._targetV == _failPopupStartYPos)
				{
					InGameMgr.instance.SetPause(false);
					_failPopup.SetActive(false);
					_popupPanel.SetActive(false);

					if (_selectContinue == ContinueGameType.Ads)
					{
						_continuePopupAdsInfoText.SetActive(true);
						_continuePopupAdsInfoTextCtrl.SetPosition(0);
						_continuePopupAdsInfoTextCtrl.StartMove(1, 0, 0.06f, 0.8f);
						SoundMgr.Instance.PlayFX(SoundMgr.FXType.getPotion, 1.0f);
					}
				}
				else if (_popupType == InGamePopupType.ModeEnd && _modeRecordChangeInfo.newRecord)
				{
					// The difference between scores is passed as the second argument of the
					// count-up, rising with the gap: a gap of 1500 becomes 3000, any gap from 2000
					// up to 3999 becomes 4000, and 5000 or more is passed unchanged.
					int calcCount = InGameMgr.instance.GetModeScore() - InGameMgr.instance.GetModeBeforeBestScore();
					if (calcCount < 2000)
					{
						calcCount *= 2;
					}
					else if (calcCount < 4000)
					{
						calcCount = 4000;
					}
					_modeCurrentScoreNumberMgr.SetChangeTargetNumber(InGameMgr.instance.GetModeScore(), calcCount);
					_modeRecordChangeInfo.state = ModeRecordChangeInfo.ModeRecordChangeState.CurrentNumberUp;
					SoundMgr.Instance.PlayFX(SoundMgr.FXType.goldCoin);

					if (_playerLevelInfo.activeSelf)
					{
						_playerLevelEffectInfo._isChanging = true;
					}
				}
				else if (_popupType == InGamePopupType.ModeEnd)
				{
					// Without a new record the sequence ends at once, and the level bar starts if
					// it is shown.
					EndModeRecordChangeState();
					if (_playerLevelInfo.activeSelf)
					{
						_playerLevelEffectInfo._isChanging = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// The level panel always follows the success popup's slide. A finished open starts the star
	/// reveal; a finished close hands over to the review popup if one is waiting.
	/// </summary>
	private void UpdateSuccessPopupAnimation()
	{
		if (_successPopupMoveInfo._isChanging)
		{
			MyUtil.UpdateValueWithTimeRatio(ref _successPopupMoveInfo, Time.deltaTime);
			_successPopupRectTranform.anchoredPosition3D = new Vector3(_successPopupRectTranform.anchoredPosition3D.x, _successPopupMoveInfo._currentV, _successPopupRectTranform.anchoredPosition3D.z);
			float yMoveDelta = _successPopupRectTranform.anchoredPosition3D.y - _successPopupYPos;
			_playerLevelInfoTransform.anchoredPosition3D = new Vector3(_playerLevelInfoTransform.anchoredPosition3D.x, _playerLevelInfoYPos + yMoveDelta, _playerLevelInfoTransform.anchoredPosition3D.z);

			if (!_successPopupMoveInfo._isChanging)
			{
				_waitButtonAnimation = false;

				if (_successPopupMoveInfo._targetV == _successPopupStartYPos)
				{
					_successPopup.SetActive(false);
					if (InGameMgr.instance.GetWaitingReviewPopup())
					{
						// The "review shown" flag is saved locally and pushed to cloud options
						// before the review popup opens, so it is not offered again.
						DataMgr.Instance.SaveShowReviewPopup();
						PluginMgr.Instance.SaveNPCloudData(PluginMgr.SaveCloudType.Option);
						SetActivePopup(InGamePopupType.Review, true);
					}
					else
					{
						_popupPanel.SetActive(false);
					}
				}
				else
				{
					_successPopupStar_1.SetActive(true);
					SoundMgr.Instance.PlayFX(SoundMgr.FXType.star, 1.0f);
					StartCoroutine(WaitSuccessPopupStarActive());
					if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Story)
					{
						// Counted when the success popup has finished sliding in, not when the
						// popup is first requested.
						DataMgr.Instance.CheckLevelClearCount();
					}
				}
			}
		}
	}

	/// <summary>
	/// Scales the review popup. Only a finished close (target 0.3, not 1) clears the waiting flag,
	/// hides both sub-popups and removes the backdrop.
	/// </summary>
	private void UpdateReviewPopupAnimation()
	{
		if (_reviewPopupMoveInfo._isChanging)
		{
			MyUtil.UpdateValueWithTimeRatio(ref _reviewPopupMoveInfo, Time.deltaTime);
			_reviewPopupRT.localScale = new Vector3(_reviewPopupMoveInfo._currentV, _reviewPopupMoveInfo._currentV, _reviewPopupMoveInfo._currentV);

			if (!_reviewPopupMoveInfo._isChanging && _reviewPopupMoveInfo._targetV != 1.0f)
			{
				InGameMgr.instance.SetWaitingReviewPopup(false);
				_reviewPopupCtrl.SetActiveFeedbackPopup(false);
				_reviewPopupCtrl.SetActiveRatingPopup(false);
				_reviewPopup.SetActive(false);
				_popupPanel.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Registered on ribbon 0 only; all ribbons move with the same settings, so the first one
	/// ending starts the level effect once.
	/// </summary>
	public void NoticeSuccessStarHeroMovingEnd()
	{
		StartPlayerLevelEffect();
	}

	/// <summary>
	/// Only on Hard difficulty: shows one ribbon per earned star, sliding from position 1 to 0, and
	/// returns true so that the caller waits for the ribbon callback.
	/// </summary>
	private bool StartSuccessPopupHeroRibbonAni()
	{
		if (DataMgr.Instance.GetCurrentDifficulty() == (int)DataMgr.DifficultyType.Hard)
		{
			_successPopupStarHeroRibbonCtrl[0].AddNoticeMovingEnd(NoticeSuccessStarHeroMovingEnd);

			for (int idx = 0; idx < _successStarCount; ++idx)
			{
				_successPopupStarHeroRibbonArr[idx].SetActive(true);
				_successPopupStarHeroRibbonCtrl[idx].SetPosition(1);
				_successPopupStarHeroRibbonCtrl[idx].StartMove(0, 0.0f, 0.1f, 0.6f);
			}
			SoundMgr.Instance.PlayFX(SoundMgr.FXType.hardStar, 1.0f);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Skipped during replays. With the level bar visible, its cursor animation starts and
	/// finishing it pays the gold; otherwise the star gold is paid at once and the story rank is
	/// reported as an achievement.
	/// </summary>
	private void StartPlayerLevelEffect()
	{
		if (!DataMgr.Instance._replayDataMgr.NowReplaying())
		{
			if (_playerLevelInfo.activeSelf)
			{
				_playerLevelEffectInfo._isChanging = true;
				SoundMgr.Instance.PlayFX(SoundMgr.FXType.goldCoin);
			}
			else
			{
				SetClearEffectDone();
				MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.ModeGrade, 100, DataMgr.Instance.GetStoryRank());
			}
		}
	}

	/// <summary>
	/// Defence pays by score; otherwise gold comes only from a star reward for this clear (reward
	/// not -1), and 0 when there is none.
	/// </summary>
	private int GetRewardGoldSum()
	{
		if (InGameMgr.instance.NowDefenceMode())
		{
			return DataMgr.Instance.GetDefenceReward(InGameMgr.instance.GetModeScore());
		}
		else
		{
			if (InGameMgr.instance._currentStarRewardInfo.reward != -1)
			{
				return InGameMgr.instance._currentStarRewardInfo.goldCount.GetValue();
			}
			else
			{
				return 0;
			}
		}
	}

	/// <summary>
	/// Runs its payout only once per clear because of _clearEffectDone. It flies coins from each
	/// star that earns gold, staggered by delay index, and sets the gold counter speed from how
	/// many stars pay.
	/// </summary>
	private void SetClearEffectDone()
	{
		if (!_clearEffectDone)
		{
			_clearEffectDone = true;
			if (InGameMgr.instance._currentStarRewardInfo.reward != -1)
			{
				int delayCount = 0;
				if (InGameMgr.instance._currentStarRewardInfo.reward == 0)	// 쉬움일 때 골드 가지고 옴.
				{
					// For example, 3 stars with easyFirstStar 1: stars at index 1 and 2 each pay
					// the configured amount, with delays 0.5 and 1.0 seconds, and a counter time
					// of (3 - 1) × 0.6 = 1.2.
					int calcTime = _successStarCount - InGameMgr.instance._currentStarRewardInfo.easyFirstStar;
					_goldCoinUICtrl.SetGoldNumberSpeed(1.0f, calcTime * 0.6f);
					for (int i = 0; i < _successStarCount; ++i)
					{
						if (i >= InGameMgr.instance._currentStarRewardInfo.easyFirstStar)
						{
							AddGoldGetEffect(i, DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSettingData.AddGold), delayCount);
							++delayCount;
						}
					}
				}
				else	// 어려움일 때
				{
					// 코인 시간 정하기
					int calcTime = _successStarCount - InGameMgr.instance._currentStarRewardInfo.hardFirstStar;
					if (InGameMgr.instance._currentStarRewardInfo.easyFirstStar != -1)	// 쉬움 클리어 안한 경우
					{
						calcTime = Mathf.Max(_successStarCount - InGameMgr.instance._currentStarRewardInfo.hardFirstStar, _successStarCount - InGameMgr.instance._currentStarRewardInfo.easyFirstStar);
					}
					_goldCoinUICtrl.SetGoldNumberSpeed(1.0f, calcTime * 0.6f);

					// A star can pay once for passing easyFirstStar and once more for passing
					// hardFirstStar. For example, 3 stars with easyFirstStar 2 and hardFirstStar 0
					// pay one amount at index 0 and index 1, and two amounts at index 2.
					for (int i = 0; i < _successStarCount; ++i)
					{
						int calcSum = 0;
						if (i >= InGameMgr.instance._currentStarRewardInfo.easyFirstStar)
						{
							calcSum += DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSettingData.AddGold);
						}
						if (i >= InGameMgr.instance._currentStarRewardInfo.hardFirstStar)
						{
							calcSum += DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSettingData.AddGold);
						}
						if (calcSum > 0)
						{
							AddGoldGetEffect(i, calcSum, delayCount);
							++delayCount;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Opens the gold panel with auto-close and converts the world pickup's screen position into
	/// panel space before spawning coins.
	/// </summary>
	public void CreateGoldEffectAtInGameWorld(Vector3 screenPos, int gold)
	{
		SetActiveGoldUI(true, true);
		Vector3 uiPos = MyUtil.GetScreenToUIPoint(screenPos, _uiPanelRT.rect.width, _uiPanelRT.rect.height);
		_goldCoinUICtrl.SetUIInfo(_uiCamera, _uiPanelRT.rect.width, _uiPanelRT.rect.height);
		_goldCoinUICtrl.CreateGoldGetEffect(uiPos, gold, 0, 0.7f);
	}

	/// <summary>
	/// Used by StoreMgr and the doubling path. It spawns coins at a UI element's screen position
	/// with no delay.
	/// </summary>
	public void CreateGoldAddEffect(int count, RectTransform rt)
	{
		_goldCoinUICtrl.SetUIInfo(_uiCamera, _uiPanelRT.rect.width, _uiPanelRT.rect.height);
		Vector3 screenPos = MyUtil.GetScreenPosition(_uiCamera, rt, _uiPanelRT.rect.width, _uiPanelRT.rect.height);
		_goldCoinUICtrl.CreateGoldGetEffect(screenPos, count, 0, 1.0f);
	}

	private void AddGoldGetEffect(int starIdx, int goldNumber, int delayIdx)
	{
		_goldCoinUICtrl.SetUIInfo(_uiCamera, _uiPanelRT.rect.width, _uiPanelRT.rect.height);
		Vector3 screenPos = MyUtil.GetScreenPosition(_uiCamera, _successPopupStarRT[starIdx], _uiPanelRT.rect.width, _uiPanelRT.rect.height);
		// Delay is 0.5 + 0.5 × delayIdx, so successive paying stars launch at 0.5, 1.0 and 1.5
		// seconds.
		_goldCoinUICtrl.DelayCreateGoldGetEffect(screenPos, goldNumber, 0.5f + delayIdx * 0.5f, starIdx);
	}

	/// <summary>
	/// Shows one further star every 0.5 seconds while the earned count allows, restarting itself
	/// each time. After the last star it starts the Hard ribbons or, without them, the level
	/// effect.
	/// </summary>
	private IEnumerator WaitSuccessPopupStarActive()
	{
		yield return new WaitForSeconds(0.5f);
		if (!_successPopupStar_2.activeSelf && 2 <= _successStarCount)
		{
			_successPopupStar_2.SetActive(true);
			SoundMgr.Instance.PlayFX(SoundMgr.FXType.star, 1.0f);
			StartCoroutine(WaitSuccessPopupStarActive());
		}
		else if (_successPopupStar_2.activeSelf && !_successPopupStar_3.activeSelf && _successStarCount == 3)
		{
			_successPopupStar_3.SetActive(true);
			SoundMgr.Instance.PlayFX(SoundMgr.FXType.star, 1.0f);
			StartCoroutine(WaitSuccessPopupStarActive());
		}
		else
		{
			if (!StartSuccessPopupHeroRibbonAni())
			{
				StartPlayerLevelEffect();
			}
		}
	}

	/// <summary>
	/// Advances the level cursor and fill together, with fill = offset / run length. When the move
	/// ends, a skill unlocked by this exact level gets the level-up effect and icon, and then the
	/// gold payout runs.
	/// </summary>
	private void UpdateSkillOpenStateAnimation()
	{
		if (_playerLevelEffectInfo._isChanging)
		{
			MyUtil.UpdateValueWithTimeRatio(ref _playerLevelEffectInfo, Time.deltaTime);
			_playerIconCursirRT.anchoredPosition3D = new Vector3(_playerIconCursirFirstX + _playerLevelEffectInfo._currentV, _playerIconCursirRT.anchoredPosition3D.y, _playerIconCursirRT.anchoredPosition3D.z);
			_playerExpBarImage.fillAmount = _playerLevelEffectInfo._currentV / _playerIconRunLength;

			if (!_playerLevelEffectInfo._isChanging)
			{
				SoundMgr.Instance.StopFX((int)SoundMgr.ActiveFXSoundUintType.GoldCoin);
				int skillIdx = DataMgr.Instance.GetOpenSkillInClearLevel(InGameMgr.instance.GetCurrentLevel());
				if ((InGameMgr.SkillType)skillIdx != InGameMgr.SkillType.EndIdx)
				{
					_playerLevelUpEffect.SetActive(true);
					SoundMgr.Instance.PlayFX(SoundMgr.FXType.addArrow, 1.0f);
					int skillLevel = DataMgr.Instance.GetSkillLevel((InGameMgr.SkillType)skillIdx);
					_skillIconImg.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite(skillIdx, skillLevel);
					_skillIconBGImg.sprite = _skillIconSpriteListCtrl.GetSkillIconBGSprite(skillIdx);
					_skillOpenCanvas.SetActive(true);
					_skillOpenEffect.SetActive(true);
				}

				SetClearEffectDone();
			}
		}
	}

	/// <summary>
	/// Experience version of the bar update. Past the current level's requirement it shows the
	/// overflow against the next level; for example, need 100, value 130 and next 200 give a fill
	/// of 0.15.
	/// </summary>
	private void UpdatePlayerLevelAnimation()
	{
		if (_playerLevelEffectInfo._isChanging)
		{
			MyUtil.UpdateValueWithTimeRatio(ref _playerLevelEffectInfo, Time.deltaTime);
			InGameMgr.PlayerLevelUpInfo infoInfo = InGameMgr.instance.GetLevelUpInfo();
			float needExp = DataMgr.Instance.GetLevelUpExpWithLevel(infoInfo.beforeLevel);
			if (_playerLevelEffectInfo._currentV < needExp)
			{
				_playerExpBarImage.fillAmount = (_playerLevelEffectInfo._currentV) / needExp;
			}
			else
			{
				float afterMaxExp = DataMgr.Instance.GetLevelUpExpWithLevel(infoInfo.beforeLevel + 1);
				_playerExpBarImage.fillAmount = (_playerLevelEffectInfo._currentV - needExp) / afterMaxExp;
			}

			if (!_playerLevelEffectInfo._isChanging)
			{
				int skillIdx = InGameMgr.instance.GetLevelUpInfo().newOpenSkill;
				if ((InGameMgr.SkillType)skillIdx != InGameMgr.SkillType.EndIdx)
				{
					_skillIconImg.sprite = _skillIconSpriteListCtrl.GetSkillIconSprite(skillIdx, 0);
					_skillIconBGImg.sprite = _skillIconSpriteListCtrl.GetSkillIconBGSprite(skillIdx);
					_skillOpenCanvas.SetActive(true);
					_skillOpenEffect.SetActive(true);
				}

				SetClearEffectDone();
			}
		}
	}
	#endregion

	#region SkillOption_ButtonFlow

	/// <summary>
	/// In hold mode DetailedAngle is active only while pressed. Touch down turns it on and hides
	/// the gauge, and touch up reverses both.
	/// </summary>
	public void TouchDownDetailedAngleButton()
	{
		if (DataMgr.Instance.GetDetaileButtonHold())
		{
			InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.DetailedAngle, true);
			_skillDetailedAngleGauge.SetActive(false);
		}
	}
	public void TouchUpDetailedAngleButton()
	{
		if (DataMgr.Instance.GetDetaileButtonHold())
		{
			InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.DetailedAngle, false);
			_skillDetailedAngleGauge.SetActive(true);
		}
		else
		{
			// In toggle mode a release flips the state. The gauge takes the old active value, so
			// it shows exactly when the skill has just turned off.
			bool activeInfo = InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.DetailedAngle);
			InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.DetailedAngle, !activeInfo);
			_skillDetailedAngleGauge.SetActive(activeInfo);
		}
	}

	public void TouchExitDetailedAngleButton()
	{
	}

	public void TouchEnterDetailedAngleButton()
	{
	}

	/// <summary>
	/// Called by InGameMgr when a skill changes state; each gauge overlay is shown while its skill
	/// is inactive. Concentrate's fill is updated every frame in Update instead.
	/// </summary>
	public void NoticeSkillActive(InGameMgr.SkillType type, bool active)
	{
		switch (type)
		{
			case InGameMgr.SkillType.DetailedAngle:
				_skillDetailedAngleGauge.SetActive(!active);
				break;
			case InGameMgr.SkillType.Penetrate:
				_skillPenetrateGauge.SetActive(!active);
				break;
			case InGameMgr.SkillType.Concentrate:
				break;
			case InGameMgr.SkillType.MultiShot:
				_skillMultiShotGauge.SetActive(!active);
				break;
			case InGameMgr.SkillType.BentShot:
				SyncBentShotButtonImg();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Only on a successful use: AutoAim starts the slot's progress bar with the ability's first
	/// value as its timer.
	/// </summary>
	public void OnClickAbilityNItemActiveButton(int idx)
	{
		if (InGameMgr.instance.UseAbilityNItem(idx))
		{
			SpecialEffectType type = InGameMgr.instance.GetCurrentAbilityNItemEffectType(idx);
			if (type == SpecialEffectType.AutoAim)
			{
				int tableIdx = InGameMgr.instance.GetCurrentUseAbilityNItemAbilityTableIdx(idx);
				float timer = DataMgr.Instance.GetAbilityValue1(tableIdx);
				_abilityNItemUseButtonStateCtrl[idx].SetProgressBarTimer(timer);
			}
		}
	}

	/// <summary>
	/// Replays ignore skill taps. Otherwise the tap flips Penetrate, with the gauge overlay shown
	/// while inactive.
	/// </summary>
	public void OnClickPenetrate()
	{
		if (DataMgr.Instance._replayDataMgr.NowReplaying())
		{
			return;
		}

		if (InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.Penetrate))
		{
			InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.Penetrate, false);
			_skillPenetrateGauge.SetActive(true);
		}
		else
		{
			InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.Penetrate, true);
			_skillPenetrateGauge.SetActive(false);
		}
	}

	public void OnClickConcentrate()
	{
		if (DataMgr.Instance._replayDataMgr.NowReplaying())
		{
			return;
		}

		InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.Concentrate, !InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.Concentrate));
	}

	public void OnClickMultiShot()
	{
		if (DataMgr.Instance._replayDataMgr.NowReplaying())
		{
			return;
		}

		if (InGameMgr.instance.GetSkillActive(InGameMgr.SkillType.MultiShot))
		{
			InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.MultiShot, false);
			_skillMultiShotGauge.SetActive(true);
		}
		else
		{
			InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.MultiShot, true);
			_skillMultiShotGauge.SetActive(false);
		}
	}

	/// <summary>
	/// Off shows the left arrow under the shadow; Left or Right shows only that arrow, unshadowed.
	/// </summary>
	public void SyncBentShotButtonImg()
	{
		switch (InGameMgr.instance.GetBentShotActiveState())
		{
			case InGameMgr.BentShotActiveState.Off:
				_skillBentShotShadow.SetActive(true);
				_skillBentShotLeft.SetActive(true);
				_skillBentShotRight.SetActive(false);
				break;
			case InGameMgr.BentShotActiveState.Left:
				_skillBentShotShadow.SetActive(false);
				_skillBentShotLeft.SetActive(true);
				_skillBentShotRight.SetActive(false);
				break;
			case InGameMgr.BentShotActiveState.Right:
				_skillBentShotShadow.SetActive(false);
				_skillBentShotLeft.SetActive(false);
				_skillBentShotRight.SetActive(true);
				break;
		}
	}

	/// <summary>
	/// InGameMgr advances the bent-shot state, and the button redraws from the new state.
	/// </summary>
	public void OnClickBentShot()
	{
		if (DataMgr.Instance._replayDataMgr.NowReplaying())
		{
			return;
		}

		InGameMgr.instance.ChangeBentShotActiveState();
		SyncBentShotButtonImg();
	}

	#endregion

	#region ButtonEvent
	public void OnClickMenuButton()
	{
		SetActivePopup(InGamePopupType.Menu, true);
	}

	/// <summary>
	/// True only on the Success popup for the configured review level before the review has ever
	/// been shown. It marks the review as waiting, which also makes the exit, restart and next
	/// handlers skip the interstitial check.
	/// </summary>
	private bool CheckReviewPopup()
	{
		if (_popupType == InGamePopupType.Success && DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSettingData.LastLevelForShowReviewPopup) == InGameMgr.instance.GetCurrentLevel()
			&& !DataMgr.Instance.GetShowReviewPopup())
		{
			InGameMgr.instance.SetWaitingReviewPopup(true);
			return true;
		}
		return false;
	}

	/// <summary>
	/// After an interstitial, it unpauses, restores music, resets the play counter and replays the
	/// interrupted button. With a positive minimum interval the reset counter keeps
	/// CheckFullScreenAds from showing a second ad on that replay.
	/// </summary>
	public void NoticeInterstitialClose()
	{
		InGameMgr.instance.SetPause(false);
		InGameMgr.instance.PlayBGM();
		PluginMgr.Instance.DeleteNoticeAdClose(NoticeInterstitialClose);
		DataMgr.Instance.InitInGamePlayCount();

		switch (_afterInterstitialPopupButtonType)
		{
			case ExitInGameType.None:
				break;
			case ExitInGameType.ExitMenu:
				OnClickEXITButton();
				break;
			case ExitInGameType.Restart:
				OnClickRestartButton();
				break;
			case ExitInGameType.Next:
				OnClickNextButton();
				break;
		}
	}

	/// <summary>
	/// An interstitial needs enough plays since the last ad, a loaded ad, no continue used this
	/// game, and progress past the configured no-ad level. If showing fails, the close handler is
	/// removed, because no close callback will come.
	/// </summary>
	private bool CheckFullScreenAds()
	{
		if (DataMgr.Instance.GetInGamePlayCount() >= DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSettingData.MinimumIntervalCountForAds)
			&& PluginMgr.Instance.InterstiltialReady()
			&& !InGameMgr.instance.IsUsedContinue()
			&& DataMgr.Instance.GetLastClearLevel() > DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSettingData.NotShowAdCount))
		{
			PluginMgr.Instance.AddNoticeAdClose(NoticeInterstitialClose);
			bool rewardState = PluginMgr.Instance.AdMobShowInterstitial();
			bool _runAd = rewardState;
			if (_runAd)
			{
				InGameMgr.instance.SetPause(true);
				SoundMgr.Instance.StopBGM();
				SoundMgr.Instance.StopFX();
			}
			else
			{
				PluginMgr.Instance.DeleteNoticeAdClose(NoticeInterstitialClose);
			}

			return _runAd;
		}
		return false;
	}

	/// <summary>
	/// Gives the review check, then the interstitial, the first chance. When an ad shows, the
	/// restart resumes from NoticeInterstitialClose. Fail and success popups close after a short
	/// delay while the restart starts at once.
	/// </summary>
	public void OnClickRestartButton()
	{
		if (!_waitButtonAnimation)
		{
			if (!CheckReviewPopup())
			{
				if (CheckFullScreenAds())
				{
					_afterInterstitialPopupButtonType = ExitInGameType.Restart;
					return;
				}
			}

			switch (_popupType)
			{
				case InGamePopupType.Menu:
					break;
				case InGamePopupType.Fail_Dead:
				case InGamePopupType.Fail_Arrow:
				case InGamePopupType.Success:
					StartCoroutine(WaitOffCurrentPopup());
					break;
				default:
					break;
			}

			InGameMgr.instance.SetPause(false);
			InGameMgr.instance.OnClickRestartButton();
		}
	}

	/// <summary>
	/// Same gating as restart, ending in InGameMgr's exit.
	/// </summary>
	public void OnClickEXITButton()
	{
		if (!_waitButtonAnimation)
		{
			if (!CheckReviewPopup())
			{
				if (CheckFullScreenAds())
				{
					_afterInterstitialPopupButtonType = ExitInGameType.ExitMenu;
					return;
				}
			}

			switch (_popupType)
			{
				case InGamePopupType.Menu:
					break;
				case InGamePopupType.Fail_Dead:
				case InGamePopupType.Fail_Arrow:
				case InGamePopupType.Success:
					StartCoroutine(WaitOffCurrentPopup());
					break;
				default:
					break;
			}

			InGameMgr.instance.SetPause(false);
			InGameMgr.instance.OnClickExitButton();
		}
	}

	/// <summary>
	/// Blocks input and closes the options sub-popup first, then closes the menu after a short
	/// delay so the button press can be seen.
	/// </summary>
	public void OnClickResumeButton()
	{
		if (!_waitButtonAnimation)
		{
			_waitButtonAnimation = true;
			SetActiveOptionSubPopup(false);
			StartCoroutine(WaitResumeButtonAnimation());
		}
	}

	private IEnumerator WaitResumeButtonAnimation()
	{
		// 확인 누르고 시간 지난 후 팝업 닫는다.
		yield return new WaitForSeconds(0.15f);
		SetActivePopup(InGamePopupType.Menu, false);
	}

	/// <summary>
	/// On Success, Next waits for the star gold payout to finish. Input stays blocked from here
	/// until the scene changes or an animation clears it.
	/// </summary>
	public void OnClickNextButton()
	{
		if (!_waitButtonAnimation)
		{
			if (_popupType == InGamePopupType.Success && !_clearEffectDone)
			{
				return;
			}
			if (!CheckReviewPopup())
			{
				if (CheckFullScreenAds())
				{
					_afterInterstitialPopupButtonType = ExitInGameType.Next;
					return;
				}
			}

			_waitButtonAnimation = true;
			StartCoroutine(WaitOffCurrentPopup());
			InGameMgr.instance.OnClickNextButton();
		}
	}

	/// <summary>
	/// Saves options and resizes the real joystick to the scale picked on the slider before
	/// closing.
	/// </summary>
	public void OnClickOptionSubpopupExit()
	{
		DataMgr.Instance.SaveOption();
		_arrowJoystickCtrl.SyncScale();
		SetActiveOptionSubPopup(false);
	}

	public void OnClickOptionButton()
	{
		if (!_waitButtonAnimation)
		{
			SetActiveOptionSubPopup(true);
		}
	}

	public void NoticeSkillButtonPopupScale()
	{
		if (_skillButtonSettingPopupCtrl.GetCurrentScaleIdx() == 0)
		{
			_skillButtonSettingPopup.SetActive(false);
		}
	}

	/// <summary>
	/// Swaps between the options sub-popup and the skill-layout popup. On close, a held
	/// DetailedAngle is switched off, the buttons are re-placed from the saved slots, and the
	/// options popup scales back in.
	/// </summary>
	public void SetSkillButtonSettingPopup(bool open)
	{
		if (open)
		{
			_optionSubPopupMovingCtrl.StartScale(0, 0.0f, -0.05f, 0.4f);
			_skillButtonSettingPopup.SetActive(true);
			_skillButtonSettingPopupCtrl.SetScale(0);
			_skillButtonSettingPopupCtrl.StartScale(1, 0.2f, 0.05f, 0.7f);
			SoundMgr.Instance.PlayFX(SoundMgr.FXType.getPotion, 1.0f);
		}
		else
		{
			_skillButtonSettingPopupCtrl.StartScale(0, 0.0f, -0.05f, 0.4f);
			if (DataMgr.Instance.GetDetaileButtonHold())
			{
				InGameMgr.instance.ActiveSkill(InGameMgr.SkillType.DetailedAngle, false);
				_skillDetailedAngleGauge.SetActive(true);
			}

			SyncSkillButtonSetting();
			_optionSubPopup.SetActive(true);
			_optionSubPopupMovingCtrl.SetScale(0);
			_optionSubPopupMovingCtrl.StartScale(1, 0.2f, 0.05f, 0.7f);
			SoundMgr.Instance.PlayFX(SoundMgr.FXType.getPotion, 1.0f);
		}
	}
	#endregion

	#region Ability&Item

	/// <summary>
	/// Buff icons list manual buffs first and auto buffs after them, so an auto buff i sits at icon
	/// GetCurrentBufCount() + i; NoticeAutoBufUse and NoticeAbillityInfoChange use the same offset.
	/// Use slots without an ability (-1) are hidden.
	/// </summary>
	public void InitAbilityNItemButtons()
	{
		// Buf는 따로 먼저 해주고.
		int bufCount = InGameMgr.instance.GetCurrentBufCount() + InGameMgr.instance.GetCurrentAutoBufCount();
		CreateBufIcon(bufCount);
		for (int i = 0; i < InGameMgr.instance.GetCurrentBufCount(); ++i)
		{
			SetBufIconInfo(
				InGameMgr.instance.GetCurrentBufButtonType(i),
				InGameMgr.instance.GetCurrentBufAbilityTableIdx(i)
				, 0, i
			);
		}
		for (int i = 0; i < InGameMgr.instance.GetCurrentAutoBufCount(); ++i)
		{
			SetBufIconInfo(
				InGameMgr.instance.GetCurrentAutoBufButtonType(i),
				InGameMgr.instance.GetCurrentAutoBufAbilityTableIdx(i),
				InGameMgr.instance.GetCurrentAutoBufActiveCount(i),
				InGameMgr.instance.GetCurrentBufCount() + i
			);
		}

		for (int i = 0; i < _abilityNItemUseButton.Length; ++i)
		{
			if (InGameMgr.instance.GetCurrentUseAbilityNItemAbilityTableIdx(i) != -1)
			{
				SetAbilityNItemButtonInfo(
					InGameMgr.instance.GetCurrentAbilityNItemButtonType(i),
					InGameMgr.instance.GetCurrentUseAbilityNItemAbilityTableIdx(i),
					InGameMgr.instance.GetCurrentAbilityNItemActiveCount(i),
					i
				);
			}
			else
			{
				_abilityNItemUseButton[i].SetActive(false);
			}
		}

		InGameMgr.instance.AddNoticeAutoBufUse(NoticeAutoBufUse);
		InGameMgr.instance.AddNoticeAbillityInfoChange(NoticeAbillityInfoChange);
	}

	/// <summary>
	/// The first icon reuses the scene object, and each extra clone is stacked 70 units lower; for
	/// example, icon 2 sits at y -140. A count of 0 or less just hides the template and leaves
	/// _bufIconCtrl unset.
	/// </summary>
	public void CreateBufIcon(int count)
	{
		if (count <= 0)
		{
			_bufIconObject.SetActive(false);
		}
		else
		{
			_bufIconCtrl = new AbilityNItemButtonCtrl[count];

			_bufIconCtrl[0] = _bufIconObject.GetComponent<AbilityNItemButtonCtrl>();
			for (int i = 1; i < count; ++i)
			{
				GameObject tempObj = UnityEngine.Object.Instantiate(_bufIconObject, _bufIconObject.transform.parent);
				RectTransform tempRT = tempObj.GetComponent<RectTransform>();
				tempRT.anchoredPosition3D = new Vector3(0, -70 * i, 0);
				_bufIconCtrl[i] = tempObj.GetComponent<AbilityNItemButtonCtrl>();
			}
		}
	}

	public void SetBufIconInfo(AbilityNItemButtonCtrl.ButtonType buttonType, int abilityTableID, int count, int uiIdx)
	{
		_bufIconCtrl[uiIdx].SetType(buttonType, abilityTableID);
		// Auto buffs show a remaining-use count, hidden at 0; other buffs show a progress ring
		// starting empty. All buff icons are non-clickable.
		if (DataMgr.Instance.GetAbilityUseType(abilityTableID) == SpecialEffectUseType.Auto)
		{
			if (count == 0)
			{
				_bufIconCtrl[uiIdx].SetActiveNumber(false);
			}
			else
			{
				_bufIconCtrl[uiIdx].SetActiveNumber(true);
				_bufIconCtrl[uiIdx].SetCount(count);
			}
			_bufIconCtrl[uiIdx].SetActiveIconProgress(false);
		}
		else
		{
			_bufIconCtrl[uiIdx].SetActiveNumber(false);
			_bufIconCtrl[uiIdx].SetActiveIconProgress(true);
			_bufIconCtrl[uiIdx].SetIconProgressFill(0.0f);
		}
		_bufIconCtrl[uiIdx].SetActiveButton(false);
	}

	public void SetAbilityNItemButtonInfo(AbilityNItemButtonCtrl.ButtonType buttonType, int abilityTableID, int count, int uiIdx)
	{
		_abilityNItemUseButtonCtrl[uiIdx].SetType(buttonType, abilityTableID);
		// 일반 타입.
		SpecialEffectUseType type = DataMgr.Instance.GetAbilityUseType(abilityTableID);
		// Use-type slots show their remaining count, hidden at 0. Charge-type slots show a charge
		// number built from 0 and the ability's first value, with an empty progress bar.
		if (type == SpecialEffectUseType.Use)
		{
			if (count == 0)
			{
				_abilityNItemUseButtonCtrl[uiIdx].SetActiveNumber(false);
			}
			else
			{
				_abilityNItemUseButtonCtrl[uiIdx].SetActiveNumber(true);
				_abilityNItemUseButtonCtrl[uiIdx].SetCount(count);
			}
		}
		else// 충전 사용 타입.
		{
			int tableIdx = DataMgr.Instance.GetAbilityValue1(abilityTableID);
			_abilityNItemUseButtonCtrl[uiIdx].SetActiveNumber(false);
			_abilityNItemUseButtonCtrl[uiIdx].SetActiveChargeNumber(true);
			_abilityNItemUseButtonCtrl[uiIdx].SetChargeNumber(0, tableIdx);
			_abilityNItemUseButtonStateCtrl[uiIdx].SetFillProgressBar(0.0f);
		}
		_abilityNItemUseButtonCtrl[uiIdx].SetActiveButton(false);
	}

	public void StartBufIconUseAni(SpecialEffectType type)
	{
		int iconIdx = InGameMgr.instance.GetSpecialEffectBufEnableIdx(type);
		StartBufIconUseAni(iconIdx);
	}

	/// <summary>
	/// -1 means no icon matches, so the call does nothing.
	/// </summary>
	public void StartBufIconUseAni(int iconIdx)
	{
		if (iconIdx != -1)
		{
			_bufIconCtrl[iconIdx].StartEnableAni();
		}
	}

	/// <summary>
	/// idx is the auto-buff index; the offset past the manual buffs finds its icon. Auto buffs
	/// refresh their count, other types refill their ring, and the icon then animates.
	/// </summary>
	public void NoticeAutoBufUse(int idx, SpecialEffectUseType useType)
	{
		int calcIdx = idx + InGameMgr.instance.GetCurrentBufCount();
		if (useType == SpecialEffectUseType.Auto)
		{
			_bufIconCtrl[calcIdx].SetCount(InGameMgr.instance.GetCurrentAutoBufActiveCount(idx));
		}
		else
		{
			_bufIconCtrl[calcIdx].SetIconProgressFill(1.0f);
		}
		StartBufIconUseAni(calcIdx);
	}

	public void NoticeAbillityNItemUse(int idx)
	{
	}

	/// <summary>
	/// Routes live ability updates. Auto cooldown fills the matching auto-buff ring, Use refreshes
	/// the slot count, and ChargingUse refreshes the charge number and bar, animating the button
	/// once the bar reports a change and the value reaches 1.
	/// </summary>
	public void NoticeAbillityInfoChange(SpecialEffectUseType useType, int idx, float value)
	{
		switch (useType)
		{
			case SpecialEffectUseType.Buf:
				break;
			case SpecialEffectUseType.Auto:
				break;
			case SpecialEffectUseType.Auto_CoolTime:
				int calcIdx = idx + InGameMgr.instance.GetCurrentBufCount();
				_bufIconCtrl[calcIdx].SetIconProgressFill(value);
				break;
			case SpecialEffectUseType.Use:
				SyncAbilityNItemCount(idx);
				break;
			case SpecialEffectUseType.ChargingUse:
				_abilityNItemUseButtonCtrl[idx].SetChargeNumber(InGameMgr.instance.GetCurrentAbilityNItemActiveCount(idx));
				if (_abilityNItemUseButtonStateCtrl[idx].SetFillProgressBar(value) && value >= 1.0f)
				{
					_abilityNItemUseButtonCtrl[idx].StartEnableAni();
				}
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Ignores indexes beyond the slots in use; an empty slot (0 or less) shows its gauge overlay.
	/// </summary>
	public void SyncAbilityNItemCount(int idx)
	{
		if (idx < InGameMgr.instance.GetCurrentUseAbilityNItemCount())
		{
			int actCount = InGameMgr.instance.GetCurrentAbilityNItemActiveCount(idx);
			_abilityNItemUseButtonCtrl[idx].SetCount(actCount);
			if (actCount <= 0)
			{
				_abilityNItemUseButtonStateCtrl[idx].SetActiveGauge(true);
			}
		}
	}

	#endregion

	#region Setting_ButtonFlow

	public void SyncSkillButtonSetting()
	{
		for (int i = 0; i < _skillButtonList.Length; ++i)
		{
			SetSkillButtonPosition(i, DataMgr.Instance.GetSkillSelectSlot(i));
		}

		// The left and right centers sit mirrored at plus and minus the offset times the saved
		// button scale. For example, an offset of 55 and scale 1.2 give x = 66 and -66, and each
		// center is scaled by the same factor.
		_skillButtonLeftCenterRT.anchoredPosition = _skillButtonCenterHOffset * DataMgr.Instance.GetSkillButtonScale() * Vector3.right
			+ _skillButtonCenterY * Vector3.up;
		_skillButtonRightCenterRT.anchoredPosition = -_skillButtonCenterHOffset * DataMgr.Instance.GetSkillButtonScale() * Vector3.right
			+ _skillButtonCenterY * Vector3.up;
		_skillButtonLeftCenter.transform.localScale = Vector3.one * DataMgr.Instance.GetSkillButtonScale();
		_skillButtonRightCenter.transform.localScale = Vector3.one * DataMgr.Instance.GetSkillButtonScale();
	}

	/// <summary>
	/// The tens digit of slotID picks the parent (0 left, 1 right, 2 under) and the units digit the
	/// order. For example, slot 12 puts the button on the right column, two steps of spacing below
	/// its center.
	/// </summary>
	public void SetSkillButtonPosition(int skillButtonIdx, int slotID)
	{
		int order = slotID % 10;
		int parentIdx = slotID / 10;
		switch (parentIdx)
		{
			case 0:
				_skillButtonList[skillButtonIdx].transform.parent = _skillButtonLeftCenter.transform;
				_skillButtonRTList[skillButtonIdx].anchoredPosition3D = new Vector3(0, -_skillButtonBaseVOffet * order, 0);
				break;
			case 1:
				_skillButtonList[skillButtonIdx].transform.parent = _skillButtonRightCenter.transform;
				_skillButtonRTList[skillButtonIdx].anchoredPosition3D = new Vector3(0, -_skillButtonBaseVOffet * order, 0);
				break;
			case 2:
				_skillButtonList[skillButtonIdx].transform.parent = _skillButtonUnderCenter.transform;
				// The under row is horizontal and centered: orders 0, 1 and 2 sit at -spacing, 0
				// and +spacing.
				_skillButtonRTList[skillButtonIdx].anchoredPosition3D = new Vector3(-_skillButtonBaseVOffet + _skillButtonBaseVOffet * order, 0, 0);
				break;
		}

		// Child scale resets to 1 so that only the parent center's saved scale applies.
		_skillButtonRTList[skillButtonIdx].localScale = Vector3.one;
	}

	public void OnClickSkillSettingPopupOpen()
	{
		SetSkillButtonSettingPopup(true);
	}

	public void OnClickSkillSettingPopupClose()
	{
		SetSkillButtonSettingPopup(false);
	}

	#endregion

	#region SubMenu_ButtonFlow
	public void OnClickBGMButton()
	{
		if (!_waitButtonAnimation)
		{
			// SwitchBGMFlag returns the new state: off stops the music, and on restarts it through
			// InGameMgr. The option is saved on every toggle.
			if (!DataMgr.Instance.SwitchBGMFlag())
			{
				SoundMgr.Instance.StopBGM();
			}
			else
			{
				InGameMgr.instance.PlayBGM();
			}
			SyncBGMFlag();
			DataMgr.Instance.SaveOption();
		}
	}

	public void OnClickFXButton()
	{
		if (!_waitButtonAnimation)
		{
			// Only switching effects off needs action; they play again on their next request.
			if (!DataMgr.Instance.SwitchFXFlag())
			{
				SoundMgr.Instance.StopFX();
			}
			SyncFXFlag();
			DataMgr.Instance.SaveOption();
		}
	}

	public void OnClickShadowButton()
	{
		if (!_waitButtonAnimation)
		{
			// The shadow setting is applied to the game scene at once, and in defence mode to
			// DefenceMgr as well.
			DataMgr.Instance.SwitchShadowFlag();
			InGameMgr.instance.SetShadowOption();
			if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
			{
				DefenceMgr.instance.SetShadowOption();
			}
			SyncShadowFlag();
			DataMgr.Instance.SaveOption();
		}
	}
	#endregion

	#region ReviewPopup

	public void OnClickLikeNoButton()
	{
		_reviewPopupCtrl.SetActiveFeedbackPopup(true);
	}

	public void OnClickLikeYesButton()
	{
		_reviewPopupCtrl.SetActiveRatingPopup(true);
	}

	public void OnClickFeedBackYesButton()
	{
		_reviewPopupCtrl.GoSendFeedback();
	}

	/// <summary>
	/// If the rating page cannot be opened, the review popup closes straight away.
	/// </summary>
	public void OnClickRatingYesButton()
	{
		if (!_reviewPopupCtrl.GoRateGame())
		{
			OnClickReviewPopupEnd();
		}
	}

	public void OnClickReviewPopupEnd()
	{
		SetActivePopup(InGamePopupType.Review, false);
	}
	#endregion

	#region ContinueButtonEvents
	/// <summary>
	/// Ad continue: the mode decides the effect, defence restarting with false and Story using the
	/// continue. Both record the Ads choice so that the info text runs after the popup closes. On
	/// Success it waits for the payout.
	/// </summary>
	public void OnClickRewardAdsbutton()
	{
		switch (InGameMgr.instance._eInGameMode)
		{
			case InGameMgr.InGameMode.Defence:
				if (!_waitButtonAnimation)
				{
                    if (_popupType == InGamePopupType.Success && !_clearEffectDone)
                    {
                        return;
                    }

                    _selectContinue = ContinueGameType.Ads;
                    _waitButtonAnimation = true;
                    StartCoroutine(WaitOffCurrentPopup());
                    DefenceMgr.instance.StartDefenceContinue(false);
				}
				break;
			case InGameMgr.InGameMode.Story:
				if (!_waitButtonAnimation)
				{
					if (_popupType == InGamePopupType.Success && !_clearEffectDone)
					{
						return;
					}

					_selectContinue = ContinueGameType.Ads;
					_waitButtonAnimation = true;
					StartCoroutine(WaitOffCurrentPopup());
					InGameMgr.instance.UseContinue();
				}
				break;
			default:
				break;
		}
	}

	public void OnClickContinueGoldButton()
	{
		if (!_waitButtonAnimation)
		{
            // Gold is spent first. On success the gold readout refreshes and a defence run
            // restarts with a gold continue. If the player lacks gold, the countdown pauses and
            // the store's not-enough-gold screen opens.
            if (InGameMgr.instance.UseGoldContinue())
            {
                _goldCoinUICtrl.Reflesh();
                switch (InGameMgr.instance._eInGameMode)
                {
                    case InGameMgr.InGameMode.Defence:
                        if (_popupType == InGamePopupType.Success && !_clearEffectDone)
                        {
                            return;
                        }

                        _selectContinue = ContinueGameType.Gold;
                        _waitButtonAnimation = true;
                        StartCoroutine(WaitOffCurrentPopup());
                        DefenceMgr.instance.StartDefenceContinue(true);
                        break;
                    case InGameMgr.InGameMode.Story:
                        break;
                    default:
                        break;
                }
            }
            else
            {
                _continuePopupCountNumber.PauseChangingNumber();
                StoreMgr.Instance.OpenNotEnoughGold();
            }
        }
	}

    /// <summary>
    /// Shared by the cancel button, the back key and the countdown reaching 0. Closing with None
    /// leads NoticeContinuePopupAniEnd to open the ModeEnd results.
    /// </summary>
    public void OnClickContinueCancel()
	{
        if (!_waitButtonAnimation)
        {
			if (_popupType == InGamePopupType.Success && !_clearEffectDone)
			{
				return;
			}

			_selectContinue = ContinueGameType.None;
            _waitButtonAnimation = true;
            StartCoroutine(WaitOffCurrentPopup());
        }
	}

	/// <summary>
	/// Defence waits for the record sequence to end, and other modes wait for the star payout. The
	/// stored result of StartRewardAd blocks repeats until the ad closes without a reward.
	/// </summary>
	public void OnClickGoldx2Button()
	{
		if (!_goldX2Complete)
		{
			if (InGameMgr.instance.NowDefenceMode())
			{
				if (_modeRecordChangeInfo.state == ModeRecordChangeInfo.ModeRecordChangeState.End)
				{
					_goldX2Complete = StartRewardAd(NoticeGoldX2AdClose);
				}
			}
			else
			{
				if (_clearEffectDone)
				{
					_goldX2Complete = StartRewardAd(NoticeGoldX2AdClose);
				}
			}
		}
	}
	#endregion
	#region TestCode
	public void OnClickArrowAddTest()
	{
	}

	#endregion

	#region AndroidPopupPause&Resume
	/// <summary>
	/// Going to the background opens the pause menu when no popup is open and play is not paused,
	/// unless a tutorial waits for OK. Coming back closes a review popup whose action has
	/// completed.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			Debug.Log("[LA] OnApplicationPause  TRUE!!!!!!!!!!!!!!");
			if (TutorialMgr.Instance.WaitOkButton())
			{
			}
			else
			{
				// 이건 일시정지 팝업.
				if (_popupType == InGamePopupType.None && !InGameMgr.instance.GetPause())
				{
					OnClickMenuButton();
				}
			}
		}
		else
		{
			Debug.Log("[LA] OnApplicationPause  FALSE!!!!!!!!!!!!!!");
			if (_popupType == InGamePopupType.Review && _reviewPopupCtrl.GetReviewPopupComplete())
			{
				SetActivePopup(_popupType, false);
			}
		}
	}
	#endregion
	#region InGameUI Show Numbers

	/// <summary>
	/// Progress of the defence record sequence; newRecord, changeMedal, newRankIdx and highestRank
	/// are decided when ModeEnd opens, and state and delayTime advance in UpdateNewRecordEffect.
	/// </summary>
	private struct ModeRecordChangeInfo
	{
		public enum ModeRecordChangeState
		{
			NoRecord = 0,
			Ready,
			CurrentNumberUp,
			NewBestEffect,
			MedalEffect,
			End,
		}

		public bool newRecord;
		public ModeRecordChangeState state;
		public int beforeContinueBestScore;

		public bool changeMedal;
		public int newRankIdx;
		public float delayTime;

		public bool highestRank;
	}

	/// <summary>
	/// Called by InGameMgr. Arrow changes update the HUD only when the count really changed, with
	/// option 0 also playing the add effect and the buff-icon animation. Score changes count the
	/// HUD toward the new score.
	/// </summary>
	public void RefreshUINumber(InGameMgr.InGameRefreshNumberType numberType, int option)
	{
		switch (numberType)
		{
			case InGameMgr.InGameRefreshNumberType.ArrowCount:
				if (_currentCount != InGameMgr.instance.GetHaveArrowCount())
				{
					_currentCount = InGameMgr.instance.GetHaveArrowCount();
					// 화살 수 관련 증감 처리
					_haveArrowNumberMgr.SetNumber(_currentCount);
					if (option == 0)
					{
						StartArrowAddEffect();
						StartBufIconUseAni(SpecialEffectType.AddArrowGenCount);
					}
				}
				break;
			case InGameMgr.InGameRefreshNumberType.ModeScore:
				_inGameModeScoreNumberMgr.SetChangeTargetNumber(InGameMgr.instance.GetModeScore(), 30);
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// The first frame registers the InGameMgr callbacks and fills the readouts here, after every
	/// Start has run. Each frame then advances the popups, the defence arrow timer bar and the
	/// Concentrate gauge, updates the clock unless paused, and reads the back key.
	/// </summary>
	private void Update()
	{
		if (!_isInit)
		{
			InGameMgr.instance.AddNoticeGameComplete(GameComplete);
			InGameMgr.instance.AddNoticeGameOver(GameOver);
			InGameMgr.instance.AddNoticeRefreshNumber(RefreshUINumber);
			InGameMgr.instance.AddNoticeSkillActive(NoticeSkillActive);
			InitInfoText();
			StartCoroutine(StartBufEffect(3.0f));
		}

		UpdatePopupAni();

		if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
		{
			SetArrowCountProgress(DefenceMgr.instance.GetArrowGenTimeR());
		}
		if (DataMgr.Instance.GetSkillEnable(InGameMgr.SkillType.Concentrate))
		{
			_skillConcentrateGaugeImage.fillAmount = InGameMgr.instance.GetSkillGaugeRatio(InGameMgr.SkillType.Concentrate);
		}
		if (!InGameMgr.instance.GetPause())
		{
			double playTime = InGameMgr.instance.GetPlayTime();
			// Target range clamps the clock at its limit, so it never shows more than the limit.
			if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.TargetRange
				&& playTime > InGameMgr.instance.GetModeTimeLimit())
			{
				playTime = InGameMgr.instance.GetModeTimeLimit();
			}
			// For example, 125.7 seconds shows 2 minutes and 5 seconds; fractions are dropped.
			int min = (int)playTime / 60;
			_playTimeMinNumberMgr.SetNumber(min);
			int sec = (int)playTime % 60;
			_playTimeSecNumberMgr.SetNumber(sec);
		}

		UpdateAndroidBackButton();
	}

	/// <summary>
	/// After the delay, a defence run with the SurvivalArrowAdd buff gains arrows by passing the
	/// negated buff value to UseArrow, and plays the add effect.
	/// </summary>
	private IEnumerator StartBufEffect(float sec)
	{
		yield return new WaitForSeconds(sec);
		if (InGameMgr.instance.NowDefenceMode())
		{
			if (InGameMgr.instance.GetSpecialEffectBufEnable(SpecialEffectType.SurvivalArrowAdd))
			{
				InGameMgr.instance.UseArrow(-InGameMgr.instance.GetSpecialEffectBufValue(SpecialEffectType.SurvivalArrowAdd), -1);
				StartArrowAddEffect();
			}
		}
	}

	public void StartArrowAddEffect()
	{
		SoundMgr.Instance.PlayFX(SoundMgr.FXType.addArrow, 1.0f);
		SoundMgr.Instance.PlayFX(SoundMgr.FXType.magicShield, 1.0f);
		_arrowAddEffect.SetActive(true);
		// Clearing before Play restarts the particle burst even if the previous one is still
		// playing.
		_arrowAddParticle.Clear();
		_arrowAddParticle.Play();
	}

	#endregion
}
