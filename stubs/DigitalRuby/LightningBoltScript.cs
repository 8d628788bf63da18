// Stand-in for the DigitalRuby Lightning Bolt Effect asset: a bolt between two objects, drawn by nothing.
using UnityEngine;

namespace DigitalRuby.LightningBolt
{
    public class LightningBoltScript : MonoBehaviour
    {
        public GameObject StartObject;
        public GameObject EndObject;
        // the bolt is drawn by nothing
        public void Trigger()
        {
        }
    }
}
