/*
 * Each frame, turns the hood head to follow the character's head relative to its neck, using
 * Transforms cached in Awake so that Update only reads and writes rotations.
 */
using UnityEngine;

public class HoodCtrl : MonoBehaviour {
    public GameObject _hoodHead;
    Transform _hoodHeadTr;
    public GameObject _pcHead;
    Transform _pcHeadTr;
    public GameObject _pcNeck;
    Transform _pcNeckTr;
    // Use this for initialization

    void Awake()
    {
        _hoodHeadTr = _hoodHead.GetComponent<Transform>();
        _pcHeadTr = _pcHead.GetComponent<Transform>();
        _pcNeckTr = _pcNeck.GetComponent<Transform>();
    }
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        // Euler angles combine per axis: head angles minus neck angles, plus a fixed Z offset.
        // Quaternion.Euler accepts values outside 0–360, so negative results from the subtraction
        // still work.
        _hoodHeadTr.localRotation = Quaternion.Euler(-_pcNeckTr.localRotation.eulerAngles + _pcHeadTr.localRotation.eulerAngles + new Vector3(0f, 0f, 179.809f));
	}
}
