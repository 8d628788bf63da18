using System;
using UnityEngine;
using UnityEngine.UI;

//----------------------------------------
//  MyUtil: angles, lines, distances and values changing over time
//  Angles are in degrees and turn clockwise seen from above (or on the screen): 0 is +z (+y on
//  the screen) and 90 is +x, as Unity's rotation about Y.
//----------------------------------------
public static class MyUtil
{
    public static float _iPhoneXOffsetY = -60.0f;

    const string _feedbackEMail = "feedback@archery-game.local";

    //----------------------------------------
    //  Value changing over a time
    //----------------------------------------
    public struct ChangeValueWithTimeRatioInfo
    {
        public bool _isChanging;
        public float _currentTime;
        public float _targetTime;
        public float _startV;
        public float _targetV;
        public float _currentV;
        public float _elasticRatio;
        public float _elasticTiming;
    }

    //----------------------------------------
    //  Value changing at a speed
    //----------------------------------------
    public struct ChangeValueWithSpeedInfo
    {
        public bool _isChanging;
        public float _currentV;
        public float _targetV;
        public float _speed;
        public float _acceleration;
    }

    //----------------------------------------
    //  Touch
    //----------------------------------------
    public struct ConvertTouchInfo
    {
        public int _touchID;
        public TouchPhase _phase;
        public Vector2 _position;
        public float _deltaTime;
    }

    public struct MyTouchInfo
    {
        public int _touchID;
        public int _currentTouchCount;
        public float _startX;
        public float _startY;
        public float _beforeX;
        public float _beforeY;
        public float _deltaTime;
        public bool _speedFlag;
        public Vector2 _speedStartPoint;
        public Vector2 _speedBeforePoint;
        public float _speedStartTime;
        public float _speedEndTime;

        public void Init()
        {
            this = new MyTouchInfo();
            _touchID = -1;
        }
    }

    //----------------------------------------
    //  Angles
    //----------------------------------------
    // the screen angle of (x, y)
    public static float Get2DAngleFromVector(Vector3 v)
    {
        return GetAngle(v.x, v.y);
    }

    public static float Get2DAngleFromVector(Vector3 from, Vector3 to)
    {
        return Get2DAngleFromVector(to - from);
    }

    // the angle about Y of (x, z)
    public static float Get2DAngleFromVectorXZ(Vector3 v)
    {
        return GetAngle(v.x, v.z);
    }

    public static float Get2DAngleFromVectorXZ(Vector3 from, Vector3 to)
    {
        return Get2DAngleFromVectorXZ(to - from);
    }

    // 0 to 360
    public static float GetAngle(float x, float y)
    {
        float angle = (float)(Math.Atan2(x, y) * 180.0 / Math.PI);
        return angle < 0.0f ? angle + 360.0f : angle;
    }

    // the shortest turn from one angle to another, -180 to 180
    public static float GetVelocityFasterToTarget(float from, float to)
    {
        float delta = (to - from) % 360.0f;
        if (delta > 180.0f)
        {
            delta -= 360.0f;
        }
        else if (delta <= -180.0f)
        {
            delta += 360.0f;
        }
        return delta;
    }

    public static Vector3 RotateVectorYAngle(Vector3 v, float angle)
    {
        return Quaternion.Euler(0.0f, angle, 0.0f) * v;
    }

    // the same turn on the screen plane (x, y)
    public static Vector3 RotateVectorYAngle_2D(Vector3 v, float angle)
    {
        Vector3 r = RotateVectorYAngle(new Vector3(v.x, 0.0f, v.y), angle);
        return new Vector3(r.x, r.z, v.z);
    }

    // v turned about the centre
    public static Vector3 RotateVectorYAngleWithCenter(Vector3 center, Vector3 v, float angle)
    {
        return center + RotateVectorYAngle(v - center, angle);
    }

