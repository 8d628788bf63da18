/*
 * Holds sprite sets for skill icons and picks one by skill type and level, casting the int index
 * to InGameMgr.SkillType. Each type has its own array of level sprites, and backgrounds come in an
 * active and a passive variant.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillIconSpriteList : MonoBehaviour
{
    public Sprite[] _iconSpriteArr_DetailedAngle;
    public Sprite[] _iconSpriteArr_Penetrate;
    public Sprite[] _iconSpriteArr_Concentrate;
    public Sprite[] _iconSpriteArr_MultiShot;
    public Sprite[] _iconSpriteArr_BentShot;


    public Sprite _bgSprite_Active;
    public Sprite _bgSprite_Passive;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// level indexes the type's array directly, so it must be inside that array's length or an
    /// IndexOutOfRangeException is thrown. A type not listed falls back to the first DetailedAngle
    /// icon.
    /// </summary>
    public Sprite GetSkillIconSprite(int skillIdx, int level)
    {
        Sprite ret;

        switch ((InGameMgr.SkillType)skillIdx)
        {
            case InGameMgr.SkillType.DetailedAngle:
                ret = _iconSpriteArr_DetailedAngle[level];
                break;
            case InGameMgr.SkillType.Penetrate:
                ret = _iconSpriteArr_Penetrate[level];
                break;
            case InGameMgr.SkillType.Concentrate:
                ret = _iconSpriteArr_Concentrate[level];
                break;
            case InGameMgr.SkillType.MultiShot:
                ret = _iconSpriteArr_MultiShot[level];
                break;
            case InGameMgr.SkillType.BentShot:
                ret = _iconSpriteArr_BentShot[level];
                break;
            default:
                ret = _iconSpriteArr_DetailedAngle[0];
                break;
        }
        return ret;
    }

    public Sprite GetSkillIconBGSprite(int skillIdx)
    {
        Sprite ret;

        // DetailedAngle, Concentrate and BentShot use the active background, while Penetrate and
        // MultiShot use the passive one; any other value gets the active one.
        switch ((InGameMgr.SkillType)skillIdx)
        {
            case InGameMgr.SkillType.DetailedAngle:
            case InGameMgr.SkillType.Concentrate:
            case InGameMgr.SkillType.BentShot:
                ret = _bgSprite_Active;
                break;
            case InGameMgr.SkillType.Penetrate:
            case InGameMgr.SkillType.MultiShot:
                ret = _bgSprite_Passive;
                break;
            default:
                ret = _bgSprite_Active;
                break;
        }
        return ret;
    }
}
