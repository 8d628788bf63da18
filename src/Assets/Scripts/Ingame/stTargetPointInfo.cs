using UnityEngine;

//----------------------------------------
//  stTargetPointInfo: a patrol point of an NPC, taken from its TargetPointInfo
//----------------------------------------
public struct stTargetPointInfo
{
    public Vector3 vPoint;
    public float fSpeed;
    public float fRotationSpeed;
    public float fAngleStart;
    public float fAngleEnd;
    public float fStayTime;
}