    //----------------------------------------
    //  Lines on the ground (x, z)
    //----------------------------------------
    // whether segment a1-a2 crosses segment b1-b2
    public static bool GetCross(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2)
    {
        float d1 = Side(a1, a2, b1);
        float d2 = Side(a1, a2, b2);
        float d3 = Side(b1, b2, a1);
        float d4 = Side(b1, b2, a2);
        return d1 * d2 <= 0.0f && d3 * d4 <= 0.0f && !(d1 == 0.0f && d2 == 0.0f);
    }

    static float Side(Vector3 a, Vector3 b, Vector3 p)
    {
        return (b.x - a.x) * (p.z - a.z) - (b.z - a.z) * (p.x - a.x);
    }

    // where line a1-a2 meets line b1-b2; on a1-a2 (its height too)
    public static Vector3 GetIntersection(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2)
    {
        float denominator = (a2.x - a1.x) * (b2.z - b1.z) - (a2.z - a1.z) * (b2.x - b1.x);
        if (denominator == 0.0f)
        {
            return a2;
        }
        float t = ((b1.x - a1.x) * (b2.z - b1.z) - (b1.z - a1.z) * (b2.x - b1.x)) / denominator;
        return a1 + (a2 - a1) * t;
    }

    // the point of line a1-a2 nearest to p
    public static Vector3 GetCrossIntersectionPoint(Vector3 a1, Vector3 a2, Vector3 p)
    {
        Vector3 line = a2 - a1;
        if (line.sqrMagnitude == 0.0f)
        {
            return a1;
        }
        float t = Vector3.Dot(p - a1, line) / line.sqrMagnitude;
        return a1 + line * t;
    }

    //----------------------------------------
    //  Distances
    //----------------------------------------
    public static float Get2DDistance_noSQRT(Vector3 a, Vector3 b)
    {
        return (a.x - b.x) * (a.x - b.x) + (a.z - b.z) * (a.z - b.z);
    }

    public static float GetDistance_noSQRT(Vector2 a, Vector2 b)
    {
        return (a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y);
    }

    public static bool GetInDistance(Vector3 a, Vector3 b, float distance)
    {
        return (a - b).sqrMagnitude <= distance * distance;
    }

    // within the distance; on the ground only when is2D
    public static bool CheckArrive(Vector3 position, Vector3 target, float distance, bool is2D)
    {
        if (is2D)
        {
            return Get2DDistance_noSQRT(position, target) <= distance * distance;
        }
        return GetInDistance(position, target, distance);
    }

    public static bool CheckRaycast(Vector3 from, Vector3 to, float distance, out RaycastHit hit, int layerMask)
    {
        return Physics.Raycast(from, (to - from).normalized, out hit, distance, layerMask);
    }

    //----------------------------------------
    //  Values
    //----------------------------------------
    public static float GetNomalizeV(float v)
    {
        return v > 0.0f ? 1.0f : (v < 0.0f ? -1.0f : 0.0f);
    }

    // 0 to 1, again and again
    public static float GetRepeatValue01(float v)
    {
        return v - (float)Math.Floor(v);
    }

    // 0 to 1 on a sine: fast at first, slow at the end
    public static float GetSignPatternValue(float t)
    {
        t = Math.Clamp(t, 0.0f, 1.0f);
        return (float)Math.Sin(t * Math.PI * 0.5);
    }

    // startV to targetV over targetTime after a delay; an elastic ratio overshoots (or, below 0,
    // first goes back) by that part of the way, at the elastic timing's part of the time
    public static void InitValueWithTimeRatio(ref ChangeValueWithTimeRatioInfo info, float startV, float targetV, float targetTime, float delay = 0.0f, float elasticRatio = 0.0f, float elasticTiming = 0.0f)
    {
        info._isChanging = true;
        info._startV = startV;
        info._targetV = targetV;
        info._currentV = startV;
        info._targetTime = targetTime;
        info._currentTime = -delay;
        info._elasticRatio = elasticRatio;
        info._elasticTiming = elasticTiming;
    }

