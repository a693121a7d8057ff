/*
 * Shows one trade slot: either a chosen monster with its sprite, name and level, or an empty
 * prompt. It also records whether a monster fills the slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITradeElement : MonoBehaviour
{
    public Image UIImage;
    public Text UIName;
    public Text UIOther;
    private bool isFilled = false;

    public void SetRaw(Sprite Image, string Name, string Other)
    {
        if (Image == null)
        {
            // A fully transparent colour hides the image and leaves the old sprite in place.
            UIImage.color = new Color(0f, 0f, 0f, 0f);
        }
        else
        {
            UIImage.sprite = Image;
            UIImage.color = Color.white;
        }
        UIName.text = Name;
        UIOther.text = Other;
    }

    public void SetMonster(BattleLib.Core.Monster m)
    {
        // Only SetMonster updates this flag; calling SetRaw directly does not.
        isFilled = m != null;
        if (m == null)
        {
            SetRaw(null, "Seleziona", string.Empty);
        }
        else
        {
            SetRaw(GameResources.GetConstSize(m.IsShiny, m.Sex == BattleLib.Core.Monster.SexEnum.Female, m.Species), m.Name, "Livello " + m.Level);
        }
    }

    public bool IsFilled()
    {
        return isFilled;
    }
    
}
