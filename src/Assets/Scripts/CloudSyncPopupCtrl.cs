/*
 * Runs a popup where the player picks how local save data and cloud key-value data are
 * synchronised, showing a cloud summary slot and a local summary slot. Reflesh fills both slots
 * from the cloud init state, the cloud data info and the local data. When cloud init is still
 * pending or failed, it subscribes NPCloudInitResult and waits. OnClickComplete applies the chosen
 * option and, for saving to the cloud, subscribes NPCloudSyncResult before starting the sync.
 * Flags record each subscription so ClearNotice, called on close and on disable, removes only what
 * was added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

public class CloudSyncPopupCtrl : MonoBehaviour
{
    public GameObject _infoButton1;
    SyncDataInfoCtrl _infoCtrl1;

    public GameObject _infoButton2;
    SyncDataInfoCtrl _infoCtrl2;

    public GameObject _selectCheck;
    UIMovingCtrl _selectCheckMovingCtrl;

    public GameObject _closeButton;

    public GameObject _resultPopup;
    UIMovingCtrl _resultPopupMoving;

    /// <summary>
    /// Index of the chosen option, set by OnClickDataType; it is also the position index the check
    /// marker moves to.
    /// </summary>
    int _selectType;

    /// <summary>
    /// These flags record whether this popup is subscribed to the init result notice and to the
    /// key-value sync event, so ClearNotice removes only those subscriptions.
    /// </summary>
    bool _addNoticeInit = false;
    bool _addNoticeSync = false;

    bool _init = false;

    void Awake()
    {
        _infoCtrl1 = _infoButton1.GetComponent<SyncDataInfoCtrl>();
        _infoCtrl2 = _infoButton2.GetComponent<SyncDataInfoCtrl>();
        _selectCheckMovingCtrl = _selectCheck.GetComponent<UIMovingCtrl>();
        _resultPopup.SetActive(false);
        _resultPopupMoving = _resultPopup.GetComponent<UIMovingCtrl>();

        // Reflesh does nothing until this flag is set, so a call before Awake is ignored.
        _init = true;
    }

    // Start is called before the first frame update
    void Start()
    {
        Reflesh();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetActiveCloseButton(bool active)
    {
        _closeButton.SetActive(active);
    }

    public void SetAcitveResultPopup(bool active)
    {
        if (active)
        {
            // The scale snaps to index 0 before activation, so the popup grows from its first
            // scale step instead of appearing at full size.
            _resultPopupMoving.SetScale(0);
            _resultPopup.SetActive(true);
            _resultPopupMoving.StartScale(1, 0.0f, 0.03f, 0.7f, false);
        }
        else
        {
            _resultPopupMoving.StartScale(0, 0.0f, -0.03f, 0.4f, true);
        }
    }

    public void Reflesh()
    {
        if (_init)
        {
            switch (PluginMgr.Instance.GetNPCloudInitState())
            {
                case PluginMgr.CloudInitState.InitSuccess:
                    Debug.Log("Reflesh== 1");
                    _infoCtrl1.SetActiveInfo(true, true);
                    PluginMgr.CloudDataInfo info = PluginMgr.Instance.GetCurrentCloudDataInfo();
                    _infoCtrl1.SetInfo(info.lastLevel, info.starCount, info.survivalBest, info.gold);
                    break;
                // A failed init is retried here. The cloud slot shows its waiting state until
                // NPCloudInitResult arrives.
                case PluginMgr.CloudInitState.InitFailed:
                    PluginMgr.Instance.InitNPCloud();
                    _infoCtrl1.SetActiveInfo(false, true);
                    _addNoticeInit = true;
                    PluginMgr.Instance.AddNoticeCloudInitResult(NPCloudInitResult);
                    break;
                case PluginMgr.CloudInitState.RequestInit:
                    _infoCtrl1.SetActiveInfo(false, true);
                    _addNoticeInit = true;
                    PluginMgr.Instance.AddNoticeCloudInitResult(NPCloudInitResult);
                    break;
            }
            // The local slot is filled from saved data in every init state, after the cloud
            // branch.
            _infoCtrl2.SetInfo(DataMgr.Instance.GetLastClearLevel(),
                                DataMgr.Instance.GetStageStarSum(-1),
                                DataMgr.Instance.GetDefenceLevelScore(-1),
                                PluginMgr.Instance.GetGoldSum());
        }          
    }

    public int GetSelectedType()
    {
        return _selectType;
    }

    public void OnClickDataType(int type)
    {
        _selectType = type;
        _selectCheckMovingCtrl.StartMove(type, 0.0f, 0.04f, 0.7f, false);
    }

    public bool GetActiveCloseButton()
    {
        return _closeButton.activeSelf;
    }

    // 0:가장 최근, 1:여기에 저장, 2:클라우드 사용 안 함
    public bool OnClickComplete()
    {
        // Options 0 and 1 need a successfully initialised cloud. Without one, the error popup
        // shows and false is returned.
        if (_selectType != 2 && PluginMgr.Instance.GetNPCloudInitState() != PluginMgr.CloudInitState.InitSuccess)
        {
            SetAcitveResultPopup(true);
        }
        else
        {
            switch (_selectType)
            {
                case 0:
                    DataMgr.Instance.SetCloudSyncType(FileSaveData.CloudSyncType.Use);
                    PluginMgr.Instance.MergeNPCloudData();
                    Reflesh();
                    // Only the merge option returns true; every other path returns false.
                    return true;
                case 1:
                    DataMgr.Instance.SetCloudSyncType(FileSaveData.CloudSyncType.Use);
                    PluginMgr.Instance.NPCloudSaveAllData();
                    // The close button stays hidden until NPCloudSyncResult restores it. The
                    // handler is subscribed before NPCloudSync starts, so the result event cannot
                    // be missed.
                    _infoCtrl1.SetActiveInfo(false, true);
                    _closeButton.SetActive(false);
                    _addNoticeSync = true;
                    CloudServices.KeyValueStoreDidSynchroniseEvent += NPCloudSyncResult;
                    PluginMgr.Instance.NPCloudSync();
                    return false;
                case 2:
                    DataMgr.Instance.SetCloudSyncType(FileSaveData.CloudSyncType.NoUse);
                    return false;
            }
        }

        return false;
    }

    public void NPCloudSyncResult(bool success)
    {
        _addNoticeSync = false;
        CloudServices.KeyValueStoreDidSynchroniseEvent -= NPCloudSyncResult;

        if (success)
        {
            // On success, WaitReflesh waits one second, then shows the close button, rebuilds the
            // cloud data info and redraws both slots.
            StartCoroutine(WaitReflesh());
        }
        else
        {
            _closeButton.SetActive(true);
            SetAcitveResultPopup(true);
        }        
    }

    IEnumerator WaitReflesh()
    {
        yield return new WaitForSeconds(1.0f);
        _closeButton.SetActive(true);
        PluginMgr.Instance.CreateCloudDataInfo();
        Reflesh();
        yield break;
    }


    public void NPCloudInitResult(bool success)
    {
        _addNoticeInit = false;
        // The handler unsubscribes itself first, so each subscription gets one result.
        PluginMgr.Instance.DeleteNoticeCloudInitResult(NPCloudInitResult);
        if (success)
        {
            Reflesh();
        }
        else
        {
            // Unlike the (false, true) used while waiting in Reflesh, the second argument is false
            // here, after a failed init.
            _infoCtrl1.SetActiveInfo(false, false);
            SetAcitveResultPopup(true);
        }
    }

    public void ClearNotice()
    {
        if(_addNoticeInit) {
            _addNoticeInit = false;
            PluginMgr.Instance.DeleteNoticeCloudInitResult(NPCloudInitResult);
        }

        if (_addNoticeSync) {
            _addNoticeSync = false;
            CloudServices.KeyValueStoreDidSynchroniseEvent -= NPCloudSyncResult;
        }
    }

    public void OnClickCloseButton()
    {
        ClearNotice();
    }

    public void OnClickCloseResultPopupButton()
    {
        SetAcitveResultPopup(false);
    }

    /// <summary>
    /// Disabling the popup drops any pending subscriptions, so neither callback runs after the
    /// popup is hidden.
    /// </summary>
    public void OnDisable()
    {
        ClearNotice();
    }
}
