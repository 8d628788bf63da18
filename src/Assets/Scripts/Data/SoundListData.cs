//----------------------------------------
//  SoundListData: a row of the sound list (Data/soundList)
//----------------------------------------
public struct SoundListData
{
    /// <summary>
    /// Value type: edit a row in place, not a copy.
    /// </summary>
    public int _nIndex;
    public string _sFileName;
    public bool _bRepeat;
}
