//----------------------------------------
//  DefenceDifficulty: the defence difficulty (normal plays the phase tables, hard the balance table)
//----------------------------------------
public enum DefenceDifficulty
{
    Normal = 0,
    Hard,
}
