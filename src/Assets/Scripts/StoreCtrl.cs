using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the gold store popups: one main popup (store or not-enough) and one sub-popup (waiting or
/// result) at a time, each grown and shrunk through its UIMovingCtrl.
/// </summary>
public class StoreCtrl : MonoBehaviour
{
    public enum StorePopup
    {
        None = 0,
        GoldStore,
        NotEnough,
    }
    public enum StoreSubPopup
    {
        None = 0,
        Waiting,
        Result,
    }

    public struct PopupCtrlInfo
    {
        public GameObject popupObject;
        public UIMovingCtrl popupMovingCtrl;

        public void SetObject(GameObject obj)
        {
            popupObject = obj;
            popupMovingCtrl = obj.GetComponent<UIMovingCtrl>();
        }
    };

    public struct BuyGoldResultInfo
    {
        public bool success;
        public int goldCount;
    };

    public GameObject _storePanel;              // 전체에 깔리는 패널, 현재 팝업상태를 확인할 수 있다. 

    // 상점 팝업.
    public GameObject _storeBG;
    UIMovingCtrl _storeBGCtrl;

    // 골드 구매 아이템들.
    public GameObject _goldStoreItemPrefab;
    GoldStoreItemCtrl[] _goldStoreItemCtrlArr;

    // ----------------------------------------------- 서브 팝업.
    public GameObject _subPanel;                // 서브 전체에 깔리는 패널, 현재 팝업상태를 확인할 수 있다. 

    // 구매 요청 대기중 팝업.
    public GameObject _waitPopup;

    // 구매 결과 팝업, 텍스트는 성공 or 실패에 따라 바뀐다.
    public GameObject _resultPopup;
    public GameObject _resultPopupText;
    Text _resultPopupTextCtrl;
    System.Text.StringBuilder _resultTextBuilder = new System.Text.StringBuilder();

    // 골드가 부족할 때 상점으로 이동하겠냐는 팝업.
    public GameObject _notEnoughPopup;

    StorePopup _currentPopup;                   // 현재 상점, 부족함 중 어떤 팝업이 활성화 되었는지 구분.
    PopupCtrlInfo _currentPopupInfo;            // 상점에 쓰이는 팝업은 상점, 부족함 두개.

    StoreSubPopup _currentSubPopup;             // 구매를 위한 서브 팝업은 대기, 결과 2가지.
    PopupCtrlInfo _currentSubPopupInfo;         // 서브 팝업은 대기, 결과. 2개.

    /// <summary>
    /// -1 means no pack is selected. It stays set from the buy button until NoticeCloseResultPopup,
    /// so the result text, gold grant and add effect all read the same pack.
    /// </summary>
    SInt _currentSelectedGoldPack;              // 현재 선택한 구매 목록이 뭔지.

    BuyGoldResultInfo _buySuccessInfo;

    Vector2 _itemSize;                          // 아이템 크기.
    float _itemGabX = 50;                       // 아이템간의 간격.
    float _itemGabY = 50;

    /// <summary>
    /// Column count. Example with 5 packs: 3 rows, and the last row holds only one item, in the
    /// left column.
    /// </summary>
    int _xCount = 2;                            // 가로줄 몇개 출력? 권장 2개. 의도한 화면은 2개짜리다. 아이템 하나 많아지면 하나의 세로 줄이 늘어난다.

    bool _isInit = false;                       // 한번만 들어온다.

	/// <summary>
	/// Init must run first: it hides _storeBG, and CreateItem then instantiates the items under it.
	/// </summary>
	private void Awake()
	{
        Init();
        CreateItem();
	}

	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    void Init()
    {
        if (!_isInit)
        {
            _isInit = true;

            _storeBGCtrl = _storeBG.GetComponent<UIMovingCtrl>();           // 상점 제어신 가져오기.
            // Runs whenever the store background finishes moving. NoticeCloseEnd ignores every
            // case except the one that ends at position 0.
            _storeBGCtrl.AddNoticeMovingEnd(NoticeCloseEnd);                // 닫힘완료 시동 걸린다.

            _resultPopupTextCtrl = _resultPopupText.GetComponent<Text>();  // 구매 결과 팝업 텍스트.

            // -1 means nothing is selected yet.
            _currentSelectedGoldPack.SetValue(-1);                          // 선택된거 없다.

            _currentPopup = StorePopup.None;                                // 지금 열린 팝업은 없다.
            _currentSubPopup = StoreSubPopup.None;                          // 지금 열린 서브 팝업도 없다.
            
            // 상점 팝업 패널 off.
            _storePanel.SetActive(false);
            _storeBG.SetActive(false);
            _notEnoughPopup.SetActive(false);

            // 서브 팝업 off.
            _subPanel.SetActive(false);
            _waitPopup.SetActive(false);
            _resultPopup.SetActive(false);
        }
    }

    /// <summary>
    /// Runs once, because the array is only built while it is null. With zero packs it makes an
    /// empty array and places nothing.
    /// </summary>
    void CreateItem()
    {
        if (_goldStoreItemCtrlArr == null)
        {
            int goldCount = DataMgr.Instance.GetGoldPackListCount();        // 골드 팩 갯수.

            _goldStoreItemCtrlArr = new GoldStoreItemCtrl[goldCount];

            for (int i = 0; i < goldCount; ++i)
            {
                GameObject ins = Instantiate(_goldStoreItemPrefab, _storeBG.transform);
                
                _goldStoreItemCtrlArr[i] = ins.GetComponent<GoldStoreItemCtrl>();

                // 아이템 사이즈 첫번째에서 한번만 받아본다.
                if (i == 0)
                {
                    _itemSize = new Vector2(_goldStoreItemCtrlArr[i].GetRT().rect.width,
                                            _goldStoreItemCtrlArr[i].GetRT().rect.height);
                }

                _goldStoreItemCtrlArr[i].AddNoticeBuyButton(GetNoticeGoldBuyButtonInGoldItem);

                _goldStoreItemCtrlArr[i].SetInfo(i, GetStorItemPosition(i));    // 가운데를 기준으로 포지션 계산.
            }
        }
    }

    public bool IsOpened()
    {
        if (_storePanel.activeSelf)
            return true;

        return false;
    }
    public StorePopup GetPopup()
    {
        return _currentPopup;
    }
    public void OpenPopup(StorePopup popupType)
    {
        // 이 팝업이 열려있는 상태에서는 이중으로 생성하지 못하게 함수를 막는다.
        if (popupType != _currentPopup)
        {
            switch (popupType)
            {
                case StorePopup.GoldStore:
                    _currentPopupInfo.SetObject(_storeBG);
                    break;

                case StorePopup.NotEnough:
                    _currentPopupInfo.SetObject(_notEnoughPopup);
                    break;
            }

            _storePanel.SetActive(true);                                // 전체 팝업판 On.
            _currentPopupInfo.popupObject.SetActive(true);              // 실제 팝업 On.

            // 스케일 팝업 시동.
            _currentPopupInfo.popupMovingCtrl.SetScale(0);                                                      // 팝업 스케일 0으로 시작한다.
            _currentPopupInfo.popupMovingCtrl.StartScale(1, 0, 0.05f, 0.7f, false);                             // 0.7 스케일까지 커진다.

            _currentPopup = popupType;                                  // 해당하는 팝업으로 설정.
            SoundMgr.Instance.PlayFX(SoundInfo.SFX.POPUP_ON, 1);        // 팝업 effect 사운드.
        }
    }

	/// <summary>
	/// With panelOff false the full-screen panel stays on, so IsOpened stays true while another
	/// popup is about to open.
	/// </summary>
	public void ClosePopup(bool panelOff = true)
	{
        _currentPopupInfo.popupMovingCtrl.StartScale(0, 0, -0.05f, 0.4f, true);               // 0.4 스케일에서 0까지 작아진다.

		_storePanel.SetActive(!panelOff);       // 전체 팝업 패널 off.
        _currentPopup = StorePopup.None;        // 설정된 팝업 기본값으로 설정.

        SoundMgr.Instance.PlayFX(SoundInfo.SFX.POPUP_ON, 1);        // 팝업 effect 사운드.
    }

    public StoreSubPopup GetSubPopup()
    {
        return _currentSubPopup;
    }
    public void OpenSubPopup(StoreSubPopup subPopupType, bool result = false, string msg = null)
    {
        switch (subPopupType)
        {
            case StoreSubPopup.Waiting:
                _currentSubPopupInfo.SetObject(_waitPopup);
                break;

            case StoreSubPopup.Result:
                // This must run before the result popup is assigned below. CloseSubPopup shrinks
                // whatever _currentSubPopupInfo holds, and the panel is kept on.
                if (_currentSubPopup == StoreSubPopup.Waiting)              // 대기중인 팝업 내리기.
                    CloseSubPopup(false);

                _buySuccessInfo.success = result;

                if (result)                                                 // 구매 성공시.
                {
                    // 소리 나기.
                    SoundMgr.Instance.PlayFX(SoundInfo.SFX.GOLD_GET, 1);

                    SoundMgr.Instance.PlayFX(SoundInfo.SFX.GOLD_COUNTING, 1);   // 골드 카운팅.

                    // The amount is cached here so the add effect shown later after closing can
                    // use it. It is not changed on failure.
                    _buySuccessInfo.goldCount = DataMgr.Instance.GetGoldPackGoldCount(GetCurrentSelectedGoldPack());
                }

                // 결과 팝업 텍스트는 결과에 따라 바뀐다.
                _resultPopupTextCtrl.text = GetBuyGoldResultString(result, _currentSelectedGoldPack.GetValue(), msg);
                _resultPopupTextCtrl.font = DataMgr.Instance._multiLangMgr.GetFont();

                _currentSubPopupInfo.SetObject(_resultPopup);
                break;
        }

        _currentSubPopup = subPopupType;                                    // 상점 팝업중에 서브팝업을 열었다.
        _subPanel.SetActive(true);                                          // 전체 서브 팝업 패널 on.

        // 선택된 팝업 스케일 활성.
        _currentSubPopupInfo.popupMovingCtrl.SetScale(0);                                                   // 팝업 스케일 0으로 시작한다.
        _currentSubPopupInfo.popupMovingCtrl.StartScale(1, 0, 0.05f, 0.7f, false);                          // 0.7 스케일까지 커진다.

        _currentSubPopupInfo.popupObject.SetActive(true);                   // 선택한 서브 팝업 On.
    }
    /// <summary>
    /// Runs once, at the end of the shrink of a successful result popup. The pack is read before it
    /// is reset to -1, because GetItemRT cannot take -1. The handler then removes itself so it does
    /// not fire again.
    /// </summary>
    public void NoticeCloseResultPopup()
    {
        // 골드가 추가되는 효과는 여기서 호출.
        StoreMgr.Instance.SetGoldAddEffect(_buySuccessInfo.goldCount, GetItemRT(GetCurrentSelectedGoldPack()));

        _buySuccessInfo.success = false;
        _currentSelectedGoldPack.SetValue(-1);

        _currentSubPopupInfo.popupMovingCtrl.DeleteNoticeScaleEnd(NoticeCloseResultPopup);
    }
    public void CloseSubPopup(bool panelOff = true)
	{
		_subPanel.SetActive(!panelOff);				// 전체 서브 팝업 패널 off.

        // The type is checked before it is reset to None below. The handler must be attached
        // before StartScale so the end of this shrink triggers it.
        switch (_currentSubPopup)
        {
            case StoreSubPopup.Result:
                if (_buySuccessInfo.success)
                    _currentSubPopupInfo.popupMovingCtrl.AddNoticeScaleEnd(NoticeCloseResultPopup);
                break;
        }

        _currentSubPopupInfo.popupMovingCtrl.StartScale(0, 0, -0.05f, 0.4f, true);                                    // 0.4 스케일에서 0까지 작아진다.

        _currentSubPopup = StoreSubPopup.None;      // 설정된 서브 팝업 기본값으로 설정.   
    }



    public string GetBuyGoldResultString(bool success, int idx, string msg)
    {
        // This builder is shared, so it is emptied on every call. The failure format gets the pack
        // name and msg, and a null msg is written as empty. The success format gets only the name.
        _resultTextBuilder.Remove(0, _resultTextBuilder.Length);

        if (!success)
        {
            _resultTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30032), DataMgr.Instance.GetGoldPackName(idx), msg);
        }
        else
        {
            _resultTextBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30031), DataMgr.Instance.GetGoldPackName(idx));
        }
        return _resultTextBuilder.ToString();
    }

    public void NoticeCloseEnd()                    // 통보칸.
    {
        if (_storeBGCtrl.GetCurrentPosition() == 0)
        {
            _storePanel.SetActive(false);
            _storeBG.SetActive(false);
        }
    }

    /// <summary>
    /// Lays items out in a grid centred on the parent, with rows top to bottom and a 20 offset
    /// upwards. Example: item 200x100, gaps 50, 2 columns, 5 packs: yCount = (5+1)/2 = 3; posX =
    /// -(25+200)+100 = -125 and the second column is at 125; posY = 20+(50+150)-50 = 170, and idx 4
    /// lands at (-125, 170-2*150 = -130).
    /// </summary>
    public Vector2 GetStorItemPosition(int idx)
    {
        // 가운데 오름차순으로 아이템을 넣어보자. 먼저 0번째 아이템 x좌표.
        float posX = -((_xCount - 1) * 0.5f * _itemGabX + _xCount * 0.5f * _itemSize.x) + _itemSize.x * 0.5f;

        int yCount = (DataMgr.Instance.GetGoldPackListCount() + _xCount - 1) / _xCount;

        // 0번째 아이템 y 좌표. 오프셋 20.
        float posY = 20 + (0.5f * (yCount - 1) * _itemGabY + 0.5f * yCount * _itemSize.y) - _itemSize.y * 0.5f;

        Vector2 pos = new Vector2(posX + idx % _xCount * (_itemSize.x + _itemGabX),          // 0 0 / 1 0 / 0 1 / 1 1      - 가로 줄 갯수 2개 설정.
                                  posY - (idx / _xCount) * (_itemSize.y + _itemGabY));       // 0 0 / 0 0 / 1 1 / 1 1      - 가로 줄 갯수 2개 설정.

        return pos;
    }

    // 상점 첫번째 줄에서 구매 버튼 눌리면 실행.
    public void GetNoticeGoldBuyButtonInGoldItem(int goldItemIdx)
    {
        // The selection must be stored before the purchase request, because the result path reads
        // it back through GetCurrentSelectedGoldPack.
        _currentSelectedGoldPack.SetValue(goldItemIdx);

        // 결제 시도 & 결과 팝업에 쓰기.
        OpenSubPopup(StoreSubPopup.Waiting);

        // 실제 구매되는 부분. - 골드 구매 아이템 구매 요청.
        SIS.IAPManager.PurchaseProduct(DataMgr.Instance.GetGoldPackID(_currentSelectedGoldPack.GetValue()));
    }

    // 구매할 팩의 번호.
    public int GetCurrentSelectedGoldPack()
    {
        return _currentSelectedGoldPack.GetValue();
    }

    public RectTransform GetItemRT(int itemIdx)
    {
        return _goldStoreItemCtrlArr[itemIdx].GetRT();
    }

    public void OnClickClose()
    {
        ClosePopup();       // 버튼에서 바로 호출.
    }

    public void OnClickResultPopupClose()
    {
        CloseSubPopup();
    }

    // 재화 부족할때 상점을 열 것인가? yes.
    public void OnClickNotEnoughPopupYes()
    {
        // This must come before OpenPopup. OpenPopup overwrites _currentPopupInfo, so closing
        // afterwards would shrink the store instead of this popup.
        ClosePopup(false);                          // 이전 팝업 제거.
        OpenPopup(StorePopup.GoldStore);            // 상점 팝업 열기.
    }
    // no.
    public void OnClickNotEnoughPopupNo()
    {
        ClosePopup();                               // 이전 팝업 제거.
    }
}
