// Stand-in for Unity's UI package (UnityEngine.UI): the components hold their values and draw nothing.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1.0f;
        public bool preserveAspect;
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
    }

    public class Slider : Selectable
    {
        public float value;
    }

    public class Toggle : Selectable
    {
        // the host's wiring of the toggle's value-changed event (the scene's listeners)
        public static System.Action<Toggle> valueChanged;
        bool _isOn;

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value)
                    return;
                _isOn = value;
                // Raises one static hook shared by every toggle and passes the toggle, where Unity
                // invokes that toggle's own onValueChanged with the new bool.
                valueChanged?.Invoke(this);
            }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public bool horizontal = true;
        public bool vertical = true;
    }

    public class Shadow : MonoBehaviour
    {
    }

    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight;
    }
}
