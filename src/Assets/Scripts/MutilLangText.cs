/*
 * Puts the current language's string for _stringID, and its font, on this object's Text, at Start
 * and on each Reload.
 */
using UnityEngine;
using UnityEngine.UI;

//----------------------------------------
//  MutilLangText: a text shown in the current language
//----------------------------------------
public class MutilLangText : MonoBehaviour
{
    public int _stringID;

    void Start()
    {
        Reload();
    }

    public void Reload()
    {
        Text text = gameObject.GetComponent<Text>();
        text.text = DataMgr.Instance._multiLangMgr.GetString(_stringID);
        text.font = DataMgr.Instance._multiLangMgr.GetFont();
    }
}
