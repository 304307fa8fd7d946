/*
 * Kinds of invalid stat values: negative or above-maximum score, kills or deaths.
 */
namespace Derby.Gameplay.GameModes.Derby.AntiCheat
{
    public enum CheatType
    {
        NegativeScore,
        NegativeDeaths,
        NegativeKills,
        MaxScoreOverflow,
        MaxKillsOverflow,
        MaxDeathsOverflow
    }
}
