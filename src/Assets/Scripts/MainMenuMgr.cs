/*
 * Runs the main menu scene: Awake caches every UI component, and Start fills in scores, medals,
 * difficulty colours and lock states from DataMgr and PluginMgr. Each frame, Update advances the
 * slide-in popup tween, the leaderboard button slide, the difficulty-change colour blend and the
 * connecting-circle timeout. Full-screen popups go through one shared tween and the PopupState
 * cycle, while sub-popups (purchase results, connecting circle, cloud sync, gold confirmation)
 * scale in over a separate panel. When a sub-popup finishes scaling, NoticeSubPopupScale acts on
 * whichever one _currentSubpopup names. Purchases follow one sequence: show Connecting, record the
 * item index, call SIS.IAPManager, then OpenPurchaseResult or a gold coroutine unlocks the item
 * and opens a result popup. Scene changes clear StoreMgr and fade through Fader before loading.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Text;

/// <summary>
/// Single controller for the menu scene. Awake stores this object in the static instance so other
/// scripts can call back into it, such as OpenPurchaseResult and the replay and rank popups that
/// read difficulty getters.
/// </summary>
public class MainMenuMgr : MonoBehaviour {
	/// <summary>
	/// Full-screen popups that slide in over _popupPanel. Only one is tracked at a time in
	/// _currentPopupType, and None means nothing is open or a close has already begun.
	/// </summary>
	public enum PopupType {
		None,

		MainMenu,
		SkillPage,
		TargetRangeMode,
		ReplayList,

		Exit,

		GoogleIndieFestival,
		GoogleIndieFestival_Limit,

		DefenceRankList,
		StoryRankList,

		DifficultyHardInfo,
		DifficultyEasyInfo,

		DailyReward,
	}

	/// <summary>
	/// Smaller popups shown over _subPopupPanel with scale animations. The active one is kept in
	/// _currentSubpopup so the shared scale-end callback and CloseSubPopup know which controller to
	/// act on.
	/// </summary>
	public enum SubPopupType {
		None,

		PurchaseResultSuccess,
		PurchaseResultFailed,

		RestorePurchaseSuccess,
		RestorePurchaseFailed,

		Connecting,
		
		CloudSyncPopup,

		CheckGoldUse,
	}

	/// <summary>
	/// Life cycle of the main popup: Disable, then Open while sliding in, Idle once resting, Close
	/// while sliding out, then Disable again after UpdatePopupMoving hides the panel.
	/// </summary>
	public enum PopupState {
		Disable,

		Open,
		Idle,
		Close,
	}

	/// <summary>
	/// Which sub-popup is showing or last shown. OpenSubPopup writes it after setting up the popup,
	/// and the Connecting, CloudSync and CheckGoldUse scale-end branches reset it to None.
	/// </summary>
	private SubPopupType _currentSubpopup;

	/// <summary>
	/// Seconds taken by the main popup to slide in or out; passed to InitValueWithTimeRatio in both
	/// OpenPopup and CloseCurrentPopup.
	/// </summary>
	private const float _popupMoveTime = 0.5f;

	/// <summary>
	/// Request flag set by GoInGame and consumed by the next Update, which starts the fade and
	/// scene load and skips the other per-frame work on that frame.
	/// </summary>
	private bool _goIngame = false;
	/// <summary>
	/// Latch set when the in-game load starts. Nothing in this class clears it, so later GoInGame
	/// calls are ignored while the fade runs.
	/// </summary>
	private bool _nowGoingInGame = false;

	public bool _nowPopup = false;
	private PopupType _currentPopupType = PopupType.None;
	private PopupState _popupState = PopupState.Disable;
	/// <summary>
	/// Kept after a close begins so UpdatePopupMoving can deactivate the same object when the
	/// slide-out ends.
	/// </summary>
	private GameObject _currentPopupObject = null;
	public delegate void TestNotice(int test);

	//테스트
	public GameObject _testText;
	public GameObject _googleFestivalButton;
	public GameObject _googleFestivalPopup;
	public GameObject _googleFestivalPopup_Limit;

	//카메라
	public GameObject _lightObject;
	private Light _lightCtrl;
	public GameObject _mainCanvas;
	public Camera _uiCamera;
	public Camera _mainCamera;
	private CameraMgr _mainCameraMgr;

	//광고 제거 버튼
	public GameObject _noAdsButton;

	//금화
	public GameObject _goldCoinBar;
	private GoldCointUICtrl _goldCoinUICtrl;

	//게임 플레이 정보 텍스트
	public GameObject _gamePlayInfoCtrlObject;
	public GameObject _gamePlayInfo;

	//버튼들
	public GameObject _skillButton;
	public GameObject _replayButton;
	public GameObject _gameCenterButton;
	public GameObject _catoonButton;

	private UIMovingCtrl _gamePlayInfoMoving;
	private UIMovingCtrl _skillButtonMoving;
	private UIMovingCtrl _replayButtonMoving;
	private UIMovingCtrl _gameCenterButtonMoving;
	private UIMovingCtrl _catoonButtonMoving;

	//스킨상점 정보
	public struct SkinShopInfo {
		public bool isOpen;

		public SInt currentSkinIdx;
	};

	/// <summary>
	/// Single instance of the shop state; the struct is mutated in place through this field.
	/// </summary>
	private SkinShopInfo _skinShopInfo;

	public GameObject _skinShopDiscountPopup;

	//스킨 상점
	public GameObject _skinShop;

	public GameObject _skinShopTitle;
	public GameObject _skinShopTitleText;

	public GameObject _skinShopSkinStatInfo;
	public GameObject _skinSpeedGauge_Moving;
	public GameObject _skinSpeedGauge_Shot;

	public GameObject[] _skinAbilityIconArr;

	public GameObject _skinAbilityInfoPopup;
	public GameObject _skinAbilityNameText;
	public GameObject _skinAbilityInfoText;

	public GameObject _skinShopBuySelect;

	public GameObject _skinBuyButton;
	public GameObject _skinBuyText;

	public GameObject _skinBuyEventPopup;
	public GameObject _skinBuyEventText;

	public GameObject _skinBuyGoldButton;
	public GameObject _skinGoldPriceObject;
	private MyNumber _skinGoldPriceNumber;

	public GameObject _skinSelectButton;
	public GameObject _skinSelectText;
	public GameObject _skinSelectedText;

	public GameObject _skinShopLeft;
	public GameObject _skinShopRight;

	private Text _skinShopTitleTextCtrl;

	private Text _skinAbilityNameTextCtrl;
	private Text _skinAbilityInfoTextCtrl;

	private Text _skinShopBuyTextCtrl;
	private Text _skinBuyEventTextCtrl;

	private BlockGaugeCtrl _skinMovingGaugeCtrl;
	private BlockGaugeCtrl _skinShotGaugeCtrl;

	private AbilityNItemButtonCtrl[] _skinAbilityIconButtonCtrlArr;

	private UIMovingCtrl _skinShopTitleMoving;
	private UIMovingCtrl _skinShopSkinStatInfoMoving;
	private UIMovingCtrl _skinAbilityInfoPopupMoving;//0, 1
	private UIMovingCtrl _skinShopBuySelectMoving;
	private UIMovingCtrl _skinShopLeftMoving;
	private UIMovingCtrl _skinShopRightMoving;
	private UIMovingCtrl _skinShopEventPopupMoving;

	//스킨리스트
	public GameObject _mainMenuHero;

	private PCListCtrl _skinPCListCtrl;

	/// <summary>
	/// Three grade labels; SetCurrentSkinInfo activates at most the one whose index matches the
	/// skin's grade and hides the rest.
	/// </summary>
	public GameObject[] _skinGradeTextObject = new GameObject[3] {
		null,
		null,
		null
	};

	//스킬 선택 새로운 스킬 사용 가능할때 표시해주는 화살표
	public GameObject _newSelectSkillArrow;

	//난이도 설정 화살표와 메달
	public GameObject _difficultySettingObject;
	private UIMovingCtrl _difficultySettingMovingCtrl;

	public GameObject _difficultyHardMedal;

	public GameObject _difficultySellectArrow;
	private UIMovingCtrl _difficultySellectArrowCtrl;

	public GameObject _difficultyHardText;
	public GameObject _difficultyEasyText;

	//난이도
	public GameObject _pcBG;
	private Material _pcBGMaterial;
	/// <summary>
	/// Easy and hard colours plus their difference, filled in Awake. SetChangeDifficultyEffect
	/// computes easy + gap * r, which gives exactly the easy colour at r = 0 and the hard colour at
	/// r = 1.
	/// </summary>
	private Color _easyBGColor;
	private Color _hardBGColor;
	private Color _gapBGColor;

	public GameObject _levelListBG;
	private Image _levelListBGImage;
	/// <summary>
	/// Same easy/hard/gap scheme for the level list background, including alpha.
	/// </summary>
	private Color _easyLevelListBGColor;
	private Color _hardLevelListBGColor;
	private Color _gapLevelListBGColor;

	public GameObject _defenceMobHead1;
	public GameObject _defenceMobHead2;
	
	public GameObject _stroyStartButton;
	private Image _storyStartButtonImage;
	/// <summary>
	/// Same easy/hard/gap scheme for the story start button.
	/// </summary>
	private Color _easyStoryStartButtonColor;
	private Color _hardStoryStartButtonColor;
	private Color _gapStoryStartButtonColor;

	public GameObject _storyIconBG;
	private Image _storyIconBGImage;
	/// <summary>
	/// Same easy/hard/gap scheme for the story icon background, starting from white on easy.
	/// </summary>
	private Color _easyStoryIconBGColor;
	private Color _hardStoryIconBGColor;
	private Color _gapStoryIconBGColor;

	/// <summary>
	/// Duration of the difficulty blend, 0.4 s. It is also reused throughout as the delay or
	/// duration of many slide and scale-down animations, so changing it retimes those as well.
	/// </summary>
	private const float _changeDifficultyEffectTime = 0.4f;
	/// <summary>
	/// Countdown for the running difficulty blend; 0 means idle, and OnClickChangeDifficulty only
	/// accepts a click when it is exactly 0.
	/// </summary>
	private float _currentChangeDifficultyEffectTime = 0.0f;

	//디펜스 모드 모드 정보
	public GameObject _defenceModeInfo;
	private UIMovingCtrl _defenceModeInfoMovingCtrl;

	public GameObject _defenceModeScore;
	private MyNumber _defenceModeScoreNumberMgr;

	public GameObject _defenceModeLock;
	public GameObject _defenceModeLockPopup;
	private UIMovingCtrl _defenceModeLockPopupCtrl;
	public GameObject _defenceModeOpenNumber;
	private MyNumber _defenceModeOpenNumberMgr;

	public GameObject _defenceMedal;
	private ModeMedalCtrl _defenceMedalCtrl;

	//디펜스 모드 팝업
	public GameObject _defenceModePopup;
	private UIMovingCtrl _defenceModePopupMovingCtrl;
	private DefencePopupCtrl _defenceModePopupCtrl;

	public GameObject _defenceModeSelectedLevelObject;
	private DefenceModeSelectedLevelCtrl _defenceModeSelectedLevelCtrl;

	//스토리 모드 모드 정보
	public GameObject _storyModeInfo;
	private UIMovingCtrl _storyModeInfoMovingCtrl;

	public GameObject _storyModeStarNumber;
	private MyNumber _storyModeStarNumberMgr;

	public GameObject _storyModeTotalScore;
	private MyNumber _storyModeTotalScoreNumberMgr;

	public GameObject _storyMedal;
	private ModeMedalCtrl _storyMedalCtrl;

	//스토리 모드 팝업
	public GameObject _storyLevelList;
	private UIMovingCtrl _storyLevelListMovingCtrl;

	//팝업 패널
	public GameObject _popupPanel;
	private Image _popupPanelImage;
	/// <summary>
	/// Panel colour as authored; the open and close fades scale its alpha from and back to this
	/// value.
	/// </summary>
	private Color _popupPanelImageFirstColor;
	private RectTransform _popupPanelRT;
	

	//움직이는 부분
	public GameObject _popupMoveObject;
	private RectTransform _popupMoveObjectRT;
	/// <summary>
	/// Single tween shared by opening and closing the main popup, driven in UpdatePopupMoving; its
	/// _startV holds the off-screen Y that closing returns to.
	/// </summary>
	private MyUtil.ChangeValueWithTimeRatioInfo _popupMoveInfo;
	/// <summary>
	/// Resting position of the moving popup, recorded in Awake before any tween moves it; every
	/// open slides to its Y.
	/// </summary>
	private Vector3 _popupMoveObjectFirstPosition;

	//메뉴 팝업
	public GameObject _menuPopup;

	public GameObject _skillOptionBG;//열렸을때만 활성화

	public GameObject _skillOptionPopup;
	private UIMovingCtrl _skillOptionPopupCtrl;

	//스킬 팝업
	public GameObject _skillPopup;

	private SkillPageCtrl _skillPageCtrl;

	//난이도 팝업
	public GameObject _defencePopup;

	//타겟모드 선택 팝업
	public GameObject _targetRangePopup;

	//리플레이 팝업
	public GameObject _replayListPopup;
	private ButtonScrollAreaMgr _replayPopupScroll;

	public GameObject _replayListPopupPageTextHard;
	public GameObject _replayListPopupPageTextEasy;

	//나가기 팝업
	public GameObject _ExitPopup;

	//디펜스 모드 랭킹
	public GameObject _defenceRankListPopup;

	private ButtonScrollAreaMgr _defenceRankListPopupScrollAreaMgr;

	//스토리 모드 랭킹
	public GameObject _storyRankListPopup;

	//난이도 설명 팝업
	public GameObject _difficultyHardInfoPopup;
	public GameObject _difficultyEasyInfoPopup;

	//데일리 보상
	public GameObject _dailyRewardPopup;

	//디펜스 랭킹 체크용 오브젝트
	public GameObject _defenceRankIconListCheckObject;
	private UIMovingCtrl _defenceRankIconListCheckCtrl;

	//SubPopup
	public GameObject _subPopupPanel;
	public GameObject _iconListCtrlPrefab;
	private SpecialEffectIconListCtrl _itemSkillIconListCtrl;

	//금화로 구매하기 팝업
	public GameObject _checkGoldUsePopup;
	private UIMovingCtrl _checkGoldUsePopupCtrl;
	public GameObject _checkGoldUsePopup_ItemIcon;
	private Image _checkGoldUsePopup_ItemIconImage;
	public GameObject _checkGoldUsePopup_ItemIconSub;
	public GameObject _checkGoldUsePopup_ItemName;
	private Text _checkGoldUsePopup_ItemNameText;

	public GameObject _checkGoldUsePopup_goldNumber;
	private MyNumber _checkGoldUsePopup_goldNumberCtrl;
	public GameObject _checkGoldUsePopupBotton;
	public GameObject _checkGoldUsePopupDoubleButton;

	public GameObject _checkGoldUsePopup_goldNumber_1;
	private MyNumber _checkGoldUsePopup_goldNumberCtrl_1;
	public GameObject _checkGoldUsePopup_countNumber_1;
	private MyNumber _checkGoldUsePopup_countNumberCtrl_1;

	public GameObject _checkGoldUsePopup_goldNumber_2;
	private MyNumber _checkGoldUsePopup_goldNumberCtrl_2;
	public GameObject _checkGoldUsePopup_countNumber_2;
	private MyNumber _checkGoldUsePopup_countNumberCtrl_2;

	/// <summary>
	/// Describes what the gold confirmation popup is for. OpenCheckGoldUsePopup fills it, and the
	/// confirm buttons and purchase coroutines read it after the popup closes.
	/// </summary>
	private struct CheckGoldUseInfo {
		public GoldBuyItemType itemType;
		public SInt itemTypeIdx;

		public SInt useGold;
	};

	private CheckGoldUseInfo _checkGoldUsePopupInfo;

	public GameObject _goldBuyItemIconArrPrefab;
	private GoldBuyItemIconArr _goldBuyItemIconArr;

	//인애프 결과 팝업
	public GameObject _purchaseResutlPopup;
	private UIMovingCtrl _purchaseResultPopupMovingCtrl;
	public GameObject _purchaseResultPopupText;
	private Text _purchaseResultPopupTextCtrl;

	//컨넥팅 써클
	public GameObject _storyModeRankInfoText;

	private UIMovingCtrl _storyModeRankInfoTextMovingCtrl;

	public GameObject _connectingCircle;
	private UIMovingCtrl  _connectingCircleMovingCtrl;
	/// <summary>
	/// Seconds left before the connecting circle gives up. Opening Connecting sets 40, and
	/// PurchaseResultPopupOpen sets -1, which stops the countdown in Update.
	/// </summary>
	private float _connectWatingTime = 0.0f;
	/// <summary>
	/// Set when the connecting timeout fires and a restore request is sent; cleared whenever
	/// Connecting or a result popup opens.
	/// </summary>
	private bool _isWatingRestore;

	//캐릭터보다 앞에 그려지는 파트!!
	//Option팝업
	public GameObject _shopPopupPanel;

	public GameObject _bgmOnImage;
	public GameObject _bgmOffImage;

	public GameObject _fxOnImage;
	public GameObject _fxOffImage;

	public GameObject _shadowOnImage;
	public GameObject _shadowOffImage;

	public GameObject _shadowOnText;
	public GameObject _shadowOffText;

	public GameObject _bloodRedImage;
	public GameObject _bloodBlackImage;

	public GameObject _joystickImage;
	public GameObject _joystickSensitivityObject;
	private Slider _joystickSensitivitySlider;
	public GameObject _joystickSensitivityNumber;
	private MyNumber _joystickSensitivityNumberCtrl;

	public GameObject _joystickSizeSliderObjet;
	private Slider _joystickSizeSlider;

	public GameObject _cloudOn;
	public GameObject _cloudCompleteIcon;
	public GameObject _cloudConnectingIcon;
	public GameObject _cloudOff;

	public GameObject _resetDataButton;

	public GameObject _selectLanguageButton;
	private SelectLanguageButtonCtrl _selectLanguageButtonCtrl;

	public GameObject _gameVersion;
	private Text _gameVersionText;

	public GameObject _restorePurchasesText;
	private MutilLangText _restorePurchasesMultiLang;

	public GameObject _restoreDataText;
	private MutilLangText _restoreDataMultiLang;

	public GameObject _userIDTextObject;
	private Text _userIDText;

	public GameObject _cloudSyncPopup;

	private CloudSyncPopupCtrl _cloudSyncPopupCtrl;
	private UIMovingCtrl _cloudSyncPopupMovingCtrl;

	public GameObject _creditPanel;
	private UIMovingCtrl _creditPanelCtrl;

	public GameObject _iosGameCenterIMG;
	public GameObject _gpgsGameCenterIMG;

	public GameObject _leaderBoardButton;
	public GameObject _achievementButton;

	private RectTransform _leaderBoardRT;
	private RectTransform _achievementRT;

	/// <summary>
	/// Shown X positions of the leaderboard and achievement buttons, recorded in Start; the hidden
	/// position is x = 0.
	/// </summary>
	private float _leaderBoardFirstX;
	private float _achievemnetFirstX;

	private MyUtil.ChangeValueWithTimeRatioInfo _leaderBoardButtonAniInfo;
	private MyUtil.ChangeValueWithTimeRatioInfo _achievementButtonAniInfo;

	public GameObject _pcObject;
	private MainMenuPCCtrl _pcCtrl;


	//메인메뉴 네비게이션키
	public GameObject _menuButton;

	public GameObject _fpsObject;
	public TestNotice _TestNotice;
	/// <summary>
	/// Shared builder for formatted UI strings. Each user clears it first and converts it with
	/// ToString at once, so results do not carry over between calls.
	/// </summary>
	StringBuilder _uiTextBuilder = new StringBuilder();
	/// <summary>
	/// Index of the in-app purchase in progress, or -1 when none. It is set just before each
	/// PurchaseProduct call so OpenPurchaseResult can fall back to it.
	/// </summary>
	SInt _currentBuyingItemIdx;

	/// <summary>
	/// Runs before Start and caches every component reference the rest of the class uses. Later
	/// methods assume these fields are filled, so new UI parts need their GetComponent here.
	/// </summary>
	void Awake() {
		// Published first so that callbacks reaching MainMenuMgr.instance during setup already
		// find this object.
		instance = this;

		PluginMgr.Instance.CheckCloudState();

		// The remove-ads button is hidden once the no-ads purchase is recorded.
		if (DataMgr.Instance.NoAds()) {
			_noAdsButton.SetActive(false);
		}
		else {
			_noAdsButton.SetActive(true);
		}

		MyUtil.SetCanvasScaler(_mainCanvas.GetComponent<CanvasScaler>());

		//버튼들
		_gamePlayInfoMoving = _gamePlayInfo.GetComponent<UIMovingCtrl>();

		_skillButtonMoving = _skillButton.GetComponent<UIMovingCtrl>();
		_replayButtonMoving = _replayButton.GetComponent<UIMovingCtrl>();
		_gameCenterButtonMoving = _gameCenterButton.GetComponent<UIMovingCtrl>();
		_catoonButtonMoving = _catoonButton.GetComponent<UIMovingCtrl>();

		//금화
		_goldCoinUICtrl = _goldCoinBar.GetComponent<GoldCointUICtrl>();
		
		//스킬 옵션 팝업
		_skillOptionPopupCtrl = _skillOptionPopup.GetComponent<UIMovingCtrl>();
		
		// Hides the skill option background when its scale-down ends; see
		// NoticeSkillOptionPopupScale.
		_skillOptionPopupCtrl.AddNoticeScaleEnd(NoticeSkillOptionPopupScale);
		
		//스킨상점
		_skinShopInfo.isOpen = false;
		_skinShop.SetActive(false);

		_skinShopTitleTextCtrl = _skinShopTitleText.GetComponent<Text>();
		_skinAbilityNameTextCtrl= _skinAbilityNameText.GetComponent<Text>();
		_skinAbilityInfoTextCtrl = _skinAbilityInfoText.GetComponent<Text>();
		_skinShopBuyTextCtrl = _skinBuyText.GetComponent<Text>();
		_skinBuyEventTextCtrl = _skinBuyEventText.GetComponent<Text>();
		_skinGoldPriceNumber = _skinGoldPriceObject.GetComponent<MyNumber>(); 
		_skinMovingGaugeCtrl = _skinSpeedGauge_Moving.GetComponent<BlockGaugeCtrl>();
		_skinShotGaugeCtrl = _skinSpeedGauge_Shot.GetComponent<BlockGaugeCtrl>();

		// The button controller array is parallel to _skinAbilityIconArr, index for index, and
		// SetCurrentSkinInfo relies on both having the same length.
		_skinAbilityIconButtonCtrlArr = new AbilityNItemButtonCtrl[_skinAbilityIconArr.Length];
		for(int i = 0; i < _skinAbilityIconButtonCtrlArr.Length; ++i) {
			_skinAbilityIconButtonCtrlArr[i] = _skinAbilityIconArr[i].GetComponent<AbilityNItemButtonCtrl>();
		}

		_skinAbilityInfoPopupMoving = _skinAbilityInfoPopup.GetComponent<UIMovingCtrl>();
		// Scale index 0 is treated throughout as hidden, so the ability popup starts hidden and
		// the first click in OnClickSkinAbilityButton takes the show branch.
		_skinAbilityInfoPopupMoving.SetScale(0);
		_skinAbilityInfoPopupMoving.AddNoticeScaleEnd(NoticeSkinAbilityInfoPopupScaleEnd);

		_skinShopTitleMoving = _skinShopTitle.GetComponent<UIMovingCtrl>();
		_skinShopSkinStatInfoMoving = _skinShopSkinStatInfo.GetComponent<UIMovingCtrl>();
		_skinShopBuySelectMoving = _skinShopBuySelect.GetComponent<UIMovingCtrl>();
		_skinShopLeftMoving = _skinShopLeft.GetComponent<UIMovingCtrl>();
		_skinShopRightMoving = _skinShopRight.GetComponent<UIMovingCtrl>();

		_skinShopEventPopupMoving = _skinBuyEventPopup.GetComponent<UIMovingCtrl>();

		_skinShopEventPopupMoving.AddNoticeScaleEnd(NoticeSkinBuyEventPopupScaleEnd);

		_skinPCListCtrl = _mainMenuHero.GetComponent<PCListCtrl>();

		// When the skin carousel stops rotating, NoticeSkinListMovingEnd stores the index it
		// landed on.
		_skinPCListCtrl.AddNoticeRotationEnd(NoticeSkinListMovingEnd);

		_difficultySellectArrowCtrl = _difficultySellectArrow.GetComponent<UIMovingCtrl>();
		_difficultySettingMovingCtrl = _difficultySettingObject.GetComponent<UIMovingCtrl>();
		
		_pcBGMaterial = _pcBG.GetComponent<MeshRenderer>().material;
		_easyBGColor = MyUtil.GetColorRGB256(217f, 217f, 223f);
		_hardBGColor = MyUtil.GetColorRGB256(234f, 188f, 218f);
		// Gap colours are computed once here, so SetChangeDifficultyEffect needs only one multiply
		// and add per colour each frame.
		_gapBGColor = _hardBGColor - _easyBGColor;

		_levelListBGImage = _levelListBG.GetComponent<Image>();
		_easyLevelListBGColor = MyUtil.GetColorRGBA256(255f, 242f, 199f, 135f);
		_hardLevelListBGColor = MyUtil.GetColorRGBA256(120f, 59f, 57f, 135f);
		_gapLevelListBGColor = _hardLevelListBGColor - _easyLevelListBGColor;

		_storyStartButtonImage = _stroyStartButton.GetComponent<Image>();
		_easyStoryStartButtonColor = MyUtil.GetColorRGB256(204f, 225f, 152f);
		_hardStoryStartButtonColor = MyUtil.GetColorRGB256(255f, 69f, 00f);
		_gapStoryStartButtonColor = _hardStoryStartButtonColor - _easyStoryStartButtonColor;

		_storyIconBGImage = _storyIconBG.GetComponent<Image>();
		_easyStoryIconBGColor = Color.white;
		_hardStoryIconBGColor = MyUtil.GetColorRGB256(255f, 233f, 233f);
		_gapStoryIconBGColor = _hardStoryIconBGColor - _easyStoryIconBGColor;
		
		
		_defenceRankListPopupScrollAreaMgr = _defenceRankListPopup.GetComponent<ButtonScrollAreaMgr>();
		_defenceRankIconListCheckCtrl = _defenceRankIconListCheckObject.GetComponent<UIMovingCtrl>();

		//디펜스 정보
		_defenceModeInfoMovingCtrl = _defenceModeInfo.GetComponent<UIMovingCtrl>();
		_storyModeInfoMovingCtrl = _storyModeInfo.GetComponent<UIMovingCtrl>();

		_defenceModeScoreNumberMgr = _defenceModeScore.GetComponent<MyNumber>();
		_defenceModeOpenNumberMgr = _defenceModeOpenNumber.GetComponent<MyNumber>();

		_defenceModeLockPopupCtrl = _defenceModeLockPopup.GetComponent<UIMovingCtrl>();

		_defenceMedalCtrl = _defenceMedal.GetComponent<ModeMedalCtrl>();

		_defenceModePopupMovingCtrl = _defenceModePopup.GetComponent<UIMovingCtrl>();
		_defenceModePopupCtrl = _defenceModePopup.GetComponent<DefencePopupCtrl>();

		_defenceModeSelectedLevelCtrl = _defenceModeSelectedLevelObject.GetComponent<DefenceModeSelectedLevelCtrl>();
		
		//스토리 모드 정보
		_storyModeStarNumberMgr = _storyModeStarNumber.GetComponent<MyNumber>();
		_storyModeTotalScoreNumberMgr = _storyModeTotalScore.GetComponent<MyNumber>();
		
		_storyMedalCtrl = _storyMedal.GetComponent<ModeMedalCtrl>();

		//스토리 모드 팝업
		_storyLevelListMovingCtrl = _storyLevelList.GetComponent<UIMovingCtrl>();

		_storyModeRankInfoTextMovingCtrl = _storyModeRankInfoText.GetComponent<UIMovingCtrl>();

		//팝업 패널
		_popupPanelRT = _popupPanel.GetComponent<RectTransform>();
		_popupPanelImage = _popupPanel.GetComponent<Image>();
		_popupPanelImageFirstColor = _popupPanelImage.color;

		//움직일 패널
		_popupMoveObjectRT = _popupMoveObject.GetComponent<RectTransform>();
		// Taken before InitPopupState and before any popup opens, so it is the true resting
		// position.
		_popupMoveObjectFirstPosition = _popupMoveObjectRT.anchoredPosition3D;

		//스킬 팝업
		_skillPageCtrl = _skillPopup.GetComponent<SkillPageCtrl>();

		//리뷰 팝업
		_currentReplayPageDifficulty = DataMgr.Instance.GetCurrentDifficulty();
		SyncReplayPageDifficulty();
		_replayPopupScroll = _replayListPopup.GetComponent<ButtonScrollAreaMgr>();
		// One button per level per difficulty: levels 0 to GetMaxLevel, times two. For example, a
		// max level of 29 gives 60 buttons.
		_replayPopupScroll.SetButtonTotalCount((DataMgr.Instance.GetMaxLevel() + 1) * 2);

		//UserID
		_userIDText = _userIDTextObject.GetComponent<Text>();
		_userIDText.text = PluginMgr.Instance.GetUserID();
		
		// Hides the popup panel and every main popup and sets the state to Disable, so Escape can
		// open the Exit popup right away.
		InitPopupState();

		_currentSubpopup = SubPopupType.None;
		_subPopupPanel.SetActive(false);

		_itemSkillIconListCtrl = _iconListCtrlPrefab.GetComponent<SpecialEffectIconListCtrl>();

		_checkGoldUsePopupCtrl = _checkGoldUsePopup.GetComponent<UIMovingCtrl>();
		// Four sub-popup controllers share NoticeSubPopupScale, which decides what to hide from
		// _currentSubpopup rather than from the controller that fired.
		_checkGoldUsePopupCtrl.AddNoticeScaleEnd(NoticeSubPopupScale);
		_checkGoldUsePopup_ItemIconImage = _checkGoldUsePopup_ItemIcon.GetComponent<Image>();
		_checkGoldUsePopup_ItemNameText = _checkGoldUsePopup_ItemName.GetComponent<Text>();

		_checkGoldUsePopup_goldNumberCtrl = _checkGoldUsePopup_goldNumber.GetComponent<MyNumber>();

		_checkGoldUsePopup_goldNumberCtrl_1 = _checkGoldUsePopup_goldNumber_1.GetComponent<MyNumber>();
		_checkGoldUsePopup_countNumberCtrl_1 = _checkGoldUsePopup_countNumber_1.GetComponent<MyNumber>();

		_checkGoldUsePopup_goldNumberCtrl_2 = _checkGoldUsePopup_goldNumber_2.GetComponent<MyNumber>();
		_checkGoldUsePopup_countNumberCtrl_2 = _checkGoldUsePopup_countNumber_2.GetComponent<MyNumber>();

		_goldBuyItemIconArr = _goldBuyItemIconArrPrefab.GetComponent<GoldBuyItemIconArr>();

		_purchaseResultPopupMovingCtrl = _purchaseResutlPopup.GetComponent<UIMovingCtrl>();
		_purchaseResultPopupMovingCtrl.AddNoticeScaleEnd(NoticeSubPopupScale);
		_purchaseResultPopupTextCtrl = _purchaseResultPopupText.GetComponent<Text>();

		_connectingCircleMovingCtrl = _connectingCircle.GetComponent<UIMovingCtrl>();
		_connectingCircleMovingCtrl.AddNoticeScaleEnd(NoticeSubPopupScale);

		_cloudSyncPopupCtrl = _cloudSyncPopup.GetComponent<CloudSyncPopupCtrl>();

		_cloudSyncPopupMovingCtrl = _cloudSyncPopup.GetComponent<UIMovingCtrl>();
		_cloudSyncPopupMovingCtrl.AddNoticeScaleEnd(NoticeSubPopupScale);

		StoreMgr.Instance.SetStoreCtrl(_shopPopupPanel.GetComponent<StoreCtrl>());
		// StoreMgr calls CreateGoldAddEffect when gold is added, so the coin effect plays on this
		// scene's gold bar.
		StoreMgr.Instance.AddCreateGoldAddEffect(CreateGoldAddEffect);

		_leaderBoardRT = _leaderBoardButton.GetComponent<RectTransform>();
		_achievementRT = _achievementButton.GetComponent<RectTransform>();

		_gameVersionText = _gameVersion.GetComponent<Text>();
		_gameVersionText.text = GameVersion._sVersion;

		_selectLanguageButtonCtrl = _selectLanguageButton.GetComponent<SelectLanguageButtonCtrl>();

		_joystickSensitivitySlider = _joystickSensitivityObject.GetComponent<Slider>();
		_joystickSensitivityNumberCtrl = _joystickSensitivityNumber.GetComponent<MyNumber>();

		_joystickSizeSlider = _joystickSizeSliderObjet.GetComponent<Slider>();

		_restorePurchasesMultiLang = _restorePurchasesText.GetComponent<MutilLangText>();
		_restoreDataMultiLang = _restoreDataText.GetComponent<MutilLangText>();

		_creditPanelCtrl = _creditPanel.GetComponent<UIMovingCtrl>();

		_pcCtrl = _pcObject.GetComponent<MainMenuPCCtrl>();

		_lightCtrl = _lightObject.GetComponent<Light>();
		_mainCameraMgr = new CameraMgr(_mainCamera, _lightCtrl);
		// -1 marks that no in-app purchase is in progress yet.
		_currentBuyingItemIdx.SetValue(-1);

		// On devices where MyUtil.IsIphoneX is true, the menu button, gold bar and game info are
		// shifted vertically by MyUtil._iPhoneXOffsetY, keeping their x and z.
		if (MyUtil.IsIphoneX() == true) {
			RectTransform menuButtonRT = _menuButton.GetComponent<RectTransform>();

			RectTransform goldRT = _goldCoinBar.GetComponent<RectTransform>();
			menuButtonRT.anchoredPosition3D = new Vector3(
				menuButtonRT.anchoredPosition3D.x, 
				menuButtonRT.anchoredPosition3D.y + MyUtil._iPhoneXOffsetY, 
				menuButtonRT.anchoredPosition3D.z
			);

			goldRT.anchoredPosition3D = new Vector3(
				goldRT.anchoredPosition3D.x,
				goldRT.anchoredPosition3D.y + MyUtil._iPhoneXOffsetY,
				goldRT.anchoredPosition3D.z
			);

			//GamePlayInfo
			RectTransform gameInfoRT = _gamePlayInfo.GetComponent<RectTransform>();
			gameInfoRT.anchoredPosition3D = new Vector3(
				gameInfoRT.anchoredPosition3D.x,
				gameInfoRT.anchoredPosition3D.y + MyUtil._iPhoneXOffsetY,
				gameInfoRT.anchoredPosition3D.z
			);
		}

		//FPS
		_fpsObject.SetActive(false);

		_testText.SetActive(false);
		_googleFestivalButton.SetActive(false);

		// On a first run or first easy-mode run, both flags are cleared at once so the hint shows
		// only once, and the difficulty arrow scales in from 0 to 1.
		if (DataMgr.Instance.GetIsFirstRun() == true || DataMgr.Instance.GetIsFirstEasyMode() == true) {
			DataMgr.Instance.SetEndFirstRun();
			DataMgr.Instance.EndFirstEasyModeVersion();

			_difficultySellectArrow.SetActive(true);
			_difficultySellectArrowCtrl.SetScale(0);
			_difficultySellectArrowCtrl.StartScale(1, 0.5f, 0.08f, 0.7f, false);
		}
		else {
			_difficultySellectArrow.SetActive(false);
		}
	}

	/// <summary>
	/// Runs after all Awake calls and fills the menu with saved data: fade-out, skin discount
	/// badge, defence lock, medals, shadows, difficulty colours, gold and ad preloads.
	/// </summary>
	void Start () {
		_resetDataButton.SetActive(false);

		// Unless this load came from a difficulty change, the fader is forced to black before
		// fading out.
		if (DataMgr.Instance.NowDifficultyChageLoad() == false) {
			Fader.Instance.SetColor(Color.black);
		}
		Fader.Instance.FadeOut(1.0f);

		SyncSkinShopDiscountPopup();

		_newSelectSkillArrow.SetActive(DataMgr.Instance.CheckNoSelectSkill());

		_defenceModeLockPopupCtrl.AddNoticeScaleEnd(NoticeDefenceModeLockPopupEnd);

		// Shows the unlock level as the stored setting plus one, with 0 as the second number.
		_defenceModeOpenNumberMgr.SetNumber(DataMgr.Instance.GetGameSettingData(DataMgr.GameSettingDataType.DefenceModeActiveLevel) + 1, 0);
		
		// Defence mode unlocks once the last cleared level reaches the stored activation level;
		// for example, with a setting of 9 the lock hides when level 9 is cleared.
		if (DataMgr.Instance.GetLastClearLevel() >= DataMgr.Instance.GetGameSettingData(DataMgr.GameSettingDataType.DefenceModeActiveLevel)) {
			_defenceModeLock.SetActive(false);
		}
		else {
			_defenceModeLock.SetActive(true);
		}
		_defenceModeLockPopup.SetActive(false);

		//GPGS
		_leaderBoardButton.SetActive(false);
		_achievementButton.SetActive(false);
		// Marks both tweens idle so UpdateGPGSButtonMoving does nothing until SetActiveGPGSButton
		// starts one.
		_leaderBoardButtonAniInfo._isChanging = false;
		_achievementButtonAniInfo._isChanging = false;

		// Read before any slide runs, so these are the shown positions that the show tween returns
		// to.
		_leaderBoardFirstX = _leaderBoardRT.anchoredPosition3D.x;
		_achievemnetFirstX = _achievementRT.anchoredPosition3D.x;

		_iosGameCenterIMG.SetActive(false);
		_gpgsGameCenterIMG.SetActive(true);

		InitModeScoreInfo();
		SyncShadowFlag();
		// isInit true sets the final colours and arrow scale with no animation and starts the
		// matching BGM.
		SyncDifficulty(true);

		_goldCoinUICtrl.SetGoldNumber(PluginMgr.Instance.GetGoldSum());

		//광고 로딩
		PluginMgr.Instance.AdMobRequestRewardBasedVideo();
		PluginMgr.Instance.AdMobRequestInterstitial();

		// A reward index other than -1 means a reward is pending today, so the popup opens after a
		// short delay.
		if (PluginMgr.Instance.GetTodayRewardIdx() != -1) {
			StartCoroutine(DelayOpenDailyRewardPopup());
		}
	}

	/// <summary>
	/// Waits 0.5 s so the daily reward popup opens after the scene has started fading in.
	/// </summary>
	private IEnumerator DelayOpenDailyRewardPopup() {
		yield return new WaitForSeconds(0.5f);

		OpenPopup(PopupType.DailyReward);
	}

	/// <summary>
	/// Called every frame. While the 0.4 s countdown runs, it blends the menu colours towards the
	/// new difficulty and reloads the menu scene when the countdown ends.
	/// </summary>
	public void UpdateChangeDifficultyEffect() {
		if (_currentChangeDifficultyEffectTime > 0.0f) {
			_currentChangeDifficultyEffectTime -= Time.deltaTime;
			// At zero the countdown is clamped, the BGM for the new difficulty starts, and the
			// scene reloads; the blend below still runs once more at r = 0 or 1.
			if (_currentChangeDifficultyEffectTime <= 0.0f) {
				_currentChangeDifficultyEffectTime = 0.0f;
				PlayMenuBGM();
				StoreMgr.Instance.Clean();
				Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu");
			}

			// r is the remaining fraction: with 0.3 s left, r = 0.3 / 0.4 = 0.75.
			float r = _currentChangeDifficultyEffectTime / _changeDifficultyEffectTime;

			// The difficulty has already been switched when this runs. Going to hard (1) flips r
			// so the blend moves from easy to hard; in the example, 0.75 becomes 0.25. Going to
			// easy, r falls from 1 to 0.
			if(DataMgr.Instance.GetCurrentDifficulty() == 1) {
				r = 1.0f - r;
			}

			SetChangeDifficultyEffect(r);
		}
	}

	/// <summary>
	/// Applies one blend value r in 0..1 to the background, level list, start button and icon
	/// background colours and to the mob head scale; 0 is the easy look and 1 the hard look.
	/// </summary>
	public void SetChangeDifficultyEffect(float r) {
		_pcBGMaterial.color = _easyBGColor + _gapBGColor * r;

		// Head scale is 1.3 at r = 0, falling to 1.0 at r = 1; for example, r = 0.5 gives 1.15.
		_defenceMobHead1.transform.localScale = Vector3.one * 1.3f - Vector3.one * (0.3f * r);
		_defenceMobHead2.transform.localScale = Vector3.one * 1.3f - Vector3.one * (0.3f * r);

		_levelListBGImage.color = _easyLevelListBGColor + _gapLevelListBGColor * r;
		_storyStartButtonImage.color = _easyStoryStartButtonColor + _gapStoryStartButtonColor * r;
		_storyIconBGImage.color = _easyStoryIconBGColor + _gapStoryIconBGColor * r;
	}

	/// <summary>
	/// Shows the medal and label for the current difficulty (0 easy, otherwise hard) and sets the
	/// selected-skin arrow scale, 2.0 for easy and 1.0 for hard. With isInit the change is
	/// immediate and the BGM starts; otherwise the arrow animates over 0.4 s and the colours are
	/// left to UpdateChangeDifficultyEffect.
	/// </summary>
	public void SyncDifficulty(bool isInit = false) {
		if (DataMgr.Instance.GetCurrentDifficulty() == 0) {

			_difficultyHardMedal.SetActive(false);

			_difficultyHardText.SetActive(false);
			_difficultyEasyText.SetActive(true);

			if (isInit == true) {
				SoundMgr.Instance.PlayBGM(20000);
				SetChangeDifficultyEffect(0.0f);

				_skinPCListCtrl.SetCurrentSelectedSkinArrowScale(2.0f, 0.0f);
			}
			else {
				_skinPCListCtrl.SetCurrentSelectedSkinArrowScale(2.0f, _changeDifficultyEffectTime);
			}
		}
		else {
			_difficultyHardMedal.SetActive(true);

			_difficultyHardText.SetActive(true);
			_difficultyEasyText.SetActive(false);

			if (isInit == true) {
				SoundMgr.Instance.PlayBGM(20004);
				SetChangeDifficultyEffect(1.0f);

				_skinPCListCtrl.SetCurrentSelectedSkinArrowScale(1.0f, 0.0f);
			}
			else {
				_skinPCListCtrl.SetCurrentSelectedSkinArrowScale(1.0f, _changeDifficultyEffectTime);
			}
		}
	}

	/// <summary>
	/// Cycles the defence difficulty and wraps to 0; with a maximum of 3, difficulty 2 becomes 0.
	/// </summary>
	public void OnClickDefenceModeSelectedLevelIcon() {
		DataMgr.Instance.SetDefenceDifficulty((DataMgr.Instance.GetDefenceDifficulty() + 1) % DataMgr.Instance.GetDefenceDifficultyLevelMax());
		SyncDefenceModeLevelSelect();
	}

	/// <summary>
	/// Updates the score and medal only when SetLevel returns true, which the caller treats as the
	/// shown level having changed.
	/// </summary>
	private void SyncDefenceModeLevelSelect() {
		if (_defenceModeSelectedLevelCtrl.SetLevel(DataMgr.Instance.GetDefenceDifficulty()) == true) {

			_defenceModeScoreNumberMgr.SetNumber(DataMgr.Instance.GetDefenceLevelScore(DataMgr.Instance.GetDefenceDifficulty()), 0);

			_defenceMedalCtrl.SetIconImg(DataMgr.Instance.GetDefenceRank(-1, DataMgr.Instance.GetDefenceDifficulty()), DataMgr.Instance.GetDefenceDifficulty());
		}
	}

	/// <summary>
	/// Fills both mode panels. If a medal changed since the menu was last viewed, it first shows
	/// the old medal and then plays a change effect to the new one.
	/// </summary>
	private void InitModeScoreInfo()
	{
		_defenceModeScoreNumberMgr.SetNumber(DataMgr.Instance.GetDefenceLevelScore(DataMgr.Instance.GetDefenceDifficulty()), 0);

		_storyModeStarNumberMgr.SetNumber(DataMgr.Instance.GetStageStarSum(-1), DataMgr.Instance.GetStageStarMax());

		_storyModeTotalScoreNumberMgr.SetNumber(DataMgr.Instance.GetTotalScore(0), 0);

		_defenceModeSelectedLevelCtrl.SetLevel(DataMgr.Instance.GetDefenceDifficulty());

		// The defence effect starts after 1.5 s. If it plays, the story effect waits another 0.5 s
		// (2.0 s), otherwise the story effect starts at 1.5 s.
		float nextDelayTime = 1.5f;
		bool changedInfo = false;
		if (DataMgr.Instance.ChangedMainMenuDefenceMedal()) {
			_defenceMedalCtrl.SetIconImg(DataMgr.Instance.GetLastViewMainMenuDefenceRank(DataMgr.Instance.GetDefenceDifficulty()), DataMgr.Instance.GetDefenceDifficulty());
			_defenceMedalCtrl.PlayChangeEffect(nextDelayTime, DataMgr.Instance.GetDefenceRank(-1, DataMgr.Instance.GetDefenceDifficulty()), true);
			nextDelayTime += 0.5f;
			changedInfo = true;
		}
		else {
			_defenceMedalCtrl.SetIconImg(DataMgr.Instance.GetDefenceRank(-1, DataMgr.Instance.GetDefenceDifficulty()), DataMgr.Instance.GetDefenceDifficulty());
		}


		if (DataMgr.Instance.ChangedMainMenuStoryMedal()) {
			_storyMedalCtrl.SetIconImg(DataMgr.Instance.GetLastViewMainmenuStoryRank(), 0);
			_storyMedalCtrl.PlayChangeEffect(nextDelayTime, DataMgr.Instance.GetStoryRank(-1), true);
			changedInfo = true;
		}
		else {
			_storyMedalCtrl.SetIconImg(DataMgr.Instance.GetStoryRank(-1), 0);

		}

		// The last-viewed medals are updated only after a change effect was queued, so an
		// unchanged medal never replays its effect.
		if (changedInfo == true) {
			DataMgr.Instance.RefleshModeMedalViewInfo();
		}
	}

	public void ResetGameInfoText() {
		_gamePlayInfoCtrlObject.GetComponent<GamePlayInfoCtrl>().ResetInfo();
	}

	public void OnClickAddGoldButton() {
		StoreMgr.Instance.OpenStore();
	}
	
	/// <summary>
	/// Converts the source RectTransform into a screen position measured against the popup panel's
	/// size, then spawns the coin effect for count coins on the gold bar.
	/// </summary>
	public void CreateGoldAddEffect(int count, RectTransform rt) {
		_goldCoinUICtrl.SetUIInfo(_uiCamera, _popupPanelRT.rect.width, _popupPanelRT.rect.height);

		Vector3 sp = MyUtil.GetScreenPosition(_uiCamera, rt, _popupPanelRT.rect.width, _popupPanelRT.rect.height);

		_goldCoinUICtrl.CreateGoldGetEffect(sp, count, 0, 1.0f);
	}

	/// <summary>
	/// Toggles the skin shop. Opening previews the equipped skin and hides the discount badge;
	/// closing plays sound 4 after 0.4 s, in time with the slide-back.
	/// </summary>
	public void OnClickSkinShopButton() {
		if (_skinShopInfo.isOpen == false) {
			OpenSkinBuyUI();
			_skinShopInfo.currentSkinIdx.SetValue(DataMgr.Instance.GetSelectedSkin());
			_skinShopInfo.isOpen = true;
			SetCurrentSkinInfo();
			SoundMgr.Instance.PlayFX(SoundInfo.SFX.POPUP_ON, 1.0f);

			_skinShopDiscountPopup.SetActive(false);
		}
		else {
			CloseSkinBuyUI();
			_skinShopInfo.isOpen = false;

			// The delay matches slideDelay in CloseSkinBuyUI.
			StartCoroutine(DelaySound(_changeDifficultyEffectTime, 4));
		}
	}

	/// <summary>
	/// Plays sound effect fx at full volume after t seconds.
	/// </summary>
	private IEnumerator DelaySound(float t, int fx) {
		yield return new WaitForSeconds(t);

		SoundMgr.Instance.PlayFX(fx, 1.0f);
	}

	/// <summary>
	/// Deactivates the ability popup only when its scale-down finished at index 0, not after a
	/// scale-up.
	/// </summary>
	public void NoticeSkinAbilityInfoPopupScaleEnd() {
		if(_skinAbilityInfoPopupMoving.GetCurrentScaleIdx() == 0) {
			_skinAbilityInfoPopup.SetActive(false);
		}
	}

	/// <summary>
	/// Fills the ability popup: the name from the ability's name string, and the info string
	/// formatted with the ability's two values as {0} and {1}, both in the current language font.
	/// </summary>
	public void SetSkinAbilityInfoPopup(int abilityID) {
		int nameID = DataMgr.Instance.GetAbilityNameID(abilityID);
		int infoID = DataMgr.Instance.GetAbilityInfoID(abilityID);

		_skinAbilityNameTextCtrl.text = DataMgr.Instance._multiLangMgr.GetString(nameID);
		_skinAbilityNameTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();

		_uiTextBuilder.Remove(0, _uiTextBuilder.Length);
		_uiTextBuilder.AppendFormat(
			DataMgr.Instance._multiLangMgr.GetString(infoID),
			DataMgr.Instance.GetAbilityValue1(abilityID),
			DataMgr.Instance.GetAbilityValue2(abilityID)
		);

		_skinAbilityInfoTextCtrl.text = _uiTextBuilder.ToString();
		_skinAbilityInfoTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
	}

	/// <summary>
	/// Starts the scale-down only if the popup is visible; NoticeSkinAbilityInfoPopupScaleEnd then
	/// deactivates it.
	/// </summary>
	public void OffSkinAbilityInfoPopup() {
		if(_skinAbilityInfoPopup.activeSelf == true) {
			_skinAbilityInfoPopupMoving.StartScale(0, 0.0f, -0.05f, 0.3f, false);
		}
	}

	/// <summary>
	/// idx is the icon slot and doubles as the popup's position index. A hidden popup scales in at
	/// that slot; a visible one moves to the new slot.
	/// </summary>
	public void OnClickSkinAbilityButton(int idx) {

		SetSkinAbilityInfoPopup(DataMgr.Instance.GetSkinAbility(_skinShopInfo.currentSkinIdx.GetValue(), idx));

		if(_skinAbilityInfoPopupMoving.GetCurrentScaleIdx() == 0) {
			_skinAbilityInfoPopup.SetActive(true);
			_skinAbilityInfoPopupMoving.StartScale(1, 0.0f, 0.05f, 0.7f, false);
			_skinAbilityInfoPopupMoving.SetPosition(idx);
		}
		else {
			//두번째 클릭하면 Off해주기
			if(idx == _skinAbilityInfoPopupMoving.GetCurrentPosition()) {
				_skinAbilityInfoPopupMoving.StartScale(0, 0.0f, -0.05f, 0.3f, false);
			}

			// The move is started even when the popup is scaling away, so it ends positioned at
			// the clicked slot.
			_skinAbilityInfoPopupMoving.StartMove(idx, 0.0f, 0.05f, 0.7f, false);
		}
	}

	/// <summary>
	/// The shown skin index is taken from the carousel target right away, so the name, stats and
	/// buttons update during the rotation; NoticeSkinListMovingEnd sets it again when rotation
	/// stops.
	/// </summary>
	public void OnClickSkinLeftButton() {
		_skinPCListCtrl.StartMoveLeft();

		_skinShopInfo.currentSkinIdx.SetValue(_skinPCListCtrl.GetTargetIdx());
		OffSkinAbilityInfoPopup();
		SetCurrentSkinInfo();
	}

	/// <summary>
	/// Mirror of OnClickSkinLeftButton for the other direction.
	/// </summary>
	public void OnClickSkinRightButton() {
		_skinPCListCtrl.StartMoveRight();

		_skinShopInfo.currentSkinIdx.SetValue(_skinPCListCtrl.GetTargetIdx());
		OffSkinAbilityInfoPopup();
		SetCurrentSkinInfo();
	}

	/// <summary>
	/// Only starts the confirmation popup's scale-down; the panel hides in NoticeSubPopupScale.
	/// </summary>
	public void OnClickCheckUseGoldCancel() {
		CloseSubPopup();
	}

	/// <summary>
	/// Single-price confirm button, used for skins: swaps the confirmation for the connecting
	/// circle and completes the purchase in SkinGoldBuyDelay. Gold was already checked in
	/// OnClickSkinBuyGoldButton.
	/// </summary>
	public void OnClickCheckGoldUseButton() {
		switch(_checkGoldUsePopupInfo.itemType) {
			case GoldBuyItemType.Skin:
				CloseSubPopup();
				OpenSubPopup(SubPopupType.Connecting, -1, string.Empty);
				StartCoroutine(SkinGoldBuyDelay());
				break;
			case GoldBuyItemType.InGameItem:
				break;
		}
	}

	/// <summary>
	/// Two-price confirm for in-game items: idx 0 buys one item, idx 1 buys the bundle. Skins use
	/// the single button, so the Skin case does nothing.
	/// </summary>
	public void OnClickCheckGoldUseButtonDouble(int idx) {
		switch(_checkGoldUsePopupInfo.itemType) {
			case GoldBuyItemType.Skin:
				break;
			case GoldBuyItemType.InGameItem:
				int multiply = 1;	//한개 샀을때와 묶어서 샀을때
				
				// The bundle size comes from game setting 23 and is used both as the price
				// multiplier and as the number of items added.
				if(idx == 1) {
					multiply = DataMgr.Instance.GetGameSettingData(23);		//현재 설정된 수량 * 한개 샀을때 가격
				}

				// With a price of 100 and a bundle of 5, the bundle costs 500; if the gold total
				// is lower, the store's not-enough-gold popup opens instead of buying.
				if (DataMgr.Instance.GetItemPrice(_checkGoldUsePopupInfo.itemTypeIdx.GetValue()) * multiply > PluginMgr.Instance.GetGoldSum()) {
					//금회 모자라면 상점 창 열기
					CloseSubPopup();
					StoreMgr.Instance.OpenNotEnoughGold();
				}
				else {
					CloseSubPopup();
					OpenSubPopup(SubPopupType.Connecting, -1, string.Empty);
					StartCoroutine(ItemGoldBuyDelay(multiply));
				}
				break;
		}


	}

	/// <summary>
	/// After 0.5 s of connecting circle, closes it, reports and spends price times multiply gold,
	/// adds multiply items and refreshes the defence popup's item count and slot shadows.
	/// </summary>
	private IEnumerator ItemGoldBuyDelay(int multiply)
	{
		yield return new WaitForSeconds(0.5f);

		CloseSubPopup();

		PluginMgr.Instance.UnityAnalytics_GoldUse(PluginMgr.UseGoldType.Item, _checkGoldUsePopupInfo.itemTypeIdx.GetValue(), DataMgr.Instance.GetItemPrice(_checkGoldUsePopupInfo.itemTypeIdx.GetValue()) * multiply);
		PluginMgr.Instance.UseGold(DataMgr.Instance.GetItemPrice(_checkGoldUsePopupInfo.itemTypeIdx.GetValue()) * multiply);
		_goldCoinUICtrl.Reflesh();

		PluginMgr.Instance.AddItemCount(_checkGoldUsePopupInfo.itemTypeIdx.GetValue(), multiply);
		_defenceModePopupCtrl.RefleshItemCount(_checkGoldUsePopupInfo.itemTypeIdx.GetValue());

		_defenceModePopupCtrl.RefleshItemSlotEmptyShadowState();
	}

	/// <summary>
	/// After 0.7 s, spends the skin's gold price stored in _checkGoldUsePopupInfo, unlocks the
	/// previewed skin and opens the success popup, which also hides the connecting circle.
	/// </summary>
	private IEnumerator SkinGoldBuyDelay()
	{
		yield return new WaitForSeconds(0.7f);

		PluginMgr.Instance.UnityAnalytics_GoldUse(PluginMgr.UseGoldType.Skin, _skinShopInfo.currentSkinIdx.GetValue(), _checkGoldUsePopupInfo.useGold.GetValue());
		PluginMgr.Instance.UseGold(_checkGoldUsePopupInfo.useGold.GetValue());
		_goldCoinUICtrl.Reflesh();

		UnlockSkin(_skinShopInfo.currentSkinIdx.GetValue());

		OpenSubPopup(SubPopupType.PurchaseResultSuccess, _skinShopInfo.currentSkinIdx.GetValue(), string.Empty);
	}

	/// <summary>
	/// Ignored while the carousel turns, so the price check matches the skin on screen. With enough
	/// gold it asks for confirmation; otherwise it opens the not-enough-gold store popup.
	/// </summary>
	public void OnClickSkinBuyGoldButton() {
		if(_skinPCListCtrl.NowMoving() == false) {

			if(DataMgr.Instance.GetSkinGoldPrice(_skinShopInfo.currentSkinIdx.GetValue()) <= PluginMgr.Instance.GetGoldSum()) {
				OpenCheckGoldUsePopup(GoldBuyItemType.Skin, _skinShopInfo.currentSkinIdx.GetValue());
			}
			else {
				StoreMgr.Instance.OpenNotEnoughGold();
			}
		}
	}

	/// <summary>
	/// Real-money skin purchase: shows the connecting circle, records the skin index as the item in
	/// progress, then requests the skin's market product; the result comes back through
	/// OpenPurchaseResult.
	/// </summary>
	public void OnClickSkinBuyButton() {
		if (_skinPCListCtrl.NowMoving() == false) {
			OpenSubPopup(SubPopupType.Connecting, -1, string.Empty);
			_currentBuyingItemIdx.SetValue(_skinShopInfo.currentSkinIdx.GetValue());

			SIS.IAPManager.PurchaseProduct(DataMgr.Instance.GetSkinMarketID(_skinShopInfo.currentSkinIdx.GetValue()));
		}
	}

	private IEnumerator TestSkinPurchaseDelay() {
		yield return new WaitForSeconds(3.0f);

		SIS.IAPManager.PurchaseProduct(DataMgr.Instance.GetSkinMarketID(_skinShopInfo.currentSkinIdx.GetValue()));
	}

	/// <summary>
	/// Equips the previewed skin, saves locally and to the cloud skin slot, then refreshes the
	/// buttons so the label shows it as selected.
	/// </summary>
	public void OnClickSkinSelectButton() {
		if (_skinPCListCtrl.NowMoving() == false) {
			DataMgr.Instance.SetSelectedSkinIdx(_skinShopInfo.currentSkinIdx.GetValue());
			DataMgr.Instance.SavePlayerData();

			PluginMgr.Instance.SaveNPCloudData(PluginMgr.SaveCloudType.Skin);

			SyncSkinShopButton();
		}
	}

	/// <summary>
	/// Carousel callback with the index it stopped on.
	/// </summary>
	public void NoticeSkinListMovingEnd(int currentIdx) {
		_skinShopInfo.currentSkinIdx.SetValue(currentIdx);
	}

	/// <summary>
	/// Deactivates the event popup only after a scale-down, not after a scale-up.
	/// </summary>
	public void NoticeSkinBuyEventPopupScaleEnd() {
		if(_skinShopEventPopupMoving.GetCurrentScaleIdx() == 0) {
			_skinBuyEventPopup.SetActive(false);
		}
	}

	/// <summary>
	/// Switches the buy area between owned and not owned. Owned skins show the select button, with
	/// the selected label when equipped. Unowned skins show the store's local price, the gold price
	/// and, during an event, the event popup.
	/// </summary>
	public void SyncSkinShopButton() {
		if(DataMgr.Instance.GetSkinOpen(_skinShopInfo.currentSkinIdx.GetValue()) == true) {
			_skinBuyButton.SetActive(false);
			_skinBuyEventPopup.SetActive(false);
			_skinBuyGoldButton.SetActive(false);
			_skinSelectButton.SetActive(true);
			if (_skinShopInfo.currentSkinIdx.GetValue() == DataMgr.Instance.GetSelectedSkin()) {
				_skinSelectText.SetActive(false);
				_skinSelectedText.SetActive(true);
			}
			else {
				_skinSelectText.SetActive(true);
				_skinSelectedText.SetActive(false);
			}
		}
		else {
			_skinBuyButton.SetActive(true);

			_skinBuyGoldButton.SetActive(true);
			
			int idx = _skinShopInfo.currentSkinIdx.GetValue();
			_skinShopBuyTextCtrl.text = SIS.IAPManager.GetProductLocalPriceString(DataMgr.Instance.GetSkinMarketID(idx));
			_skinGoldPriceNumber.SetNumber(DataMgr.Instance.GetSkinGoldPrice(idx), 0);
			
			// The event text is the skin's event string formatted with its two options as {0} and
			// {1}, and the popup scales in from 0 each time this runs.
			if(DataMgr.Instance.GetSkinShopEvent(idx) == true) {
				_uiTextBuilder.Remove(0, _uiTextBuilder.Length);
				_uiTextBuilder.AppendFormat(
					DataMgr.Instance.GetSkinEventText(idx),
					DataMgr.Instance.GetSkinShopEventOption1(idx),
					DataMgr.Instance.GetSkinShopEventOption2(idx)
				);
				_skinBuyEventTextCtrl.text = _uiTextBuilder.ToString();
				_skinBuyEventTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();

				_skinBuyEventPopup.SetActive(true);
				_skinShopEventPopupMoving.SetScale(0);
				_skinShopEventPopupMoving.StartScale(1, 0.0f, 0.08f, 0.7f, false);
			}
			else {
				// With no event for this skin, a visible event popup scales away over 0.4 s and
				// hides itself in NoticeSkinBuyEventPopupScaleEnd.
				if(_skinBuyEventPopup.activeSelf == true) {
					_skinShopEventPopupMoving.StartScale(0, 0.0f, -0.08f, _changeDifficultyEffectTime, false);
				}
			}
			
			_skinSelectButton.SetActive(false);
		}
	}

	/// <summary>
	/// Refreshes every skin shop element for currentSkinIdx: title, grade label, two speed gauges,
	/// ability icons and, through SyncSkinShopButton, the buy area.
	/// </summary>
	public void SetCurrentSkinInfo() {
		int idx = _skinShopInfo.currentSkinIdx.GetValue();
		_skinShopTitleTextCtrl.text = DataMgr.Instance.GetSkinNameText(idx);
		_skinShopTitleTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();

		// Grades are stored in steps of 10000: a grade of 20000 gives index 1 (second label);
		// below 10000 the index is clamped to 0; 40000 or more gives an index with no matching
		// label, so all labels hide.
		int gradeIdx = (DataMgr.Instance.GetSkinGrade(idx) / 10000) - 1;

		if(gradeIdx < 0) {
			gradeIdx = 0;
		}

		for (int i = 0; i < _skinGradeTextObject.Length; ++i) {
			if(gradeIdx == i) {
				_skinGradeTextObject[i].SetActive(true);
			}
			else {
				_skinGradeTextObject[i].SetActive(false);
			}
		}

		_skinMovingGaugeCtrl.SetCount(DataMgr.Instance.GetSkinMoveSpeedUI(idx));
		_skinShotGaugeCtrl.SetCount(DataMgr.Instance.GetSkinReloadSpeedUI(idx));

		// Shows one icon per ability up to the array length and hides the unused slots; extra
		// abilities beyond the array are not shown.
		for (int i = 0; i < _skinAbilityIconArr.Length; ++i) {
			if(i < DataMgr.Instance.GetSkinAbilityCount(idx)) {
				_skinAbilityIconArr[i].SetActive(true);
				
				_skinAbilityIconButtonCtrlArr[i].SetType(AbilityNItemButtonCtrl.ButtonType.Ability, DataMgr.Instance.GetSkinAbility(idx, i));
			}
			else {
				_skinAbilityIconArr[i].SetActive(false);
			}
		}

		SyncSkinShopButton();
	}

	/// <summary>
	/// Slides the menu buttons and mode panels out to position 1 and then slides the five skin shop
	/// panels in from position 0 after a 0.4 s delay.
	/// </summary>
	public void OpenSkinBuyUI() {
		float scaleUpDelay = -0.07f;
		float slideDelay = _changeDifficultyEffectTime;
		float sideBottomDelay = _changeDifficultyEffectTime;
		float sideDesigDelay = 0.07f;
		float scaleUpTime = 0.6f;

		_skinPCListCtrl.SetCurrentSelectedSkinArrowScale(1.0f, slideDelay);

		_gamePlayInfoMoving.StartMove(1, 0.0f, scaleUpDelay, slideDelay, false);
		_skillButtonMoving.StartMove(1, 0.0f, scaleUpDelay, slideDelay, false);
		_replayButtonMoving.StartMove(1, 0.0f, scaleUpDelay, slideDelay, false);
		_gameCenterButtonMoving.StartMove(1, 0.0f, scaleUpDelay, slideDelay, false);
		_catoonButtonMoving.StartMove(1, 0.0f, scaleUpDelay, slideDelay, false);

		// Whichever mode panel is open, story list or defence popup, is sent back to 0; if neither
		// is open, both mode info panels slide out too.
		if(_storyLevelListMovingCtrl.GetCurrentPosition() == 1) {
			
			_difficultySettingMovingCtrl.StartMove(1, 0.0f, scaleUpDelay, slideDelay, false);
			_storyLevelListMovingCtrl.StartMove(0, 0.0f, scaleUpDelay, slideDelay, false);
		}
		else if(_defenceModePopupMovingCtrl.GetCurrentPosition() == 1) {
			_difficultySettingMovingCtrl.StartMove(1, 0.0f, scaleUpDelay, slideDelay, false);
			_defenceModePopupMovingCtrl.StartMove(0, 0.0f, scaleUpDelay, slideDelay, false);
		}
		else {
			_difficultySettingMovingCtrl.StartMove(1, 0.0f, scaleUpDelay, slideDelay, false);
			_defenceModeInfoMovingCtrl.StartMove(1, 0.0f, scaleUpDelay, slideDelay, false);
			_storyModeInfoMovingCtrl.StartMove(1, 0.0f, scaleUpDelay, slideDelay, false);
			_defenceModePopupMovingCtrl.StartMove(0, 0.0f, scaleUpDelay, slideDelay, false);
		}

		// Each shop panel is snapped to its start position before moving, so reopening during a
		// close animation restarts cleanly.
		_skinShopTitleMoving.SetPosition(0);
		_skinShopTitleMoving.StartMove(1, sideBottomDelay, sideDesigDelay, scaleUpTime, false);
		_skinShopSkinStatInfoMoving.SetPosition(0);
		_skinShopSkinStatInfoMoving.StartMove(1, sideBottomDelay, sideDesigDelay, scaleUpTime, false);
		_skinShopBuySelectMoving.SetPosition(0);
		_skinShopBuySelectMoving.StartMove(1, sideBottomDelay, sideDesigDelay, scaleUpTime, false);
		_skinShopLeftMoving.SetPosition(0);
		_skinShopLeftMoving.StartMove(1, sideBottomDelay, sideDesigDelay, scaleUpTime, false);
		_skinShopRightMoving.SetPosition(0);
		_skinShopRightMoving.StartMove(1, sideBottomDelay, sideDesigDelay, scaleUpTime, false);

		_skinShop.SetActive(true);

		_skinPCListCtrl.SetActiveList(true);

		SetCurrentSkinInfo();
	}

	/// <summary>
	/// Registered only while closing. When the title is back at position 0 the shop is deactivated
	/// and this callback removes itself, so later moves don't trigger it.
	/// </summary>
	public void NoticeSkinShopCloseAniEnd() {
		if (_skinShopTitleMoving.GetCurrentPosition() == 0) {
			_skinShop.SetActive(false);

			_skinShopTitleMoving.DeleteNoticeMovingEnd(NoticeSkinShopCloseAniEnd);
		}
	}

	/// <summary>
	/// Reverses OpenSkinBuyUI: shop panels leave after 0.4 s, and the menu elements return after
	/// 0.8 s (0.4 + 0.4), once the shop has cleared.
	/// </summary>
	public void CloseSkinBuyUI() {
		float slideDelay = _changeDifficultyEffectTime;
		float scaleUpDelay = -0.07f;
		float sideBottomDelay = _changeDifficultyEffectTime;
		float scaleDownDelay = slideDelay + _changeDifficultyEffectTime;
		float sideDesigDelay = 0.07f;
		float scaleUpTime = 0.6f;

		_gamePlayInfoMoving.StartMove(0, scaleDownDelay, sideDesigDelay, scaleUpTime, false);
		_skillButtonMoving.StartMove(0, scaleDownDelay, sideDesigDelay, scaleUpTime, false);
		_replayButtonMoving.StartMove(0, scaleDownDelay, sideDesigDelay, scaleUpTime, false);
		_gameCenterButtonMoving.StartMove(0, scaleDownDelay, sideDesigDelay, scaleUpTime, false);
		_catoonButtonMoving.StartMove(0, scaleDownDelay, sideDesigDelay, scaleUpTime, false);

		_difficultySettingMovingCtrl.StartMove(0, scaleDownDelay, sideDesigDelay, scaleUpTime, false);
		_defenceModeInfoMovingCtrl.StartMove(0, scaleDownDelay, sideDesigDelay, scaleUpTime, false);
		_storyModeInfoMovingCtrl.StartMove(0, scaleDownDelay, sideDesigDelay, scaleUpTime, false);
		_defenceModePopupMovingCtrl.StartMove(0, scaleDownDelay, sideDesigDelay, scaleUpTime, false);

		_skinShopTitleMoving.StartMove(0, slideDelay, scaleUpDelay, sideBottomDelay, false);
		_skinShopSkinStatInfoMoving.StartMove(0, slideDelay, scaleUpDelay, sideBottomDelay, false);
		_skinShopBuySelectMoving.StartMove(0, slideDelay, scaleUpDelay, sideBottomDelay, false);
		_skinShopLeftMoving.StartMove(0, slideDelay, scaleUpDelay, sideBottomDelay, false);
		_skinShopRightMoving.StartMove(0, slideDelay, scaleUpDelay, sideBottomDelay, false);

		// The title's move end is the signal that the whole shop has left; see
		// NoticeSkinShopCloseAniEnd.
		_skinShopTitleMoving.AddNoticeMovingEnd(NoticeSkinShopCloseAniEnd);

		OffSkinAbilityInfoPopup();

		// Restores the arrow scale for the current difficulty (2.0 easy, 1.0 hard), as
		// SyncDifficulty sets it.
		if (DataMgr.Instance.GetCurrentDifficulty() == 0) {
			_skinPCListCtrl.SetCurrentSelectedSkinArrowScale(2.0f, sideBottomDelay);
		}
		else {
			_skinPCListCtrl.SetCurrentSelectedSkinArrowScale(1.0f, sideBottomDelay);
		}

		_skinPCListCtrl.SetActiveList(false);
	}

	/// <summary>
	/// Moves the difficulty widget to position 3, slides both mode info panels away, and brings in
	/// the defence popup after 0.2 s with refreshed contents.
	/// </summary>
	public void OpenDefenceModeStartPopup()
	{
		_difficultySettingMovingCtrl.StartMove(3, 0.0f, -0.07f, _changeDifficultyEffectTime, false);
		_defenceModeInfoMovingCtrl.StartMove(1, 0.0f, -0.07f, _changeDifficultyEffectTime, false);
		_storyModeInfoMovingCtrl.StartMove(1, 0.0f, -0.07f, _changeDifficultyEffectTime, false);

		_defenceModePopupMovingCtrl.StartMove(1, 0.2f, 0.04f, 0.7f, false);
		_defenceModePopupCtrl.Reflesh();
		SoundMgr.Instance.PlayFX(SoundInfo.SFX.POPUP_ON, 1.0f);
	}

	/// <summary>
	/// Returns the difficulty widget and defence popup to 0 and slides the mode info panels back
	/// after 0.2 s.
	/// </summary>
	public void CloseDefenceModeStartPopup() {
		_difficultySettingMovingCtrl.StartMove(0, 0.0f, -0.1f, _changeDifficultyEffectTime, false);
		_defenceModeInfoMovingCtrl.StartMove(0, 0.2f, 0.07f, 0.6f, false);
		_storyModeInfoMovingCtrl.StartMove(0, 0.2f, 0.07f, 0.6f, false);

		_defenceModePopupMovingCtrl.StartMove(0, 0.0f, -0.1f, _changeDifficultyEffectTime, false);

		// The level may have changed inside the popup, so the score and medal in the info panel
		// are refreshed.
		SyncDefenceModeLevelSelect();

		SoundMgr.Instance.PlayFX(SoundInfo.SFX.POPUP_ON, 1.0f);
	}

	/// <summary>
	/// Same as opening the defence popup, but the difficulty widget goes to position 2 and the
	/// story level list slides in.
	/// </summary>
	public void OpenStoryModeLevelList() {
		_difficultySettingMovingCtrl.StartMove(2, 0.0f, -0.07f, _changeDifficultyEffectTime, false);
		_defenceModeInfoMovingCtrl.StartMove(1, 0.0f, -0.07f, _changeDifficultyEffectTime, false);
		_storyModeInfoMovingCtrl.StartMove(1, 0.0f, -0.07f, _changeDifficultyEffectTime, false);

		_storyLevelListMovingCtrl.StartMove(1, 0.2f, 0.07f, 0.6f, false);
		SoundMgr.Instance.PlayFX(SoundInfo.SFX.POPUP_ON, 1.0f);
	}

	/// <summary>
	/// Mirror of CloseDefenceModeStartPopup for the story level list.
	/// </summary>
	public void CloseStoryModeLevelList() {
		_difficultySettingMovingCtrl.StartMove(0, 0.0f, -0.1f, _changeDifficultyEffectTime, false);
		_defenceModeInfoMovingCtrl.StartMove(0, 0.2f, 0.07f, 0.6f, false);
		_storyModeInfoMovingCtrl.StartMove(0, 0.2f, 0.07f, 0.6f, false);

		_storyLevelListMovingCtrl.StartMove(0, 0.0f, -0.1f, _changeDifficultyEffectTime, false);
		SoundMgr.Instance.PlayFX(SoundInfo.SFX.POPUP_ON, 1.0f);
	}



	// Update is called once per frame
	void Update () {
		// The in-game load starts one frame after GoInGame asked for it; the latch is set first so
		// later requests are ignored during the fade.
		if (_goIngame == true) {
			_nowGoingInGame = true;
			_goIngame = false;
			StoreMgr.Instance.Clean();
			Fader.Instance.SetColor(Color.black);
			Fader.Instance.FadeIn(1.0f).LoadLevel(DataMgr.Instance.GetInGameSceneName());

		}
		else {
			UpdateAndroidBackButton();

			UpdatePopupMoving();

			UpdateGPGSButtonMoving();

			UpdateChangeDifficultyEffect();

			// While the connecting circle shows, the 40 s countdown runs. When it expires, a
			// restore request is sent, which leads to the restore result handling.
			if(_connectingCircle.activeSelf == true && _connectWatingTime > 0.0f) {
				_connectWatingTime -= Time.deltaTime;

				if(_connectWatingTime <= 0.0f) {
					_isWatingRestore = true;
					SIS.IAPManager.PurchaseProduct("restore");
				}
			}
		}
	}

	/// <summary>
	/// Handles the Escape key, which is the device back button on Android: it closes the top store
	/// popup, then the open main popup, or else asks to exit.
	/// </summary>
	private void UpdateAndroidBackButton() {
		
		if (Input.GetKeyUp(KeyCode.Escape)) {

			// Back is ignored while Connecting shows, so a purchase in progress can't be
			// dismissed.
			if (_currentSubpopup == SubPopupType.Connecting) {

			}
			else {
				// Store popups have priority and are closed only when the store is not networking.
				if (StoreMgr.Instance.PopupOpened()) {
					if (StoreMgr.Instance.NowNetworking() == false) {
						StoreMgr.Instance.CloseFrontStorePopup();
					}
				}
				else if (_currentPopupType == PopupType.None) {
					// Exit opens only when no popup is open or closing; during a close the state
					// is Close, so the press is dropped.
					if (_popupState == PopupState.Disable) {
						OpenPopup(PopupType.Exit);
					}
				}
				else {
					OnClickCloseAreaButton();
				}
			}
		}
	}

	/// <summary>
	/// Queues a level load for Update. Only the next unplayed level or an earlier one is allowed,
	/// unless this is a replay; a replay also loads the chosen replay for the difficulty shown on
	/// the replay page.
	/// </summary>
	public void GoInGame(int level, bool isReplay = false, ReplayDataMgr.SaveType replayType = ReplayDataMgr.SaveType.New) {
		if (_goIngame == false && _nowGoingInGame == false) {
			// With a last cleared level of 4, levels up to 5 are allowed.
			if (DataMgr.Instance.GetLastClearLevel() + 1 >= level || isReplay == true) {
				_goIngame = true;
				DataMgr.Instance.SetCurrentLevel(level);
				if (isReplay == true) {
					DataMgr.Instance._replayDataMgr.LoadReplayData(level, replayType, _currentReplayPageDifficulty);
				}
			}
		}
	}

	private void SyncBGMFlag() {
		_bgmOnImage.SetActive(DataMgr.Instance.GetBGMFlag());
		_bgmOffImage.SetActive(!DataMgr.Instance.GetBGMFlag());
	}

	private void SyncFXFlag() {
		_fxOnImage.SetActive(DataMgr.Instance.GetFXFlag());
		_fxOffImage.SetActive(!DataMgr.Instance.GetFXFlag());
	}

	/// <summary>
	/// With the shadow flag on, the light casts hard shadows and the under-shadow sprites are
	/// hidden; with it off, the sprites stand in for real shadows.
	/// </summary>
	private void SyncShadowFlag() {
		_skinPCListCtrl.SetPcListUnderShadow(!DataMgr.Instance.GetShadowFlag());
		_pcCtrl.SetActiveUnderShadow(!DataMgr.Instance.GetShadowFlag());

		if(DataMgr.Instance.GetShadowFlag() == true) {
			_lightCtrl.shadows = LightShadows.Hard;
		}
		else {
			_lightCtrl.shadows = LightShadows.None;
		}

		_shadowOnImage.SetActive(DataMgr.Instance.GetShadowFlag());
		_shadowOffImage.SetActive(!DataMgr.Instance.GetShadowFlag());

		_shadowOnText.SetActive(DataMgr.Instance.GetShadowFlag());
		_shadowOffText.SetActive(!DataMgr.Instance.GetShadowFlag());
	}

	/// <summary>
	/// Cloud icon: off unless sync is set to Use. Under Use, it shows complete after a successful
	/// init, connecting while init is requested, and off for None or failure.
	/// </summary>
	private void SyncCloudFlag() {
		switch(DataMgr.Instance.GetCloudSyncType()) {
			case FileSaveData.CloudSyncType.NoneSelect:
				_cloudOn.SetActive(false);
				_cloudOff.SetActive(true);
				break;
			case FileSaveData.CloudSyncType.Use:
				switch(PluginMgr.Instance.GetNPCloudInitState()) {
					case PluginMgr.CloudInitState.InitSuccess:
						_cloudOn.SetActive(true);
						_cloudCompleteIcon.SetActive(true);
						_cloudConnectingIcon.SetActive(false);
						_cloudOff.SetActive(false);
						break;
					case PluginMgr.CloudInitState.None:
					case PluginMgr.CloudInitState.InitFailed:
						_cloudOn.SetActive(false);
						_cloudCompleteIcon.SetActive(false);
						_cloudConnectingIcon.SetActive(false);
						_cloudOff.SetActive(true);
						break;
					case PluginMgr.CloudInitState.RequestInit:
						_cloudOn.SetActive(true);
						_cloudCompleteIcon.SetActive(false);
						_cloudConnectingIcon.SetActive(true);
						_cloudOff.SetActive(false);
						break;
				}
				break;
			case FileSaveData.CloudSyncType.NoUse:
				_cloudOn.SetActive(false);
				_cloudOff.SetActive(true);
				break;
		}
		
	}

	/// <summary>
	/// Resets the main popup system to Disable with every main popup hidden; called once from
	/// Awake.
	/// </summary>
	private void InitPopupState() {
		_popupPanel.SetActive(false);
		_currentPopupObject = null;
		_popupState = PopupState.Disable;
		_skillPopup.SetActive(false);
		_defencePopup.SetActive(false);
		_targetRangePopup.SetActive(false);
		_replayListPopup.SetActive(false);
		_ExitPopup.SetActive(false);
	}

	/// <summary>
	/// Text for a purchase result. The remove-ads and all-skill indices use the IAP name table, and
	/// any other index is treated as a skin. Failure uses string 30032 with name and message;
	/// success uses 30031 with the name.
	/// </summary>
	public string GetIAPPopupResultString(bool success, int idx, string msg) {
		_uiTextBuilder.Remove(0, _uiTextBuilder.Length);
		string productName = idx == DataMgr.Instance.GetRemoveAdsShopIdx() || DataMgr.Instance.isAllOpenSkillID(idx) ? DataMgr.Instance.GetIAPNameText(idx) : DataMgr.Instance.GetSkinNameText(idx);

		if(success == false) {
			_uiTextBuilder.AppendFormat(
				DataMgr.Instance._multiLangMgr.GetString(30032),
				productName,
				msg
			);
		}
		else {
			_uiTextBuilder.AppendFormat(
				DataMgr.Instance._multiLangMgr.GetString(30031),
				productName
			);
		}
		
		return _uiTextBuilder.ToString();
	}

	/// <summary>
	/// Restore result text: -1 and 0 each map to their own fixed string, and a positive count is
	/// formatted into string 30034.
	/// </summary>
	public string GetResotreResultString(int count) {
		_uiTextBuilder.Remove(0, _uiTextBuilder.Length);

		if(count == -1) {
			return DataMgr.Instance._multiLangMgr.GetString(30035);
		}
		else if(count == 0) {
			return DataMgr.Instance._multiLangMgr.GetString(30033);
		}
		else {
			_uiTextBuilder.AppendFormat(
				DataMgr.Instance._multiLangMgr.GetString(30034),
				count
			);

			return _uiTextBuilder.ToString();
		}
	}

	/// <summary>
	/// Shared scale-end callback for the sub-popup controllers. It only acts when the current
	/// sub-popup's controller ended at scale 0, then hides that popup and the shared panel.
	/// </summary>
	public void NoticeSubPopupScale() {
		switch(_currentSubpopup) {
			case SubPopupType.None:
				break;
			case SubPopupType.PurchaseResultSuccess:
			case SubPopupType.PurchaseResultFailed:
			case SubPopupType.RestorePurchaseSuccess:
			case SubPopupType.RestorePurchaseFailed:
				// For result popups the panel hides but _currentSubpopup keeps its value until the
				// next OpenSubPopup.
				if(_purchaseResultPopupMovingCtrl.GetCurrentScaleIdx() == 0) {
					_purchaseResutlPopup.SetActive(false);

					_subPopupPanel.SetActive(false);
				}
				break;
			case SubPopupType.Connecting:
				if (_connectingCircleMovingCtrl.GetCurrentScaleIdx() == 0) {
					_connectingCircle.SetActive(false);

					_subPopupPanel.SetActive(false);
					_currentSubpopup = SubPopupType.None;
				}
				break;
			case SubPopupType.CloudSyncPopup:
				if(_cloudSyncPopupMovingCtrl.GetCurrentScaleIdx() == 0) {
					_cloudSyncPopup.SetActive(false);

					_subPopupPanel.SetActive(false);
					_currentSubpopup = SubPopupType.None;
				}
				break;
			case SubPopupType.CheckGoldUse:
				if(_checkGoldUsePopupCtrl.GetCurrentScaleIdx() == 0) {
					_checkGoldUsePopup.SetActive(false);
					
					// The panel stays up if the connecting circle is showing, as when a gold
					// purchase swaps the confirmation for the circle.
					if(_connectingCircle.activeSelf == false) {
						_subPopupPanel.SetActive(false);
						_currentSubpopup = SubPopupType.None;
					}
				}
				break;
		}
	}

	/// <summary>
	/// Replaces the connecting circle with the result popup, scaling it in from 0, and ends the
	/// connect timeout.
	/// </summary>
	public void PurchaseResultPopupOpen() {
		_connectingCircle.SetActive(false);

		_purchaseResutlPopup.SetActive(true);
		_purchaseResultPopupMovingCtrl.SetScale(0);
		_purchaseResultPopupMovingCtrl.StartScale(1, 0.0f, 0.05f, 0.7f, false);

		// A negative value stops the Update countdown, so no restore request fires after a result
		// arrives.
		_connectWatingTime = -1.0f;
		_isWatingRestore = false;
	}

	/// <summary>
	/// Fills the gold confirmation for an item or skin and opens it. Items show the two-price
	/// layout (one item, or a bundle of setting 23); skins show a single price.
	/// </summary>
	public void OpenCheckGoldUsePopup(GoldBuyItemType itemType, int idx) {
		_checkGoldUsePopupInfo.itemType = itemType;
		_checkGoldUsePopupInfo.itemTypeIdx.SetValue(idx);

		switch(itemType) {
			case GoldBuyItemType.InGameItem:
				_checkGoldUsePopup_ItemIconImage.sprite = _itemSkillIconListCtrl.GetItemIcon(idx);
				_checkGoldUsePopup_ItemIconSub.SetActive(true);
				_checkGoldUsePopup_ItemNameText.text = DataMgr.Instance.GetItemName(idx);
				_checkGoldUsePopup_ItemNameText.font = DataMgr.Instance._multiLangMgr.GetFont();

				_checkGoldUsePopupBotton.SetActive(false);
				_checkGoldUsePopupDoubleButton.SetActive(true);

				_checkGoldUsePopupInfo.useGold.SetValue(DataMgr.Instance.GetItemPrice(idx));

				_checkGoldUsePopup_goldNumberCtrl_1.SetNumber(_checkGoldUsePopupInfo.useGold.GetValue(), 0);
				_checkGoldUsePopup_countNumberCtrl_1.SetNumber(0, 1);

				// Bundle price is the unit price times the bundle size: 100 × 5 = 500 for a bundle
				// of 5.
				_checkGoldUsePopup_goldNumberCtrl_2.SetNumber(_checkGoldUsePopupInfo.useGold.GetValue() * DataMgr.Instance.GetGameSettingData(23), 0);
				_checkGoldUsePopup_countNumberCtrl_2.SetNumber(0, DataMgr.Instance.GetGameSettingData(23));
				break;
			case GoldBuyItemType.Skin:
				_checkGoldUsePopup_ItemIconImage.sprite =_goldBuyItemIconArr.GetSkinIcon(idx);
				_checkGoldUsePopup_ItemIconSub.SetActive(false);
				_checkGoldUsePopup_ItemNameText.text = DataMgr.Instance.GetSkinNameText(idx);
				_checkGoldUsePopup_ItemNameText.font = DataMgr.Instance._multiLangMgr.GetFont();

				_checkGoldUsePopupBotton.SetActive(true);
				_checkGoldUsePopupDoubleButton.SetActive(false);

				_checkGoldUsePopupInfo.useGold.SetValue(DataMgr.Instance.GetSkinGoldPrice(idx));

				_checkGoldUsePopup_goldNumberCtrl.SetNumber(_checkGoldUsePopupInfo.useGold.GetValue(), 0);
				break;
		}

		OpenSubPopup(SubPopupType.CheckGoldUse, 0, null);
	}

	/// <summary>
	/// Shows the shared panel and the requested sub-popup. option carries the item index, restore
	/// count or -1 depending on type, and msg is the failure text.
	/// </summary>
	public void OpenSubPopup(SubPopupType subPopupType, int option, string msg) {
		_subPopupPanel.SetActive(true);

		switch(subPopupType) {
			case SubPopupType.PurchaseResultSuccess:
				PurchaseResultPopupOpen();

				SoundMgr.Instance.PlayFX(3, 1.0f);
				SoundMgr.Instance.PlayFX(5, 1.0f);

				_purchaseResultPopupTextCtrl.text = GetIAPPopupResultString(true, option, string.Empty);
				_purchaseResultPopupTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
				break;
			case SubPopupType.PurchaseResultFailed:
				PurchaseResultPopupOpen();

				_purchaseResultPopupTextCtrl.text = GetIAPPopupResultString(false, option, msg);
				_purchaseResultPopupTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
				break;
			case SubPopupType.RestorePurchaseSuccess:
				PurchaseResultPopupOpen();

				SoundMgr.Instance.PlayFX(3, 1.0f);
				SoundMgr.Instance.PlayFX(5, 1.0f);

				_purchaseResultPopupTextCtrl.text = GetResotreResultString(option);
				_purchaseResultPopupTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
				break;
			case SubPopupType.RestorePurchaseFailed:
				PurchaseResultPopupOpen();

				_purchaseResultPopupTextCtrl.text = GetResotreResultString(option);
				_purchaseResultPopupTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();
				break;
			case SubPopupType.Connecting:
				// Each Connecting open restarts the 40 s timeout and clears the restore flag.
				_connectWatingTime = 40.0f;
				_isWatingRestore = false;

				_connectingCircle.SetActive(true);
				_connectingCircleMovingCtrl.SetScale(0);
				_connectingCircleMovingCtrl.StartScale(1, 0.0f, 0.05f, 0.7f, false);
				break;
			case SubPopupType.CloudSyncPopup:
				// Cloud data info is built before the popup refreshes its contents.
				PluginMgr.Instance.CreateCloudDataInfo();

				_cloudSyncPopup.SetActive(true);
				_cloudSyncPopupCtrl.Reflesh();
				_cloudSyncPopupMovingCtrl.SetScale(0);
				_cloudSyncPopupMovingCtrl.StartScale(1, 0.0f, 0.04f, 0.7f, false);
				break;
			case SubPopupType.CheckGoldUse:
				_checkGoldUsePopupCtrl.SetScale(0);
				_checkGoldUsePopupCtrl.StartScale(1, 0.0f, 0.04f, 0.7f, false);
				_checkGoldUsePopup.SetActive(true);
				break;
		}

		// Recorded after setup so the result popup methods called above see the previous value
		// while running.
		_currentSubpopup = subPopupType;
	}

	/// <summary>
	/// Only starts the current sub-popup's 0.4 s scale-down; deactivation happens in
	/// NoticeSubPopupScale when the scale ends.
	/// </summary>
	public void CloseSubPopup() {
		switch (_currentSubpopup) {
			case SubPopupType.PurchaseResultSuccess:
			case SubPopupType.PurchaseResultFailed:
			case SubPopupType.RestorePurchaseSuccess:
			case SubPopupType.RestorePurchaseFailed:
				_purchaseResultPopupMovingCtrl.StartScale(0, 0.0f, -0.05f, _changeDifficultyEffectTime, false);
				break;
			case SubPopupType.Connecting:
				_connectingCircleMovingCtrl.StartScale(0, 0.0f, -0.05f, _changeDifficultyEffectTime, false);
				break;
			case SubPopupType.CloudSyncPopup:
				_cloudSyncPopupMovingCtrl.StartScale(0, 0.0f, -0.05f, _changeDifficultyEffectTime, false);

				// Leaving the cloud popup may have changed the sync choice, so the options icon is
				// refreshed.
				SyncCloudFlag();
				break;
			case SubPopupType.CheckGoldUse:
				_checkGoldUsePopupCtrl.StartScale(0, 0.0f, -0.05f, _changeDifficultyEffectTime, false);
				break;
		}
	}

	/// <summary>
	/// Activates the panel, prepares the requested popup's contents, and starts the slide-in from
	/// above with the panel fading from transparent. It also hides the leaderboard buttons.
	/// </summary>
	private void OpenPopup(PopupType popupType, int option = -1) {
		
		_popupPanel.SetActive(true);
		
		switch (popupType) {
			case PopupType.MainMenu:
				_currentPopupObject = _menuPopup;

				SyncBGMFlag();
				SyncFXFlag();
				SyncShadowFlag();
				SyncBloodEffect();
				SyncCloudFlag();

				//ControllSetting
				float sensitive = DataMgr.Instance.GetJosystickSensitivity();
				// Converts stored sensitivity back to a 0..1 slider value, the inverse of
				// OnClickJoystickSensitivity: 0.6 gives (0.6 - 0.2) / 0.8 = 0.5.
				_joystickSensitivitySlider.value = (sensitive - 0.2f) / 0.8f;

				// Shown as whole and hundredths parts: 0.6 is shown as 0 and 60.
				_joystickSensitivityNumberCtrl.SetNumber((int)sensitive, (int)(sensitive * 100) % 100);

				// Joystick scale from 0.5 to 1.0 maps to slider 0..1: 0.75 gives 0.5.
				_joystickSizeSlider.value = (DataMgr.Instance.GetJoystickScale() - 0.5f) / 0.5f;
				_joystickImage.transform.localScale = Vector3.one * DataMgr.Instance.GetJoystickScale();

				_selectLanguageButtonCtrl.DeActiveSelectPopup();
				break;
			case PopupType.SkillPage:
				_currentPopupObject = _skillPopup;

				break;
			case PopupType.TargetRangeMode:
				_currentPopupObject = _targetRangePopup;
				break;
			case PopupType.ReplayList:
				// The replay list always opens on the current game difficulty and rebuilds its
				// buttons.
				_currentReplayPageDifficulty = DataMgr.Instance.GetCurrentDifficulty();
				SyncReplayPageDifficulty();
				_replayPopupScroll.Refresh();

				_currentPopupObject = _replayListPopup;
				break;
			case PopupType.Exit:
				_currentPopupObject = _ExitPopup;
				break;
			case PopupType.GoogleIndieFestival:
				_currentPopupObject = _googleFestivalPopup;
				break;
			case PopupType.GoogleIndieFestival_Limit:
				_currentPopupObject = _googleFestivalPopup_Limit;
				break;
			case PopupType.DefenceRankList:
				_currentPopupObject = _defenceRankListPopup;
				break;
			case PopupType.StoryRankList:
				_currentPopupObject = _storyRankListPopup;

				// The rank info bubble starts hidden at scale 0 each time.
				_storyModeRankInfoText.SetActive(false);
				_storyModeRankInfoTextMovingCtrl.SetScale(0);
				break;
			case PopupType.DifficultyHardInfo:
				_currentPopupObject = _difficultyHardInfoPopup;
				break;
			case PopupType.DifficultyEasyInfo:
				_currentPopupObject = _difficultyEasyInfoPopup;
				break;
			case PopupType.DailyReward:
				_currentPopupObject = _dailyRewardPopup;
				break;
			default:
				break;
		}
		// State and type are set for every case; the popup object comes from the case chosen
		// above.
		_popupState = PopupState.Open;
		_currentPopupObject.SetActive(true);
		_currentPopupType = popupType;

		
		// Start Y is half the panel height plus half the object height; with a 1920 panel and a
		// 1000 object, that is 1460, and the object then eases to its resting Y in 0.5 s.
		float targetY = _popupPanelRT.rect.height * 0.5f + _popupMoveObjectRT.rect.height * 0.5f;
		_popupMoveObjectRT.anchoredPosition3D = new Vector3(_popupMoveObjectFirstPosition.x, targetY, _popupMoveObjectFirstPosition.z);

		//_popupMoveInfo, startV, targetV, targetTime, delayTime, acceleTime, breakTime
		MyUtil.InitValueWithTimeRatio(ref _popupMoveInfo, targetY, _popupMoveObjectFirstPosition.y, _popupMoveTime, 0.0f, 0.05f, 0.7f);
		// Alpha starts at 0; UpdatePopupMoving raises it in step with the slide.
		_popupPanelImage.color = new Color(_popupPanelImageFirstColor.r, _popupPanelImageFirstColor.g, _popupPanelImageFirstColor.b, 0.0f);

		SetActiveGPGSButton(false);
		SoundMgr.Instance.PlayFX(SoundInfo.SFX.POPUP_ON, 1.0f);
	}

	/// <summary>
	/// Starts sliding out the open main popup after saving its data. If the skill options are open
	/// inside the menu popup, only those close and the menu stays.
	/// </summary>
	public void CloseCurrentPopup() {
		if (_currentPopupType != PopupType.None) {
			switch (_currentPopupType) {
				case PopupType.MainMenu:
					if (_skillOptionBG.activeSelf == true) {
						OnClickSkillOptionPopupClose();
						return;
					}

					// Closes the language list and saves options, so settings changed in the menu
					// persist.
					_selectLanguageButtonCtrl.SetActiveSelectPopup(false);
					DataMgr.Instance.SaveOption();
					break;
				case PopupType.SkillPage:
					// Saves skill choices and refreshes the new-skill arrow, which shows while a
					// skill is still unselected.
					DataMgr.Instance.SavePlayerData();

					_newSelectSkillArrow.SetActive(DataMgr.Instance.CheckNoSelectSkill());

					_skillPageCtrl.SetActivePopup(false);
					break;
				default:
					break;
			}

			// The slide-out starts from the current Y, so closing mid-open reverses smoothly back
			// to the off-screen start.
			float targetY = _popupMoveObjectRT.anchoredPosition3D.y;
			//_popupMoveInfo, startV, targetV, targetTime, delayTime, acceleTime, breakTime
			MyUtil.InitValueWithTimeRatio(ref _popupMoveInfo, targetY, _popupMoveInfo._startV, _popupMoveTime, 0.0f, -0.1f, 0.3f);

			// Clearing the type right away means a second close or back press does nothing while
			// sliding out.
			_currentPopupType = PopupType.None;
			_popupState = PopupState.Close;
			SoundMgr.Instance.PlayFX(SoundInfo.SFX.POPUP_ON, 1.0f);
		}
	}

	/// <summary>
	/// Advances the main popup tween each frame, moves the object and fades the panel alpha with
	/// the time fraction. At the end it moves Open to Idle, or Close to fully hidden and Disable.
	/// </summary>
	private void UpdatePopupMoving() {
		if (_popupMoveInfo._isChanging == true) {
			MyUtil.UpdateValueWithTimeRatio(ref _popupMoveInfo, Time.deltaTime);

			_popupMoveObjectRT.anchoredPosition3D = new Vector3(_popupMoveObjectRT.anchoredPosition3D.x, _popupMoveInfo._currentV, _popupMoveObjectRT.anchoredPosition3D.z);

			
			// Fraction of tween time elapsed; halfway through opening, alpha is half the original,
			// and halfway through closing, it is half again.
			float r = _popupMoveInfo._currentTime / _popupMoveInfo._targetTime;
			if (_popupState == PopupState.Open) {
				Color c = _popupPanelImageFirstColor;
				c.a = _popupPanelImageFirstColor.a * r;
				_popupPanelImage.color = c;
			}
			else {
				Color c = _popupPanelImageFirstColor;
				c.a = _popupPanelImageFirstColor.a - _popupPanelImageFirstColor.a * r;
				_popupPanelImage.color = c;
			}
			
			if (_popupMoveInfo._isChanging == false) {
				if (_popupState == PopupState.Open) {
					_popupState = PopupState.Idle;
				}
				else if (_popupState == PopupState.Close) {
					_popupPanel.SetActive(false);
					_currentPopupObject.SetActive(false);
					_popupState = PopupState.Disable;
				}
			}
		}
	}

	public Camera GetUICamera() {
		return _uiCamera;
	}

	/// <summary>
	/// Tells whether a screen point hits the leaderboard or achievement button. Both are tested
	/// only while the leaderboard button is active, since the two are shown and hidden together.
	/// </summary>
	public bool IsTouchedGPGSButtonArea(Vector2 point) {
		if (_leaderBoardButton.activeSelf == true) {
			if (RectTransformUtility.RectangleContainsScreenPoint(_leaderBoardRT, point, _uiCamera) == true) {
				return true;
			}
			if (RectTransformUtility.RectangleContainsScreenPoint(_achievementRT, point, _uiCamera) == true) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Starts a 0.25 s slide of both buttons between x = 0 and their shown X, only when the
	/// requested state differs from the leaderboard button's current one.
	/// </summary>
	public void SetActiveGPGSButton(bool active) {
		if (_leaderBoardButton.activeSelf != active) {
			float aniTime = 0.25f;

			if (active == true) {
				_leaderBoardButton.SetActive(true);
				_achievementButton.SetActive(true);

				// Buttons are activated before sliding out from x = 0 to their shown positions.
				MyUtil.InitValueWithTimeRatio(ref _leaderBoardButtonAniInfo, 0.0f, _leaderBoardFirstX, aniTime, 0.0f, 0.0f, 0.0f);
				MyUtil.InitValueWithTimeRatio(ref _achievementButtonAniInfo, 0.0f, _achievemnetFirstX, aniTime, 0.0f, 0.0f, 0.0f);

			}
			else {
				// Hiding slides to x = 0; UpdateGPGSButtonMoving deactivates them when done.
				MyUtil.InitValueWithTimeRatio(ref _leaderBoardButtonAniInfo, _leaderBoardFirstX, 0.0f, aniTime, 0.0f, 0.0f, 0.0f);
				MyUtil.InitValueWithTimeRatio(ref _achievementButtonAniInfo, _achievemnetFirstX, 0.0f, aniTime, 0.0f, 0.0f, 0.0f);
			}

		}
	}

	/// <summary>
	/// Both buttons share the leaderboard tween's timing, so only that one is checked for
	/// completion; a finished tween with target 0 means a hide, which deactivates both.
	/// </summary>
	private void UpdateGPGSButtonMoving() {
		if (_leaderBoardButtonAniInfo._isChanging == true) {
			MyUtil.UpdateValueWithTimeRatio(ref _leaderBoardButtonAniInfo, Time.deltaTime);
			MyUtil.UpdateValueWithTimeRatio(ref _achievementButtonAniInfo, Time.deltaTime);

			_leaderBoardRT.anchoredPosition3D = new Vector3(_leaderBoardButtonAniInfo._currentV, _leaderBoardRT.anchoredPosition3D.y, _leaderBoardRT.anchoredPosition3D.z);
			_achievementRT.anchoredPosition3D = new Vector3(_achievementButtonAniInfo._currentV, _achievementRT.anchoredPosition3D.y, _achievementRT.anchoredPosition3D.z);

			if (_leaderBoardButtonAniInfo._isChanging == false && _leaderBoardButtonAniInfo._targetV == 0.0f) {
				_leaderBoardButton.SetActive(false);
				_achievementButton.SetActive(false);
			}
		}
	}

	/// <summary>
	/// True while the main popup panel is active, including during its slide-in and slide-out.
	/// </summary>
	public bool GetActivePopup() {
		return _popupPanel.activeSelf;
	}

	public void OnClickMenuButton() {
		OpenPopup(PopupType.MainMenu);
	}

	/// <summary>
	/// Tapping outside closes the main popup, except the daily reward popup, which stays open.
	/// </summary>
	public void OnClickCloseAreaButton() {

		if (_currentPopupType == MainMenuMgr.PopupType.DailyReward ){
			//어느것도 눌리지 않기!!
			
		}
		else {
			CloseCurrentPopup();
		}

	}

	/// <summary>
	/// BGM id follows the difficulty: 20000 for easy (0), 20004 for anything else.
	/// </summary>
	public void PlayMenuBGM() {
		if (DataMgr.Instance.GetCurrentDifficulty() == 0) {
			SoundMgr.Instance.PlayBGM(20000);
		}
		else {
			SoundMgr.Instance.PlayBGM(20004);
		}
	}

	/// <summary>
	/// SwitchBGMFlag returns the new flag: off stops music, on restarts the difficulty BGM; the
	/// option is saved either way.
	/// </summary>
	public void OnClickBGMButton() {
		if(DataMgr.Instance.SwitchBGMFlag() == false) {
			SoundMgr.Instance.StopBGM();
		}
		else {
			PlayMenuBGM();
		}
		SyncBGMFlag();

		DataMgr.Instance.SaveOption();
	}

	public void OnClickCloud() {
		OpenSubPopup(SubPopupType.CloudSyncPopup, 0, null);	
	}

	/// <summary>
	/// When the cloud popup reports a completed sync, the store is cleared and the menu scene
	/// reloads so the synced data is shown.
	/// </summary>
	public void OnClickCloudSyncPopupComplete() {
		if(_cloudSyncPopupCtrl.OnClickComplete() == true) {
			StoreMgr.Instance.Clean();

			Fader.Instance.SetColor(Color.black);
			Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu");
		}
	}

	/// <summary>
	/// Lets the cloud popup handle its close before the sub-popup scales away.
	/// </summary>
	public void OnClickCloudSyncPopupClose() {
		_cloudSyncPopupCtrl.OnClickCloseButton();
		CloseSubPopup();
	}

	/// <summary>
	/// Turning effects off also stops any playing effect; turning on has no immediate sound.
	/// </summary>
	public void OnClickFXButton() {
		if (DataMgr.Instance.SwitchFXFlag() == false) {
			SoundMgr.Instance.StopFX();
		}

		SyncFXFlag();

		DataMgr.Instance.SaveOption();
	}

	public void OnClickShadowButton() {
		DataMgr.Instance.SwitchShadowFlag();

		SyncShadowFlag();

		DataMgr.Instance.SaveOption();
	}

	/// <summary>
	/// Opens one of two pages depending on whether the current language is Korean.
	/// </summary>
	public void OnClickHomePageButton() {
		if (DataMgr.Instance._multiLangMgr.NowKorean() == true) {
			Application.OpenURL("https://cafe.example/game-community");
		}
		else {
			Application.OpenURL("https://social.example/game-page");
		}
	}

	public void OnClickEmailButton() {
		MyUtil.GoFeedbackEMail(1);
	}

	/// <summary>
	/// Wipes saved data and reloads the menu scene through a black fade so every panel rebuilds
	/// from the reset state.
	/// </summary>
	public void OnClickResetDataButton() {
		StoreMgr.Instance.Clean();
		DataMgr.Instance.ResetFileSaveData();
		
		Fader.Instance.SetColor(Color.black);
		Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu");
	}

	public void OnClickRecoverDataButton() {

	}

	public void OnClickSaveCloudButton() {

	}

	/// <summary>
	/// Shows credits by scaling the panel up from 0.
	/// </summary>
	public void OnClickOpenCredit() {
		_creditPanelCtrl.SetScale(0);
		_creditPanel.SetActive(true);
		_creditPanelCtrl.StartScale(1, 0.0f, 0.07f, 0.7f, false);
	}

	/// <summary>
	/// One-shot callback: removes itself, then hides the panel, so scaling the credits back up
	/// later doesn't trigger it.
	/// </summary>
	public void NoticeCreditPanelScale() {
		_creditPanelCtrl.DeleteNoticeScaleEnd(NoticeCreditPanelScale);
		_creditPanel.SetActive(false);
	}

	/// <summary>
	/// Registers the hide callback just before starting the 0.4 s scale-down.
	/// </summary>
	public void OnClickCloseCredit() {
		_creditPanelCtrl.AddNoticeScaleEnd(NoticeCreditPanelScale);
		_creditPanelCtrl.StartScale(0, 0.0f, -0.07f, _changeDifficultyEffectTime, false);
	}

	/// <summary>
	/// Marks every product that the store database reports as purchased, counts them, refreshes the
	/// ad button and skill page, saves only when something was restored, and shows the count.
	/// </summary>
	public void OnClickRestorePurchaseButton() {
		int count = 0;
		for (int i = 0; i < DataMgr.Instance.GetIAPCount(); ++i) {
			if (SIS.DBManager.isPurchased(DataMgr.Instance.GetIAPProductID(i))) {
				Debug.Log("restore itemp = " + i);
				DataMgr.Instance.SetOpenIAPItem(i);
				++count;
			}
		}

		// Restoring may have set the no-ads flag, so the button is hidden.
		if(DataMgr.Instance.NoAds() == true) {
			NoAdButtonActive(false);
		}

		if (DataMgr.Instance.GetAllSkillOpen() == true) {
			_skillPageCtrl.Reflesh();
		}

		if (count > 0) {
			DataMgr.Instance.SavePlayerData();
		}

		// Reported as a success even when nothing was restored; a count of 0 selects its own
		// message.
		OpenRestoreResultPopup(true, count);
	}

	/// <summary>
	/// Starts the remove-ads purchase; the shop index is recorded so OpenPurchaseResult can name it
	/// and apply it.
	/// </summary>
	public void OnClickRemoveAdsButton() {
		OpenSubPopup(SubPopupType.Connecting, -1, string.Empty);
		_currentBuyingItemIdx.SetValue(DataMgr.Instance.GetRemoveAdsShopIdx());
		SIS.IAPManager.PurchaseProduct("removeAds");
	}

	private IEnumerator TestPurchaseDelay() {
		yield return new WaitForSeconds(3.0f);

		SIS.IAPManager.PurchaseProduct("removeAds");
	}

	public void NoAdButtonActive(bool active) {
		_noAdsButton.SetActive(active);
	}

	/// <summary>
	/// Same flow as remove-ads, for the all-skill unlock product.
	/// </summary>
	public void OnClickAllopenSkillButton() {
		OpenSubPopup(SubPopupType.Connecting, -1, string.Empty);
		_currentBuyingItemIdx.SetValue(DataMgr.Instance.GetAllOpenSkillIdx());
		SIS.IAPManager.PurchaseProduct("allopenskill");
	}

	private IEnumerator TestPurchaseDelay_skillopen() {
		yield return new WaitForSeconds(3.0f);

		SIS.IAPManager.PurchaseProduct("allopenskill");
	}

	/// <summary>
	/// Grants a skin and equips it, saves locally, refreshes the shop buttons and saves the skin
	/// slot to the cloud.
	/// </summary>
	private void UnlockSkin(int idx) {
		DataMgr.Instance.AddSkinOpen(idx);
		DataMgr.Instance.SetSelectedSkinIdx(idx);
		DataMgr.Instance.SavePlayerData();
		SyncSkinShopButton();

		PluginMgr.Instance.SaveNPCloudData(PluginMgr.SaveCloudType.Skin);
	}

	/// <summary>
	/// Purchase callback. On success it finds the item index for the product id and applies it as
	/// no-ads, all-skill unlock or a skin, then shows success and clears the in-progress index.
	/// </summary>
	public void OpenPurchaseResult(bool success, string pid) {
		if(success == true) {
			int idx = DataMgr.Instance.GetIAPItemIdxWithProductID(pid);
			// An index of 0 from the lookup falls back to the index recorded when the purchase
			// began.
			if(idx == 0) {
				Debug.Log("OpenPurchaseResult == 0");
				idx = _currentBuyingItemIdx.GetValue();
			}

			//idx는 광고제거, 전체 스킬개방은 버튼의 IAP 인덱스, 그외에는 스킨 인덱스!!
			if (idx == DataMgr.Instance.GetRemoveAdsShopIdx()) {
				DataMgr.Instance.SetNoAds(true);
				NoAdButtonActive(false);

				PluginMgr.Instance.SaveNPCloudData(PluginMgr.SaveCloudType.Option);
			}
			else if (DataMgr.Instance.isAllOpenSkillID(idx) == true) {
				DataMgr.Instance.SetAllSkillOpen(true);

				PluginMgr.Instance.SaveNPCloudData(PluginMgr.SaveCloudType.Option);

				_skillPageCtrl.Reflesh();
			}
			else {
				UnlockSkin(idx);
			}

			OpenSubPopup(SubPopupType.PurchaseResultSuccess, idx, string.Empty);
			_currentBuyingItemIdx.SetValue(-1);
		}
		else {
			// Failure keeps the in-progress index for the product name and passes pid as the
			// message text.
			OpenSubPopup(SubPopupType.PurchaseResultFailed, _currentBuyingItemIdx.GetValue(), pid);
		}
	}

	/// <summary>
	/// The discount badge shows while at most one skin is owned.
	/// </summary>
	public void SyncSkinShopDiscountPopup() {
		if(DataMgr.Instance.GetSkinOpenCount() <= 1) {
			_skinShopDiscountPopup.SetActive(true);
		}
		else {
			_skinShopDiscountPopup.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the restore result. On success it also refreshes the discount badge, the shop buttons
	/// if the shop is open, and the skill page if all skills are now open.
	/// </summary>
	public void OpenRestoreResultPopup(bool success, int count) {
		if(success == true) {
			OpenSubPopup(SubPopupType.RestorePurchaseSuccess, count, string.Empty);
			SyncSkinShopDiscountPopup();

			if(_skinShop.activeSelf == true) {
				SyncSkinShopButton();
			}

			if(DataMgr.Instance.GetAllSkillOpen() == true) {
				_skillPageCtrl.Reflesh();
			}
		}
		else {
			OpenSubPopup(SubPopupType.RestorePurchaseFailed, -1, string.Empty);
		}
	}

	/// <summary>
	/// Hides the lock popup only after it has scaled down to index 0.
	/// </summary>
	public void NoticeDefenceModeLockPopupEnd() {
		if(_defenceModeLockPopupCtrl.GetCurrentScaleIdx() == 0) {
			_defenceModeLockPopup.SetActive(false);
		}
	}

	/// <summary>
	/// Loads the defence scene for the current defence difficulty through a black fade, after
	/// clearing the store.
	/// </summary>
	public void StartDefenceMode() {
		StoreMgr.Instance.Clean();
		Fader.Instance.SetColor(Color.black);
		Fader.Instance.FadeIn(1.0f).LoadLevel(DataMgr.Instance.GetDefenceSceneName(DataMgr.Instance.GetDefenceDifficulty()));
	}

	/// <summary>
	/// When unlocked, opens the defence popup; otherwise toggles the lock hint, ignoring clicks
	/// while it is still animating.
	/// </summary>
	public void OnClickDefenceMode() {
		if (DataMgr.Instance.GetLastClearLevel() >= DataMgr.Instance.GetGameSettingData(DataMgr.GameSettingDataType.DefenceModeActiveLevel)) {
			OpenDefenceModeStartPopup();
		}
		else {
			if(_defenceModeLockPopupCtrl.GetState() != UIMovingCtrl.MovingState.Moving) {
				if(_defenceModeLockPopupCtrl.GetCurrentScaleIdx() == 0) {
					_defenceModeLockPopup.SetActive(true);
					_defenceModeLockPopupCtrl.StartScale(1, 0, 0, 0, false);
				}
				else {
					_defenceModeLockPopupCtrl.StartScale(0, 0, 0, 0, false);
				}
			}
		}
	}

	public void OnClickDefenceRankList() {
		OpenPopup(PopupType.DefenceRankList);
	}

	public void OnClickStoryRankList() {
		OpenPopup(PopupType.StoryRankList);
	}

	/// <summary>
	/// Loads the target range scene, but only once the popup is fully open (Idle), not while
	/// sliding.
	/// </summary>
	public void OnClickTargetRangeMode() {
		if (_popupState == PopupState.Idle) {
			StoreMgr.Instance.Clean();
			Fader.Instance.SetColor(Color.black);
			Fader.Instance.FadeIn(1.0f).LoadLevel("scTarget_1");
		}
	}

	public void OnClickSkillPageOpenButton() {
		OpenPopup(PopupType.SkillPage);
	}

	/// <summary>
	/// Closes the skill page only when it is fully open, so a click during the slide is ignored.
	/// </summary>
	public void OnClickSkillPageCloseButton() {
		if (_popupState == PopupState.Idle) {
			CloseCurrentPopup();
		}
	}

	public void OnClickDefencePopupButton() {
	}

	public void OnClickTargetRangePopupButton() {
		OpenPopup(PopupType.TargetRangeMode);
	}

	public void OnClickReplayPageButton() {
		OpenPopup(PopupType.ReplayList);
	}

	/// <summary>
	/// Difficulty shown on the replay list, 0 or 1; it can differ from the game difficulty and is
	/// passed to replay loading in GoInGame.
	/// </summary>
	private int _currentReplayPageDifficulty = 0;
	public int GetReplayPageDifficulty() {
		return _currentReplayPageDifficulty;
	}

	/// <summary>
	/// Shows the hard or easy label for the replay page; any non-zero value counts as hard.
	/// </summary>
	public void SyncReplayPageDifficulty() {
		if(_currentReplayPageDifficulty == 0) {
			_replayListPopupPageTextHard.SetActive(false);
			_replayListPopupPageTextEasy.SetActive(true);
		}
		else {
			_replayListPopupPageTextHard.SetActive(true);
			_replayListPopupPageTextEasy.SetActive(false);
		}
	}

	/// <summary>
	/// Toggles 0 and 1 with a modulo of 2 and rebuilds the list for that difficulty.
	/// </summary>
	public void OnClickChangeReplayDifficulty() {
		_currentReplayPageDifficulty = (_currentReplayPageDifficulty + 1) % 2;
		SyncReplayPageDifficulty();
		_replayPopupScroll.Refresh();
	}

	/// <summary>
	/// The tab indicator's position index doubles as the selected defence difficulty for the rank
	/// list.
	/// </summary>
	public int GetCurrentDefenceRankIconListPopupDifficulty() {
		return _defenceRankIconListCheckCtrl.GetCurrentPosition();
	}

	/// <summary>
	/// Moves the indicator to tab idx, then refreshes the list, which reads the new position
	/// through GetCurrentDefenceRankIconListPopupDifficulty.
	/// </summary>
	public void OnClickChangeDefenceRankIconListDifficulty(int idx) {
		_defenceRankIconListCheckCtrl.StartMove(idx, 0.0f, 0.04f, 0.7f, false);
		_defenceRankListPopupScrollAreaMgr.Refresh();
	}

	public void OnClickGoogleIndeFestivalButton() {
		OpenPopup(PopupType.GoogleIndieFestival);
	}

	public void OnClickGPGSLeaderBoard() {
		MyGameCenterMgr.Instance.ShowLeaderBoardView();
	}

	public void OnClickGPGSAchievement() {
		MyGameCenterMgr.Instance.ShowAchievementView();
	}

	/// <summary>
	/// Toggles the leaderboard and achievement buttons with a slide.
	/// </summary>
	public void OnClickLeaderBoard() {
		SetActiveGPGSButton(!_leaderBoardButton.activeSelf);
	}

	/// <summary>
	/// Loads the cartoon scene through a black fade after clearing the store.
	/// </summary>
	public void OnClickCartoon() {
		StoreMgr.Instance.Clean();
		Fader.Instance.SetColor(Color.black);
		Fader.Instance.FadeIn(1.0f).LoadLevel("scCartoon");
	}

	public void OnClickExitOK() {
		Application.Quit();
	}

	public void OnClickExitCancel() {
		CloseCurrentPopup();
	}

	/// <summary>
	/// Applies the language, reloads the restore labels, saves, and reloads the menu so every text
	/// and font is rebuilt.
	/// </summary>
	public void OnClickLanguageButton(int idx) {
		_selectLanguageButtonCtrl.SelectLanguage(idx);

		_restorePurchasesMultiLang.Reload();
		_restoreDataMultiLang.Reload();

		DataMgr.Instance.SaveOption();

		StoreMgr.Instance.Clean();
		Fader.Instance.SetColor(Color.black);
		Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu");
	}

	/// <summary>
	/// Shows the red or black blood option image for the stored flag.
	/// </summary>
	public void SyncBloodEffect() {
		if (DataMgr.Instance.GetBloodEffectFlag() == true) {
			_bloodRedImage.SetActive(true);
			_bloodBlackImage.SetActive(false);
		}
		else {
			_bloodRedImage.SetActive(false);
			_bloodBlackImage.SetActive(true);
		}
	}

	public void OnClickBloodTypeButton() {
		DataMgr.Instance.SetBloodEffectFlag(!DataMgr.Instance.GetBloodEffectFlag());
		SyncBloodEffect();
	}

	/// <summary>
	/// Maps slider 0..1 to sensitivity 0.2..1.0: 0.5 gives 0.6. Values above 0.99 are snapped to
	/// 1.0, so the display shows 1 and 00.
	/// </summary>
	public void OnClickJoystickSensitivity() {
		float sensitive = 0.2f + 0.8f * _joystickSensitivitySlider.value;
		if(sensitive > 0.99) {
			sensitive = 1.0f;
		}
		_joystickSensitivityNumberCtrl.SetNumber((int)sensitive, (int)(sensitive * 100) % 100);

		
		DataMgr.Instance.SetJoystickSensitivity(sensitive);
	}

	/// <summary>
	/// Maps slider 0..1 to joystick scale 0.5..1.0 and applies it to the preview image at once; 0.5
	/// gives 0.75.
	/// </summary>
	public void OnClickJoystickSize() {
		float sensitive = 0.5f + 0.5f * _joystickSizeSlider.value;
		DataMgr.Instance.SetJoystickScale(sensitive);
		_joystickImage.transform.localScale = Vector3.one * sensitive;
	}

	/// <summary>
	/// One-shot callback that removes itself and hides the rank info bubble after its scale-down.
	/// </summary>
	public void NoticeStoryModerRankInfoTextEnd() {
		_storyModeRankInfoTextMovingCtrl.DeleteNoticeScaleEnd(NoticeStoryModerRankInfoTextEnd);
		_storyModeRankInfoText.SetActive(false);
	}

	/// <summary>
	/// Toggles the rank info bubble; hiding registers the one-shot callback so the bubble
	/// deactivates when the scale ends.
	/// </summary>
	public void OnClickStoryModeRankInfoQuestion() {
		if(_storyModeRankInfoText.activeSelf == true) {
			_storyModeRankInfoTextMovingCtrl.AddNoticeScaleEnd(NoticeStoryModerRankInfoTextEnd);
			_storyModeRankInfoTextMovingCtrl.StartScale(0, 0, 0, 0, false);
		}
		else {
			_storyModeRankInfoTextMovingCtrl.StartScale(1, 0, 0, 0, false);
			_storyModeRankInfoText.SetActive(true);
		}
	}

	/// <summary>
	/// One-shot callback that removes itself and hides the difficulty hint arrow.
	/// </summary>
	public void NoticeDifficultyArrowEnd() {
		_difficultySellectArrowCtrl.DeleteNoticeScaleEnd(NoticeDifficultyArrowEnd);
		_difficultySellectArrow.SetActive(false);
	}

	/// <summary>
	/// Switches difficulty only when no blend is running. It saves the option to the cloud, starts
	/// the 0.4 s colour blend that ends in a scene reload, and dismisses the hint arrow if shown.
	/// </summary>
	public void OnClickChangeDifficulty() {
		if(_currentChangeDifficultyEffectTime == 0.0f) {
			DataMgr.Instance.ChangeDifficulty();
			SyncDifficulty(false);

			PluginMgr.Instance.SaveNPCloudData(PluginMgr.SaveCloudType.Option);

			_currentChangeDifficultyEffectTime = _changeDifficultyEffectTime;
			if(_difficultySellectArrow.activeSelf == true) {
				_difficultySellectArrowCtrl.AddNoticeScaleEnd(NoticeDifficultyArrowEnd);
				_difficultySellectArrowCtrl.StartScale(0, 0.0f, -0.08f, 0.3f, false);
			}
		}
	}

	/// <summary>
	/// Opens the info popup for the current difficulty: easy for 0, hard otherwise.
	/// </summary>
	public void OnClickDifficultyInfo() {
		if(DataMgr.Instance.GetCurrentDifficulty() == 0) {
			OpenPopup(PopupType.DifficultyEasyInfo);
		}
		else {
			OpenPopup(PopupType.DifficultyHardInfo);
		}
	}

	//스킬 옵션 팝업
	public void NoticeSkillOptionPopupScale() {
		// Hides the options background only after scaling down, which is how CloseCurrentPopup
		// sees the options as closed.
		if(_skillOptionPopupCtrl.GetCurrentScaleIdx() == 0) {
			_skillOptionBG.SetActive(false);
		}
	}

	/// <summary>
	/// Activates the background first so CloseCurrentPopup treats the options as open, then scales
	/// the popup in after 0.2 s.
	/// </summary>
	public void OnClickSkillOptionPopupOpen() {
		_skillOptionBG.SetActive(true);
		_skillOptionPopupCtrl.SetScale(0);
		_skillOptionPopupCtrl.StartScale(1, 0.2f, 0.05f, 0.7f, false);
		SoundMgr.Instance.PlayFX(SoundInfo.SFX.POPUP_ON, 1.0f);
	}

	/// <summary>
	/// Starts the 0.4 s scale-down; the background stays active until NoticeSkillOptionPopupScale
	/// runs.
	/// </summary>
	public void OnClickSkillOptionPopupClose() {
		_skillOptionPopupCtrl.StartScale(0, 0.0f, -0.05f, _changeDifficultyEffectTime, false);
		SoundMgr.Instance.PlayFX(SoundInfo.SFX.POPUP_ON, 1.0f);
	}

	/// <summary>
	/// Set in Awake; other scripts reach the active menu controller through this field.
	/// </summary>
	public static MainMenuMgr instance = null;
}
