//----------------------------------------
//  SpecialEffectUseType: how an ability or an item is used (the ability table's use column)
//----------------------------------------
public enum SpecialEffectUseType
{
    Buf = 0,
    Auto,
    Auto_CoolTime,
    Use,
    ChargingUse,
}
