/*
 * Returns a point on a Bezier curve at t, built from control points offset from this object.
 */
using UnityEngine;

//----------------------------------------
//  MyBezier: a Bezier curve through its points (offsets from this object)
//----------------------------------------
public class MyBezier : MonoBehaviour
{
    public Vector3[] _points;

    public Vector3 GetPoint(float t)
    {
        if (_points == null || _points.Length == 0)
        {
            return transform.position;
        }
        Vector3[] p = new Vector3[_points.Length];
        for (int i = 0; i < p.Length; i++)
        {
            // Offsets follow the object's rotation and position, but not its scale.
            p[i] = transform.position + transform.rotation * _points[i];
        }
        // De Casteljau: each pass replaces point i with its t-blend toward point i+1 and drops one
        // point. For three points at t=0.5, the result is the midpoint of the two midpoints.
        for (int n = p.Length - 1; n > 0; n--)
        {
            for (int i = 0; i < n; i++)
            {
                p[i] = p[i] + (p[i + 1] - p[i]) * t;
            }
        }
        return p[0];
    }
}
