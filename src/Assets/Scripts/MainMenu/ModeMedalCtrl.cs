using UnityEngine;
using UnityEngine.UI;

//----------------------------------------
//  ModeMedalCtrl: the medal icon of a mode by rank, and its change effect
//----------------------------------------
public class ModeMedalCtrl : MonoBehaviour
{
    // the medal sprites, rank by rank, of each mode its callers pass: 0 for the story medal, the defence
    // difficulty (0 or 1) for a defence medal
    public Sprite[] _medalSprites;
    public int _rankCount = 4;
    public float _changeTime = 0.5f;

    Image _iconImage;
    int _mode;
    int _nextRank;
    float _changeDelay;
    bool _changing;
    bool _changeSound;

    /// <summary>
    /// The sprite index is mode * _rankCount + rank, so with 4 ranks, mode 1 and rank 2 read entry
    /// 6. An index outside the array leaves the current sprite in place. The mode is stored so that
    /// the delayed change in Update uses the same mode.
    /// </summary>
    public void SetIconImg(int rank, int mode)
    {
        _mode = mode;
        if (_iconImage == null)
        {
            _iconImage = gameObject.GetComponent<Image>();
        }
        int idx = mode * _rankCount + rank;
        if (_medalSprites != null && idx >= 0 && idx < _medalSprites.Length)
        {
            _iconImage.sprite = _medalSprites[idx];
        }
    }

    // after the delay the medal turns to the new rank
    public void PlayChangeEffect(float delay, int newRank, bool sound = false)
    {
        _nextRank = newRank;
        // The wait before the swap is the given delay plus _changeTime. Calling this again while a
        // change is pending restarts the wait with the new rank.
        _changeDelay = delay + _changeTime;
        _changeSound = sound;
        _changing = true;
    }

    public bool ChangingRank()
    {
        return _changing;
    }

    void Update()
    {
        if (!_changing)
        {
            return;
        }
        _changeDelay -= Time.deltaTime;
        if (_changeDelay <= 0.0f)
        {
            _changing = false;
            SetIconImg(_nextRank, _mode);
            if (_changeSound)
            {
                SoundMgr.Instance.PlayFX(SoundMgr.FXType.newRecord);
            }
        }
    }
}
