/// <summary>
/// Plain party member summary: id, sprite, name, integer hit points, level, experience, status and
/// shiny flag.
/// </summary>
public class PartyElementDescriptor
{
    public string Id;
    public int SpriteIndex;
    public string DisplayName;
    public int Hp;
    public int MaxHp;
    public int Level;
    public long Exp;
    public long MaxExp;
    public string Status;
    public string StatusBackground;
    public bool IsShiny;
}
