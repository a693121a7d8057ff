/*
 * Shows one squad member: sprite, name, optional level and status labels, a status colour and an
 * HP bar. SetRaw takes plain values. The two Monster methods differ only in whether the status
 * slot shows the monster's status or its first element.
 */
using BattleLib.Core;
using UnityEngine;
using UnityEngine.UI;

public class UISquadElement : MonoBehaviour
{
    public Image UIImage;
    public Text UIName;
    public Text UILevel;
    public Image UIStatusBackground;
    public Text UIStatus;
    public BarController UIHpBar;

    public void SetRaw(object Image, string Name, int Level, string Status, string BackgroundStatusHex, int Hp, int MaxHp)
    {
        Debug.Log("Loading sprite: " + Image);
        // Image may already be a Sprite; anything else is turned into a resource path with
        // ToString and loaded.
        UIImage.sprite =  Image is Sprite ? Image as Sprite : GameResources.Load<Sprite>( Image.ToString() );
        UIName.text = Name;
        if (UILevel != null)
            UILevel.text = "Livello " + Level;
        if (UIStatus != null)
            UIStatus.text = Status;
        Color c;
        // The colour arrives without '#', which is added here. A value that cannot be parsed
        // leaves the previous colour in place.
        if (UIStatusBackground && ColorUtility.TryParseHtmlString("#" + BackgroundStatusHex, out c))
        {
            UIStatusBackground.color = c;
        }

        if (UIHpBar != null)
            UIHpBar.SetValue(Hp, MaxHp);

    }

    public void SetElement(Monster m)
    {
        SetRaw(GameResources.GetConstSize(m.IsShiny, m.Sex == Monster.SexEnum.Female, m.Species), m.Name, m.Level, m.Status.Name, m.Status.Background, m.Stats.Hp, m.Stats.Maxhp);
    }
    public void SetElementShowFirstElement(Monster m)
    {
        // Substring(1) drops the first character of ColorHex before SetRaw adds '#', so "#FF8800"
        // stays "#FF8800". The monster must have at least one element.
        SetRaw(GameResources.GetConstSize(m.IsShiny, m.Sex == Monster.SexEnum.Female, m.Species), m.Name, m.Level, m.Elements[0].Name, m.Elements[0].ColorHex.Substring(1), m.Stats.Hp, m.Stats.Maxhp);
    }
}
