// Stand-in for the project's modified copy of the CN Controls joystick asset (CnControls): the axes and
// flags are what the host sets.
using System.Collections.Generic;
using UnityEngine;

namespace CnControls
{
    public static class CnInputManager
    {
        public static bool isJoystickUIOn;
        static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        static bool _drawOn;

        public static float GetAxis(string axisName) { return _axes.TryGetValue(axisName, out float v) ? v : 0.0f; }
        public static void SetAxis(string axisName, float value) { _axes[axisName] = value; }
        public static bool GetDrawOn() { return _drawOn; }
        public static void SetDrawOn(bool on) { _drawOn = on; }
    }

    public class SimpleJoystick : MonoBehaviour
    {
        public float MovementRange = 50.0f;
    }
}
