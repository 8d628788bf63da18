/*
 * Acts as a singleton go-between for other code and the scene's StoreCtrl. The scene registers its
 * controller through SetStoreCtrl, and every open, close and purchase-result call is forwarded to
 * it, so SetStoreCtrl must run before any of them. ResultBuyGold shows the result sub popup and,
 * on success, credits through PluginMgr the gold of the pack StoreCtrl has selected. Listeners
 * added with AddCreateGoldAddEffect are invoked by SetGoldAddEffect, which StoreCtrl calls when a
 * successful result popup finishes shrinking. Clean drops the controller and all listeners.
 */
using UnityEngine;

public class StoreMgr : Singleton<StoreMgr>
{
    public delegate void CreateGoldAddEffect(int count, RectTransform rt);

    bool _isInit = false;
    StoreCtrl _storeCtrl = null;

    SInt _currentSelectedIdx;

    bool _nowNetworking = false;

    CreateGoldAddEffect _CreateGoldAddEffect;

    /// <summary>
    /// Hides the inherited Instance with a property that reads and writes mInstance directly.
    /// </summary>
    public static new StoreMgr Instance
    {
        // 가상 이름(속성) Instance -> 실제 이름 mInstance.
        get { return mInstance; }
        set { mInstance = value; }
    }

    /// <summary>
    /// The body runs only on the first call, so later calls keep the registered controller and
    /// selected index.
    /// </summary>
    public void Init()
    {
        if (!_isInit)
        {
            _isInit = true;
            _storeCtrl = null;
            _currentSelectedIdx.SetValue(-1);
        }
    }

    public void AddCreateGoldAddEffect(CreateGoldAddEffect func)
    {
        _CreateGoldAddEffect += func;
    }

    public void DeleteCreateGoldAddEffect(CreateGoldAddEffect func)
    {
        _CreateGoldAddEffect -= func;
    }
    /// <summary>
    /// A purchase counts as in progress exactly while the waiting sub popup is the current one.
    /// </summary>
    public bool NowNetworking()
    {
        if (_storeCtrl.GetSubPopup() == StoreCtrl.StoreSubPopup.Waiting)
            return true;
        return false;
    }

    public bool PopupOpened()
    {
        return _storeCtrl.IsOpened();
    }
    public void SetStoreCtrl(StoreCtrl storeCtrl)
    {
        _storeCtrl = storeCtrl;
    }
    public void Clean()
    {
        _storeCtrl = null;

        if (_CreateGoldAddEffect == null)
            return;
        
        // Unsubscribes each entry of the invocation list, walking the returned array rather than
        // the delegate being changed.
        System.Delegate[] delegateList = _CreateGoldAddEffect.GetInvocationList();

        foreach (var item in delegateList)
        {
            _CreateGoldAddEffect -= (CreateGoldAddEffect)item;
        }
    }

    public void SetSelectIdx(int idx)
    {
        _currentSelectedIdx.SetValue(idx);
    }

    public int GetSelectedIdx()
    {
        return _currentSelectedIdx.GetValue();
    }
    public void OpenStore()
    {
        _storeCtrl.OpenPopup(StoreCtrl.StorePopup.GoldStore);
    }

    public void OpenNotEnoughGold()
    {
        _storeCtrl.OpenPopup(StoreCtrl.StorePopup.NotEnough);
    }
    /// <summary>
    /// Closes only the topmost layer: an open sub popup first, otherwise the main store popup.
    /// </summary>
    public void CloseFrontStorePopup()
    {
        if (_storeCtrl.GetSubPopup() != StoreCtrl.StoreSubPopup.None)
            _storeCtrl.CloseSubPopup();
        else
            _storeCtrl.ClosePopup();
    }

    public void ResultBuyGold(bool success, string msg = null)
    {
        // The result popup is opened before gold is added, and both read the same selected pack
        // index, which stays set until the result popup closes.
        _storeCtrl.OpenSubPopup(StoreCtrl.StoreSubPopup.Result, success, msg);

        if (success)                                                                                    // 돈충전 해주기.
        {
            PluginMgr.Instance.AddGold(DataMgr.Instance.GetGoldPackGoldCount(_storeCtrl.GetCurrentSelectedGoldPack()));
        }
    }

    public void SetGoldAddEffect(int count, RectTransform rt)
    {
        _CreateGoldAddEffect(count, rt);
    }
    
	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}
}
