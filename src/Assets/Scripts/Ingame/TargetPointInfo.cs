/*
 * Draws editor gizmos for a point: a yellow sphere, a short forward line, and blue and red unit
 * lines at the start and end angles turned about Y from forward.
 */
using UnityEngine;

public class TargetPointInfo: MonoBehaviour
{
    public float _speed = 1f;
    public float _rotationSpeed = 10f;
    public float _angleStart = 45f;
    public float _angleEnd = 90f;
    public float _stayTime = 5f;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(transform.position, 0.1f);

        Gizmos.DrawLine(transform.position, transform.position + (transform.forward * 0.5f));

        Vector3 temp = Vector3.zero;
        temp = MyUtil.RotateVectorYAngle(transform.forward, _angleStart);
        temp.Normalize();
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(transform.position, transform.position + temp);

        temp = MyUtil.RotateVectorYAngle(transform.forward, _angleEnd);
        temp.Normalize();
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, transform.position + temp);
    }
}
