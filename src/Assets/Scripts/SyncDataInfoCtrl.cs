/*
 * Shows the state of a data sync panel. While inactive, it shows either a connecting or a failed
 * marker; when active, it shows the synced stage, star count, survival best and gold. Awake caches
 * the Text and MyNumber components that SetInfo writes to, so SetInfo needs Awake to have run.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class SyncDataInfoCtrl : MonoBehaviour {
    StringBuilder _stringBuilder = new StringBuilder();

    public GameObject _infoCenter;
    public GameObject _connecting;
    public GameObject _failed;
    public GameObject _storyLastLevel;
    Text _storyLastLevelText;
    public GameObject _storyStarNumber;
    MyNumber _storyStarNumberCtrl;
    public GameObject _survivalBestNumber;
    MyNumber _survivalBestNumberCtrl;
    public GameObject _goldNumber;
    MyNumber _goldNumberCtrl;

    // Use this for initialization
    void Awake () {
        _storyLastLevelText = _storyLastLevel.GetComponent<Text>();
        _storyStarNumberCtrl = _storyStarNumber.GetComponent<MyNumber>();
        _survivalBestNumberCtrl = _survivalBestNumber.GetComponent<MyNumber>();
        _goldNumberCtrl = _goldNumber.GetComponent<MyNumber>();
    }
	
	void Start () {
		
	}

    void Update() {

    }
    
    /// <summary>
    /// Does nothing without an info center. Active hides both markers; inactive shows the failed
    /// marker when connect is false and the connecting marker otherwise.
    /// </summary>
    public void SetActiveInfo(bool active, bool connect = true) {
        if(_infoCenter != null) {
            
            _infoCenter.SetActive(active);
            if(active == true) {
                _failed.SetActive(false);
                _connecting.SetActive(false);
            }
            else {
                if (connect == false) {
                    _failed.SetActive(true);
                    _connecting.SetActive(false);
                }
                else {
                    _failed.SetActive(false);
                    _connecting.SetActive(true);
                }
            }
        }
    }

    // 스테이지, 스타, 생존스테이지, 금화 순
    public void SetInfo(int lastLevel, int starCount, int survivalBest, int gold) {
        // The shared builder is cleared before each use, and the localized format string is filled
        // with lastLevel + 1.
        _stringBuilder.Remove(0, _stringBuilder.Length);
        _stringBuilder.AppendFormat(DataMgr.Instance._multiLangMgr.GetString(30063), lastLevel + 1);
        _storyLastLevelText.text = _stringBuilder.ToString();
        _storyStarNumberCtrl.SetNumber(starCount);
        _survivalBestNumberCtrl.SetNumber(survivalBest);
        _goldNumberCtrl.SetNumber(gold);
    }
}
