using UnityEngine;

/// <summary>
/// Forwards the head collider's trigger and collision events to the NPCCtrl on _npcObject.
/// </summary>
public class NPCHeadCollisionCtrl : MonoBehaviour {

    public GameObject _npcObject;
    NPCCtrl _npcCtrlInParent;
	// Use this for initialization
	void Start () {
        // _npcObject must carry an NPCCtrl, or both forwards fail.
        _npcCtrlInParent = _npcObject.GetComponent<NPCCtrl>();
    }
	
	// Update is called once per frame
	void Update () {
		
	}
    void OnTriggerEnter(Collider coll)
    {
        _npcCtrlInParent.ReciveEventOnTriggerEnter(coll);
    }
    void OnCollisionEnter(Collision collision)
    {
        _npcCtrlInParent.ReciveEventOnCollisionEnter(collision);
    }
}
