using UnityEngine;

public class WallCtrl : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }


    private void OnTriggerEnter(Collider coll)
    {
        if (coll.gameObject.CompareTag("ARROW"))
        {
            InGameMgr.instance.DistroyLiveArrow(coll.gameObject, true);
        }        
    }
}
