using UnityEngine;

//----------------------------------------
//  Singleton: the one live manager of its kind, kept across scenes
//----------------------------------------
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T mInstance;

    public static T Instance
    {
        get { return mInstance; }
        set { mInstance = value; }
    }

    // the first one enabled stays; a copy loaded again with its scene gives way to it
    void OnEnable()
    {
        if (mInstance != null && mInstance != this)
        {
            Destroy(gameObject);
            return;
        }
        mInstance = this as T;
        DontDestroyOnLoad(gameObject);
    }
}
