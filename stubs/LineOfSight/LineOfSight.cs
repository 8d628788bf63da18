// Stand-in for the project's modified copy of the Line Of Sight asset: sees an active object with the
// tag within its distance and its angle either side of its forward axis.
using UnityEngine;

public class LineOfSight : MonoBehaviour
{
    public enum Status
    {
        Idle,
        Suspicious,
        Alerted,
    }

    public float _maxDistance = 10.0f;
    public int _maxAngle = 30;
    Status _status;

    public Status GetStatus() { return _status; }
    public void SetStatus(Status status) { _status = status; }
    public float GetMaxDistance() { return _maxDistance; }
    public void SetMaxAngle(int angle) { _maxAngle = angle; }

    public bool SeeByTag(string tag)
    {
        foreach (GameObject g in Engine.AllObjects())
        {
            if (!g.CompareTag(tag) || !g.activeInHierarchy)
                continue;
            Vector3 d = g.transform.position - transform.position;
            d.y = 0.0f;
            Vector3 f = transform.forward;
            f.y = 0.0f;
            if (d.magnitude <= _maxDistance && Vector3.Angle(f, d) <= _maxAngle)
                return true;
        }
        return false;
    }
}
