/*
 * Drives the title scene as a small state machine. Awake wires UI components, initializes data and
 * switches on the plugin objects; Start initializes the other managers and seeds or loads saved
 * data. Update then moves Init to Loading and through the login states on elapsed time, ending at
 * WaitingTouch. At WaitingTouch either the cloud sync popup or the touch screen appears, and a
 * touch leads to the blood color popup on first run or straight to GoNextScene. The back key
 * toggles the exit popup in every state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class TitleMgr : MonoBehaviour {

    //----------------------------------------
    //  State
    //----------------------------------------
    enum TitleState
    {
        Init,
        Loading,
        /// <summary>
        /// The plugin login has been requested and is checked once 2.7 s have passed.
        /// </summary>
        Loading_LoginPF,
        /// <summary>
        /// Login had not finished at 2.7 s; it is kept waiting until it completes, 9 s pass, or the
        /// network is unreachable.
        /// </summary>
        Loading_WaitPF,
        /// <summary>
        /// Entered whether or not login succeeded; cloud init is requested on entry.
        /// </summary>
        Loading_LoginComplete,
        WaitingTouch,
    };

    //----------------------------------------
    //  Variable
    //----------------------------------------
    TitleState _state;
    // touch screen
    public GameObject _touchScreen;

    // Shader WarmUp	from GameOption
    public ShaderVariantCollection[]    _shaderList;

    // logo
    public GameObject _titleLogo;
    UIMovingCtrl _titleLogoCtrl;

    //----------------------------------------
    //  Loading
    //----------------------------------------
    public GameObject _loadingCircle;
    public GameObject _loadingCircleGauge;
    Image _loadingCircleGaugeImage;

    public GameObject _loadingNumber;
    MyNumber _loadingNumberCtrl;

    /// <summary>
    /// Holds seconds of displayed progress rather than a percentage; dividing it by _loadingMaxTime
    /// gives the gauge fill and the shown number.
    /// </summary>
    float _viewPercent;
    /// <summary>
    /// Real seconds accumulated by UpdateLoading; the login state changes are keyed to it.
    /// </summary>
    float _loadingTime;
    /// <summary>
    /// A full gauge and a shown 100 correspond to 3 s of displayed progress.
    /// </summary>
    const float _loadingMaxTime = 3.0f;

    //----------------------------------------
    //  Exit
    //----------------------------------------
    public GameObject _exitPopup;
    public GameObject _exitPopupBG;
    UIMovingCtrl _exitPopupCtrl;

    //----------------------------------------
    //  Blood Effect
    //----------------------------------------
    public GameObject _selectBloodEffectPopup;
    UIMovingCtrl _selectBloodEffectPopupCtrl;

    public GameObject _selectBllodEffectRedCheck;
    UIMovingCtrl _redCheckCtrl;

    public GameObject _selectBllodEffectBlackCheck;
    UIMovingCtrl _blackCheckCtrl;

    //----------------------------------------
    //	Cloud UI
    //----------------------------------------
    public GameObject _cloudSyncPopup;
    CloudSyncPopupCtrl _cloudSyncPopupCtrl;
    UIMovingCtrl _cloudSyncPopupMovingCtrl;

    //----------------------------------------
    //  red storyboard
    //----------------------------------------
    public GameObject _redBlood;
    UIMovingCtrl _redBloodCtrl;

    public GameObject _redBloodBack;
    UIMovingCtrl _redBloodBackCtrl;

    //----------------------------------------
    //  black storyboard
    //----------------------------------------
    public GameObject _blackBlood;
    UIMovingCtrl _blackBloodCtrl;

    //----------------------------------------
    //	Plugin
    //----------------------------------------
	public GameObject	_InAppManager;															// InAppPurchase
    public GameObject   _PlayFabManager;                                                        // Cloud

    bool _goTouch;

    //----------------------------------------
    //  Function
    //----------------------------------------
    private void Awake()
    {
        // 상태 초기화.
        _state = TitleState.Init;

        // never sleep screen
        Screen.sleepTimeout = -1;

        // logo control.
        _titleLogoCtrl = _titleLogo.GetComponent<UIMovingCtrl>();

        // 게임 종료.
        _exitPopupCtrl = _exitPopupBG.GetComponent<UIMovingCtrl>();

        _cloudSyncPopupCtrl = _cloudSyncPopup.GetComponent<CloudSyncPopupCtrl>();
        _cloudSyncPopupMovingCtrl = _cloudSyncPopup.GetComponent<UIMovingCtrl>();
        // The callback fires at every scale end of the sync popup; NoticeCloudSyncPopupScaled acts
        // only on the shrink to index 0.
        _cloudSyncPopupMovingCtrl.AddNoticeScaleEnd(NoticeCloudSyncPopupScaled);

        // 피 선택 이펙트 팝업 초기화.
        _selectBloodEffectPopupCtrl = _selectBloodEffectPopup.GetComponent<UIMovingCtrl>();

        _redCheckCtrl = _selectBllodEffectRedCheck.GetComponent<UIMovingCtrl>();
        _blackCheckCtrl = _selectBllodEffectBlackCheck.GetComponent<UIMovingCtrl>();
        
        _loadingCircleGaugeImage = _loadingCircleGauge.GetComponent<Image>();
        _loadingNumberCtrl = _loadingNumber.GetComponent<MyNumber>();

        // Stays hidden until StartLoading shows it on entering Loading.
        _loadingCircle.SetActive(false);
        _loadingTime = 0.0f;

        // red storyboad.
        _redBloodCtrl = _redBlood.GetComponent<UIMovingCtrl>();

        // red storyboard back.
        _redBloodBackCtrl = _redBloodBack.GetComponent<UIMovingCtrl>();

        // black storyboard.
        _blackBloodCtrl = _blackBlood.GetComponent<UIMovingCtrl>();

        // exit panel off.
        _exitPopup.SetActive(false);

        _selectBloodEffectPopup.SetActive(false);

        _goTouch = false;

        // exit panel.
        _exitPopup.SetActive(false);

        // Singleton init mgr.
        MyTime.Instance.InitMyTime();

        // Data is initialized in Awake because Start reads it (first run, cloud version) and may
        // save it.
        DataMgr.Instance.InitDataMgr();

        // 플러그인.
        _PlayFabManager.SetActive(true);
        _InAppManager.SetActive(true);
    }

    // Use this for initialization
    void Start()
    {
        // 어플뤼튼.
        SetAF();

        SoundMgr.Instance.InitSoundMgr();
        TutorialMgr.Instance.InitTutorialMgr();
        
        MyGameCenterMgr.Instance.InitMyGameCenterMgr();

        PluginMgr.Instance.InitPluginMgr();

        StoreMgr.Instance.Init();

        // sceneLoad.cs - BlackLoadBar. 의 컴포넌트를 불러온다.
        Fader.Instance.SetColor(Color.black);

        // Load PreLoad Image - Shader WarmUp
		Resources.LoadAll("PreLoad");
		// Loads everything under Resources/PreLoad and warms up each shader variant collection
		// before the title is shown.
		for( int i=0; i<_shaderList.Length; i++	)
			_shaderList[i].WarmUp();
		
        // gamecenter first
        MyGameCenterMgr.Instance.FirstSetGameCenter();

        // go loading
        SetState(TitleState.Init);
        
        //embedded cloud 저장된 게임 - 잔류.
        if (DataMgr.Instance.GetBeforeCloudVersion() || DataMgr.Instance.GetIsFirstRun())
        {
            // With save data from before the cloud version, or on first run, writes all game data,
            // grants the starting gold and creates the daily reward state; otherwise the saved
            // daily reward state is loaded.
            DataMgr.Instance.SaveAllGameData();

            PluginMgr.Instance.FirstSetGoldItem();      // 골드 100개 기본으로.
            PluginMgr.Instance.InitDailyRewardState();
        }
        else
        {
            PluginMgr.Instance.LoadDailyRewardState();
        }

        // 푸시 알림 오류탓에 여기에서 지운다로 변경.
        PluginMgr.Instance.ClearRecievedNoti();
    }

    // 어플뤼튼.
    public void SetAF()
    {
        // Sets the AppsFlyer key and app id, then starts the SDK with the name of the object that
        // receives its callbacks.
        AppsFlyer.setAppsFlyerKey("APPSFLYER_KEY_PLACEHOLDER");
        AppsFlyer.setAppID("APP_ID_PLACEHOLDER");
        AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY", "AppsFlyerTrackerCallbacks");
    }

    // Update is called once per frame
    void Update()
    {
        // Init only hands over to Loading on the first frame; all loading states share
        // UpdateLoading, which does its own per-state checks.
        switch (_state)
        {
            case TitleState.Init:
                SetState(TitleState.Loading);
                break;
            case TitleState.Loading:
            case TitleState.Loading_LoginPF:
            case TitleState.Loading_WaitPF:
            case TitleState.Loading_LoginComplete:
                UpdateLoading();
                break;
            case TitleState.WaitingTouch:
                break;
        }

        // The back key is checked in every state, including while loading.
        UpdateAndroidBackButton();
    }

    void SetState(TitleState state)
    {
        // Entry actions run only when the state actually changes, so requesting the current state
        // again does nothing; _state is assigned after the action.
        if (_state != state)
        {
            switch (state)
            {
                case TitleState.Init:
                    break;
                case TitleState.Loading:
					StartLoading();
                    break;
                case TitleState.Loading_LoginPF:
                    // Starts the plugin login; UpdateLoading later polls GetLoginComplete.
                    PluginMgr.Instance.InitPF();
                    break;
                case TitleState.Loading_WaitPF:
                    break;
                case TitleState.Loading_LoginComplete:
                    PluginMgr.Instance.InitNPCloud();                // Cloud 로그인 
                    break;
                case TitleState.WaitingTouch:

                    _loadingCircle.SetActive(false);

                    // Only one of the sync popup or the touch screen appears; when the popup
                    // shrinks away, NoticeCloudSyncPopupScaled shows the touch screen.
                    if (PluginMgr.Instance.CheckCloudState())       // 현재 첫 로그인/전송을 했다면 - 첫 로그인시.
                    {
                        _cloudSyncPopupMovingCtrl.SetScale(0);
                        _cloudSyncPopup.SetActive(true);
                        _cloudSyncPopupMovingCtrl.StartScale(1, 0, 0.04f, 0.7f, false);
                    }
                    else
                        _touchScreen.SetActive(true);

                    break;

            }
            _state = state;
        }
    }

    //---------------------------------------------------------
    //  AndroidBackButton
    //---------------------------------------------------------
    void UpdateAndroidBackButton()
    {
        // Each release of Escape (the Android back button) flips the exit popup: a visible popup
        // starts shrinking, a hidden one grows in.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (_exitPopup.activeSelf)
            {
                SetActiveExitPopup(false);
            }
            else
            {
                SetActiveExitPopup(true);
            }
        }
    }

    //---------------------------------------------------------
    //  Loading
    //---------------------------------------------------------
	void StartLoading()
	{
		// The game center login starts alongside the timed loading; nothing here waits for it.
		MyGameCenterMgr.Instance.Login();
        _loadingCircle.SetActive(true);
	}
    void UpdateLoading()
    {
        // Timeline: at 0.9 s Loading moves to Loading_LoginPF; after 2.7 s it moves to
        // Loading_LoginComplete if login finished, else to Loading_WaitPF; from 3 s WaitPF keeps
        // checking and gives up after 9 s, or immediately with no network.
        _loadingTime += Time.deltaTime;

        // 기본 로딩
        if (_loadingTime >= 0.9f && _state == TitleState.Loading)
        {
            SetState(TitleState.Loading_LoginPF);
        }
		// 플러그인 로그인 대기
		else if( _loadingTime > 2.7f && _state == TitleState.Loading_LoginPF )
		{
			if (PluginMgr.Instance.GetLoginComplete())
			{
				SetState(TitleState.Loading_LoginComplete);
			}
			else
			{
				SetState(TitleState.Loading_WaitPF);
			}
		}
		// 플러그인 로그인 대기
		else if( _loadingTime >= _loadingMaxTime && _state == TitleState.Loading_WaitPF )
		{
            if (PluginMgr.Instance.GetLoginComplete())
            {
                SetState(TitleState.Loading_LoginComplete);
            }
            else if (_loadingTime > _loadingMaxTime * 3 || Application.internetReachability == NetworkReachability.NotReachable)
            {
                SetState(TitleState.Loading_LoginComplete);
            }
		}

		// 예상로딩바 보정
		if( _state != TitleState.Loading_WaitPF )
		{
			// Outside WaitPF the shown progress advances with real time.
			_viewPercent += Time.deltaTime;
		}
		else
		{
			// During WaitPF the progress is pinned at 2.7 s, so the gauge holds at 2.7 / 3 = 90%
			// until login resolves.
			_viewPercent = 2.7f;
		}

		// viewPercent : 0~3초 - 3초 후 이미지 완료.
		int viewtext = (int)(100.0f * (_viewPercent / _loadingMaxTime));
		if (viewtext > 100) 
			viewtext = 100;

        _loadingNumberCtrl.SetNumber(viewtext);
		
		_loadingCircleGaugeImage.fillAmount = _viewPercent / _loadingMaxTime;

        // 로딩 완료조건 변경.
        if ((_viewPercent >= _loadingMaxTime + 0.3f && PluginMgr.Instance.GetNPCloudInitState() != PluginMgr.CloudInitState.RequestInit) ||
             _viewPercent >= _loadingMaxTime + 1.0f)// 클라우드가 초기화까지 받아왔거나, 클라우드 서버와 연결 안될때.
        {
            SetState(TitleState.WaitingTouch);
        }
    }



    // 컬러 선택 팝업 시동.
    public void StartSelectBloodEffectPopoup()
    {
        // The scale is reset to 0 before growing so the popup animates in from nothing each time.
        _selectBloodEffectPopupCtrl.SetScale(0);
        _selectBloodEffectPopupCtrl.StartScale(1, 0, 0.05f, 0.75f, false);
        _selectBloodEffectPopup.SetActive(true);

        SoundMgr.Instance.PlayFX(SoundInfo.SFX.POPUP_ON, 1);        // 팝업 사운드.
    }


    // 컬러 선택 팝업 크기가 줄어들었다면 씬 넘기기.
    public void NoticeSelectBloodEffectPopupEnd()
    {
        // 넘기기.
        GoNextScene();
    }

    // 컬러 선택 팝업 종료시작.
    public void CloseSelectBloodEffectPopup()
    {
        // The end callback is registered before the shrink starts; when the shrink ends, it moves
        // on to the next scene.
        _selectBloodEffectPopupCtrl.AddNoticeScaleEnd(NoticeSelectBloodEffectPopupEnd);
        _selectBloodEffectPopupCtrl.StartScale(0, 0, -0.05f, 0.3f, false);

        SoundMgr.Instance.PlayFX(SoundInfo.SFX.POPUP_ON, 1);        // 팝업 사운드.
    }

    // 종료 팝업 스케일 줄어들었다면 알맞게 종료 처리.
    public void NoticeExitPopupEnd()
    {
        // Removes itself first, so the callback added in SetActiveExitPopup fires for this one
        // shrink only and cannot hide the popup after a later grow.
        _exitPopupCtrl.DeleteNoticeScaleEnd(NoticeExitPopupEnd);
        _exitPopup.SetActive(false);
    }

    // true - 등장, false - 종료.
    public void SetActiveExitPopup(bool active)
    {
        if (active)
        {
            _exitPopupCtrl.SetScale(0);
            _exitPopupCtrl.StartScale(1, 0, 0.05f, 0.75f, false);
            _exitPopup.SetActive(true);
        }
        else
        {
            // The popup stays active while shrinking; NoticeExitPopupEnd deactivates it when the
            // scale ends.
            _exitPopupCtrl.AddNoticeScaleEnd(NoticeExitPopupEnd);
            _exitPopupCtrl.StartScale(0, 0, -0.05f, 0.3f, false);
        }
        SoundMgr.Instance.PlayFX(SoundInfo.SFX.POPUP_ON, 1);        // 팝업 사운드.
    }

    // logo style
    public void StartShootLogo()
    {
        // Starts the logo moving and switches its scale target to 0 with the first shot sound; the
        // coroutine switches it back to 1 after 0.5 s.
        _titleLogoCtrl.StartMove(1, 0, -0.09f, 0.5f, false);
        _titleLogoCtrl.StartScale(0, 0, 0, 0, false);

        SoundMgr.Instance.PlayFX(SoundInfo.SFX.LOGO1, 1);        // 총소리.

        StartCoroutine(PlayShootLogoSound());
    }

    IEnumerator PlayShootLogoSound()
    {
        yield return new WaitForSeconds(0.5f);

        // Runs 0.5 s after StartShootLogo, then swaps the first sound for the second.
        _titleLogoCtrl.StartScale(1, 0, 0, 0, false);

        SoundMgr.Instance.StopFX(SoundInfo.SFX.LOGO1);
        SoundMgr.Instance.PlayFX(SoundInfo.SFX.LOGO2, 1);        // 총소리.
    }

    // 게임 시작.
    public void GoNextScene()
    {
        // 타이틀 로고 사라지는 연출.
        StartShootLogo();

        // Reached from a touch on later runs or from the blood popup's shrink end on first run, so
        // both paths do the daily login check and the fade.
        PluginMgr.Instance.CheckDailyLogin();

        Fader.Instance.SetColor(Color.black);

        // First run loads scCartoon and later runs load scMainMenu; both wait 0.8 s, then fade in
        // over 1 s before loading.
        if (DataMgr.Instance.GetIsFirstRun())
        {
            Fader.Instance.Pause(0.8f).FadeIn(1.0f).LoadLevel("scCartoon");
        }
        else
        {
            Fader.Instance.Pause(0.8f).FadeIn(1.0f).LoadLevel("scMainMenu");
        }
    }


    public void NoticeCloudSyncPopupScaled()
    {
        // Scale index 0 means the popup has shrunk away; a grow ending also arrives here and is
        // ignored.
        if (_cloudSyncPopupMovingCtrl.GetCurrentScaleIdx() == 0)
        {
            _cloudSyncPopup.SetActive(false);
            _touchScreen.SetActive(true);
        }
    }
    public void OnClickCloudSyncPopupComplete()
    {
        _cloudSyncPopupCtrl.OnClickComplete();
    }

    // 받아온 상태에서 취소를 눌렀을 경우.
    public void OnClickCloudSyncPopupClose()
    {
        _cloudSyncPopupMovingCtrl.StartScale(0, 0, 0.04f, 0.3f, false);
    }

    // 종료팝업 예/아니오.
    public void OnClickExitOK()
    {
        Application.Quit();
    }

    public void OnClickExitCancel()
    {
        SetActiveExitPopup(false);
    }

    // 터치시 작동.
	public void OnTouchScreen()
	{    
		// Touches are ignored until the touch screen is visible and data has loaded; hiding the
		// touch screen right away makes a second tap do nothing.
		if( _touchScreen.activeSelf && DataMgr.Instance.IsLoaded()==true )
		{
			if (DataMgr.Instance.GetIsFirstRun())      // 처음 시작시 컬러 선택 팝업 시동.
			{
                // 터치 스크린 일단 끄기.
                _touchScreen.SetActive(false);

                // 피 선택
                StartSelectBloodEffectPopoup();
			}
			else
			{
                _touchScreen.SetActive(false);

                // 바로 메인화면 이동.
                GoNextScene();
            }

            SoundMgr.Instance.PlayFX(SoundInfo.SFX.POPUP_ON, 1);        // 팝업 사운드.

            _goTouch = true;
        }
    }

    // 블러드 이펙트 색 선택 버튼들. 
    public void OnClickBlookEffectRed()
    {
        // The previous flag decides whether the black check must shrink; choosing red while red is
        // already chosen leaves the black check alone.
        bool bloodSelect = DataMgr.Instance.GetBloodEffectFlag();    // 이전 선택.
        DataMgr.Instance.SetBloodEffectFlag(true);                  // 현재 선택.

        _redCheckCtrl.SetScale(0);
        _redCheckCtrl.StartScale(1, 0, 0.2f, 0.8f, false);

        _redBloodCtrl.SetScale(0);
        _redBloodCtrl.StartScale(1, 0, 0.8f, 0.6f, false);

        _redBloodBackCtrl.SetScale(0);
        _redBloodBackCtrl.StartScale(1, 0, 0.8f, 0.6f, false);

        // 현재 선택은 변경점이 있을 때만 체크 이미지 off.
        if (bloodSelect == false)
            _blackCheckCtrl.StartScale(0, 0, 0, 0, false);

        SoundMgr.Instance.PlayFX(SoundInfo.SFX.BUTTON, 1.0f);
    }

    public void OnClickBloodEffectBlack()
    {
        // Mirrors the red handler: the red check shrinks only when red was the previous choice.
        bool bloodSelect = DataMgr.Instance.GetBloodEffectFlag();     // 이전 선택.   
        DataMgr.Instance.SetBloodEffectFlag(false);                 // 현재 선택.

        _blackCheckCtrl.SetScale(0);
        _blackCheckCtrl.StartScale(1, 0, 0.2f, 0.8f, false);

        _blackBloodCtrl.SetScale(0);
        _blackBloodCtrl.StartScale(1, 0, 0.8f, 0.6f, false);

        _selectBllodEffectBlackCheck.SetActive(true);

        // 현재 선택은 변경점이 있을 때만 체크 이미지 off.
        if (bloodSelect == true)
            _redCheckCtrl.StartScale(0, 0, 0, 0, false);

        SoundMgr.Instance.PlayFX(SoundInfo.SFX.BUTTON, 1.0f);

    }

    // 저장처리 후 완료.
    public void OnClickBloodEffectClose()
    {
        // Saves the chosen color before closing; the close then leads on to the next scene.
        DataMgr.Instance.SaveOption();

        CloseSelectBloodEffectPopup();
    }
}
