//----------------------------------------
//  SpecialEffectType: what an ability or an item does (the ability table's effect column)
//----------------------------------------
public enum SpecialEffectType
{
    AutoAim = 0,
    ExplosionArrow,
    LightningJemArrow,
    FrostArea,
    DontMoveArea,
    KillNearingMob,
    AllKill,
    LeaveShield,
    PCSpeedUp,
    ResetConcentrate,
    SurvivalArrowAdd,
    SurvivalArrowRegenTime,
    AddArrowGenCount,
}
