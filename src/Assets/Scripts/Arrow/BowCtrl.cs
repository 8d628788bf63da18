/*
 * Drives the bow's draw animation from how far its string center has been pulled from its rest
 * spot. Awake records that rest local position, BlendDrawAnimation turns the current offset into
 * an animator blend ratio, and RecoverLineCenterLocalPosition snaps the string back.
 */
using UnityEngine;

public class BowCtrl : MonoBehaviour
{
    private Animator _animator;

    public GameObject _lineCenter;

    /// <summary>
    /// Pull distance, in the string center's local units, that maps to a blend of 1.
    /// </summary>
    private float _drawBoxMaxDistance = 0.875403f;
    private Vector3 _firstLineCenterLocalPosition;

    private void Awake()
    {
        _firstLineCenterLocalPosition = _lineCenter.transform.localPosition;
        _animator = gameObject.GetComponent<Animator>();
    }

    // Use this for initialization
    void Start () {
        _animator.SetFloat("Blend", 0f);

    }

    // Update is called once per frame
    void Update () {
		
	}

    public void BlendDrawAnimation()
    {
        float distance = Vector3.Distance(_lineCenter.transform.localPosition, _firstLineCenterLocalPosition);
        // Not clamped: for example, a pull of 0.4377 gives about 0.5, and pulling past the maximum
        // gives a ratio above 1.
        float ratio = distance / GetDrawBowMaxDistance();
        SetDrawBlendFloat(ratio);
    }

    public void SetDrawBlendFloat(float ratio)
    {
        _animator.SetFloat("Blend", ratio);
    }

    public Vector3 GetLineCenterPosition()
    {
        return _lineCenter.transform.position;
    }

    public void SetLineCenterPosition(Vector3 position)
    {
        _lineCenter.transform.position = position;
    }

    public void RecoverLineCenterLocalPosition()
    {
        _lineCenter.transform.localPosition = _firstLineCenterLocalPosition;
    }

    public Vector3 GetLineCenterFirstLocalPosition()
    {
        return _firstLineCenterLocalPosition;
    }

    public float GetDrawBowMaxDistance()
    {
        return _drawBoxMaxDistance;
    }
}
