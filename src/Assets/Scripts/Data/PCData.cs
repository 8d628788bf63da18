using System.Collections.Generic;

//----------------------------------------
//  PCData: the saved hero: level, exp and skins
//----------------------------------------
public struct PCData
{
    public SInt _nLevel;
    public SInt _nExp;
    public SInt _selectedSkinIdx;
    public List<SInt> _openSkinList;
}
