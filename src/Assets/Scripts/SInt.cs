//----------------------------------------
//  SInt: an int kept masked in memory (a blank one reads 0)
//----------------------------------------
public struct SInt
{
    const int _mask = 0x5A3C96E1;

    int _maskedValue;
    int _key;

    public SInt(int value)
    {
        _key = _mask;
        _maskedValue = value ^ _key;
    }

    public int GetValue()
    {
        return _maskedValue ^ _key;
    }

    public void SetValue(int value)
    {
        _key = _mask;
        _maskedValue = value ^ _key;
    }

    public void AddValue(int value)
    {
        SetValue(GetValue() + value);
    }
}
