//----------------------------------------
//  MobKind: the new mob a level shows (the level table's new mob column)
//----------------------------------------
public enum MobKind
{
    MOB_NONE = 0,
}
