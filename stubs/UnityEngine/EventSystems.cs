// Stand-in for Unity's event system namespace (UnityEngine.EventSystems): imported, nothing of it used.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }
}