    public static void UpdateValueWithTimeRatio(ref ChangeValueWithTimeRatioInfo info, float deltaTime, bool smooth = false)
    {
        if (!info._isChanging)
        {
            return;
        }
        info._currentTime += deltaTime;
        if (info._currentTime >= info._targetTime)
        {
            info._currentV = info._targetV;
            info._isChanging = false;
            return;
        }
        if (info._currentTime <= 0.0f)
        {
            info._currentV = info._startV;
            return;
        }
        float t = info._currentTime / info._targetTime;
        if (smooth)
        {
            t = GetSignPatternValue(t);
        }
        float ratio = t;
        if (info._elasticRatio != 0.0f && info._elasticTiming > 0.0f && info._elasticTiming < 1.0f)
        {
            float peak = info._elasticRatio > 0.0f ? 1.0f + info._elasticRatio : info._elasticRatio;
            ratio = t < info._elasticTiming
                ? peak * t / info._elasticTiming
                : peak + (1.0f - peak) * (t - info._elasticTiming) / (1.0f - info._elasticTiming);
        }
        info._currentV = info._startV + (info._targetV - info._startV) * ratio;
    }

    public static void InitValueWithSpeed(ref ChangeValueWithSpeedInfo info, float currentV, float targetV, float speed, float acceleration = 0.0f)
    {
        info._isChanging = currentV != targetV;
        info._currentV = currentV;
        info._targetV = targetV;
        info._speed = Math.Abs(speed);
        info._acceleration = acceleration;
    }

    public static void UpdateValueWithSpeed(ref ChangeValueWithSpeedInfo info, float deltaTime)
    {
        if (!info._isChanging)
        {
            return;
        }
        info._speed += info._acceleration * deltaTime;
        float step = info._speed * deltaTime;
        if (Math.Abs(info._targetV - info._currentV) <= step)
        {
            info._currentV = info._targetV;
            info._isChanging = false;
            return;
        }
        info._currentV += step * GetNomalizeV(info._targetV - info._currentV);
    }

    //----------------------------------------
    //  Colours
    //----------------------------------------
    public static Color GetColorRGB256(float r, float g, float b)
    {
        return new Color(r / 255.0f, g / 255.0f, b / 255.0f, 1.0f);
    }

    public static Color GetColorRGBA256(float r, float g, float b, float a)
    {
        return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
    }

    //----------------------------------------
    //  Screen and UI
    //----------------------------------------
    // a screen point on a UI panel of that size, centred
    public static Vector3 GetScreenToUIPoint(Vector3 screenPos, float panelW, float panelH)
    {
        return new Vector3(screenPos.x / Screen.width * panelW - panelW * 0.5f, screenPos.y / Screen.height * panelH - panelH * 0.5f, 0.0f);
    }

    // where a UI element stands on the panel, seen through the UI camera
    public static Vector3 GetScreenPosition(Camera camera, RectTransform rt, float panelW, float panelH)
    {
        return GetScreenToUIPoint(camera.WorldToScreenPoint(rt.position), panelW, panelH);
    }

    // a screen wider than the reference keeps its height, a narrower one its width
    public static void SetCanvasScaler(CanvasScaler scaler)
    {
        float screenRatio = (float)Screen.width / Screen.height;
        float referenceRatio = scaler.referenceResolution.x / scaler.referenceResolution.y;
        scaler.matchWidthOrHeight = screenRatio > referenceRatio ? 1.0f : 0.0f;
    }

    public static bool IsIphoneX()
    {
        return false;
    }

    public static void GoFeedbackEMail(int type)
    {
        string subject = Uri.EscapeDataString("[Archery] " + (type == 1 ? "Feedback" : "Review") + " v" + GameVersion._sVersion);
        Application.OpenURL("mailto:" + _feedbackEMail + "?subject=" + subject);
    }
}
