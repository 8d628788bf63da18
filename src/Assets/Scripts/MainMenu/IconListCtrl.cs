/*
 * Returns a sprite by index, or null when the array is missing or the index is out of range.
 */
using UnityEngine;

//----------------------------------------
//  IconListCtrl: a list of icons by index
//----------------------------------------
public class IconListCtrl : MonoBehaviour
{
    public Sprite[] _iconList;

    public Sprite GetIconSprite(int idx)
    {
        if (_iconList == null || idx < 0 || idx >= _iconList.Length)
        {
            return null;
        }
        return _iconList[idx];
    }
}
