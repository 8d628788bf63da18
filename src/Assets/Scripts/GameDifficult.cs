//----------------------------------------
//  GameDifficult: the story difficulty
//----------------------------------------
public enum GameDifficult
{
    Easy = 0,
    Hard,
}
