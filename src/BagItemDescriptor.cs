/// <summary>
/// Client-side bag item view data for the battle bag.
/// </summary>
public class BagItemDescriptor
{
    public string Id;
    public string Icon;
    public string Name;
    public string Description;
    public int Quantity;
    public bool Usable;
    public bool OnlyAlive;
    public TargetTypeEnum TargetType;

    /// <summary>
    /// Same values, in the same order, as BattleLib.Core.Item.TargetTypeEnum, since the server
    /// sends it as an int.
    /// </summary>
    public enum TargetTypeEnum
    {
        None, OwnerTrainer, OwnedMonster, OwnedSquad, EnemyMonster
    }
}
