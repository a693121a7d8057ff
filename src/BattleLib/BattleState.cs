namespace BattleLib
{
    /// <summary>
    /// How a battle ended for a player: a tie, a win or a loss.
    /// </summary>
    public enum BattleState
    {
        BattleGiven = 0,
        Victory = 1,
        Death = 2
    }
}
