/*
 * Stores a float as its bit pattern XORed with a fixed key, so the field never holds the plain
 * bits, and GetValue undoes the XOR. A default struct has zero key and bits, so it reads 0.0f.
 */
using System;

//----------------------------------------
//  SFloat: a float kept masked in memory (a blank one reads 0)
//----------------------------------------
public struct SFloat
{
    const int _mask = 0x3C5A69E1;

    int _maskedBits;
    int _key;

    public SFloat(float value)
    {
        _key = _mask;
        _maskedBits = BitConverter.SingleToInt32Bits(value) ^ _key;
    }

    public float GetValue()
    {
        return BitConverter.Int32BitsToSingle(_maskedBits ^ _key);
    }

    public void SetValue(float value)
    {
        _key = _mask;
        _maskedBits = BitConverter.SingleToInt32Bits(value) ^ _key;
    }
}
