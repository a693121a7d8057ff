/// <summary>
/// States an animation event hands to the battle sprite, as an int.
/// </summary>
public static class PointcutInput
{
    public enum ActionState
    {
        Hidden,
        Visible
    }
}
