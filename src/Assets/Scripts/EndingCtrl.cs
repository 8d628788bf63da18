/*
 * Runs the ending scene: it starts its music and a panel move on load, then OnCheck stops the
 * music, plays a sound and fades to the main menu.
 */
using UnityEngine;

public class EndingCtrl : MonoBehaviour {
	
	public GameObject _movingPanel;
	private UIMovingCtrl _movingPanelCtr;
	
	// Use this for initialization
	void Awake () {
		// Awake runs before Start, so the controller is ready when Start uses it.
		_movingPanelCtr = _movingPanel.GetComponent<UIMovingCtrl>();
		SoundMgr.Instance.PlayBGM(20000);
	}
	
	void Start () {
		_movingPanelCtr.SetPosition(0);
		_movingPanelCtr.StartMove(1, 0.0f, 0.0f, 0.0f, false);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	public void OnCheck() {
		SoundMgr.Instance.StopBGM();
		SoundMgr.Instance.PlayFX(11000, 1.0f);
		Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu").FadeOut(1.0f);
	}
}
