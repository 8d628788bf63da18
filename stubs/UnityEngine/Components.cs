// Stand-in for Unity's built-in components and assets that the game's scripts use. Physics is not
// simulated (a Rigidbody holds its values, a raycast hits nothing; the host calls OnTriggerEnter and
// OnCollisionEnter); an Animator holds its parameters (the host calls a StateMachineBehaviour's state
// callbacks); rendering, sound, particles and lights hold their values and draw or play nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    //----------------------------------------
    //  Animation
    //----------------------------------------
    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> _hashes = new Dictionary<int, string>();
        public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public readonly List<string> triggers = new List<string>();
        public float speed = 1.0f;
        public float playbackTime;

        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char c in name)
                hash = hash * 31 + c;
            _hashes[hash] = name;
            return hash;
        }

        public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && v is bool b && b; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void SetTrigger(string name) { triggers.Add(name); parameters[name] = true; }
        /// <summary>
        /// An id that did not come from StringToHash is stored under its decimal text. Unity sets
        /// the parameter with that id directly.
        /// </summary>
        public void SetTrigger(int id) { SetTrigger(_hashes.TryGetValue(id, out string n) ? n : id.ToString()); }
        public void ResetTrigger(string name) { parameters[name] = false; }
    }

    public struct AnimatorStateInfo
    {
        public float length;
        public float normalizedTime;
        public float speed;
    }

    public class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    //----------------------------------------
    //  Sound
    //----------------------------------------
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float pitch = 1.0f;
        public float volume = 1.0f;
        bool _playing;
        float _from;
        float _left;

        // a clip that doesn't loop ends after its length
        public bool isPlaying { get { return _playing && (loop || Engine.time - _from < _left); } }
        public void Play() { _playing = clip != null; _from = Engine.time; _left = clip != null ? clip.length : 0.0f; }
        public void Stop() { _playing = false; }
        public void Pause() { if (_playing) _left -= Engine.time - _from; _playing = false; }
        public void UnPause() { _playing = clip != null; _from = Engine.time; }
    }

    //----------------------------------------
    //  Physics
    //----------------------------------------
    public enum RigidbodyConstraints
    {
        None = 0,
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1.0f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool freezeRotation;
        public RigidbodyConstraints constraints;

        /// <summary>
        /// The whole force is added as an instant change of velocity. Unity's default force mode
        /// spreads it over the physics step.
        /// </summary>
        public void AddForce(Vector3 force) { velocity = velocity + force / mass; }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 d = transform.position - explosionPosition;
            float distance = d.magnitude;
            if (distance > explosionRadius)
                return;
            Vector3 dir = distance > 1e-4f ? d / distance : Vector3.up;
            AddForce(dir * explosionForce * (1.0f - distance / Math.Max(explosionRadius, 1e-4f)));
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class CapsuleCollider : Collider
    {
    }

    public class SphereCollider : Collider
    {
    }

    public class Collision
    {
        public GameObject gameObject;
    }

    public struct RaycastHit
    {
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }

    public static class LayerMask
    {
        static readonly List<string> _layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string layerName)
        {
            // An unknown name is appended and gets a new index. Unity returns -1 for a layer that
            // is not defined.
            if (!_layers.Contains(layerName))
                _layers.Add(layerName);
            return _layers.IndexOf(layerName);
        }
    }

    //----------------------------------------
    //  Rendering
    //----------------------------------------
    public class Camera : Behaviour
    {
        public float aspect = 16.0f / 9.0f;
        public float orthographicSize = 5.0f;

        // a plain perspective projection looking down the camera's forward axis
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = Math.Max(p.z, 1e-3f);
            // Ignores any field of view and uses the screen height as the focal length. For
            // example, a point 1 unit right at depth 2 maps to x = 640 + 0.5 × 720 = 1000.
            return new Vector3(Screen.width * 0.5f + p.x / z * Screen.height, Screen.height * 0.5f + p.y / z * Screen.height, p.z);
        }
    }

    public class Material
    {
        public Color color = Color.white;
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = new Vector2(1, 1);
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public int positionCount;
        public readonly List<Vector3> positions = new List<Vector3>();

        public void SetPosition(int index, Vector3 position)
        {
            while (positions.Count <= index)
                positions.Add(Vector3.zero);
            positions[index] = position;
        }
    }

    public enum LightShadows
    {
        None,
        Hard,
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1.0f;
        public LightShadows shadows;
    }

    public class ShaderVariantCollection : Object
    {
        public void WarmUp() { }
    }

    public class Gradient
    {
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public Gradient gradient;
            public static implicit operator MinMaxGradient(Gradient g) { return new MinMaxGradient { gradient = g }; }
        }

        public struct MainModule
        {
            public float startLifetimeMultiplier;
        }

        public struct ColorOverLifetimeModule
        {
            public MinMaxGradient color;
        }

        public struct SizeOverLifetimeModule
        {
            public bool enabled;
        }

        public MainModule main;
        public ColorOverLifetimeModule colorOverLifetime;
        public SizeOverLifetimeModule sizeOverLifetime;
        public float time;
        public bool isPlaying;

        public void Play() { isPlaying = true; }
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void Clear() { time = 0.0f; }
        public void Clear(bool withChildren) { time = 0.0f; }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class RectTransformUtility
    {
        // the rect's size centred on its position
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 p = rect.position;
            Vector3 s = rect.lossyScale;
            // The camera argument and the rect's pivot are ignored. The world position is compared
            // directly with the screen point.
            return Math.Abs(screenPoint.x - p.x) <= rect.sizeDelta.x * s.x * 0.5f && Math.Abs(screenPoint.y - p.y) <= rect.sizeDelta.y * s.y * 0.5f;
        }
    }
}
