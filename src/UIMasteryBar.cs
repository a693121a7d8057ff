/*
 * Shows the mastery level and progress of one element as a bar with a coloured element label.
 */
using BattleLib.Core;
using BattleLib.Protocol.UserIdentity;
using UnityEngine;
using UnityEngine.UI;

public class UIMasteryBar : BarController
{
    public Text UILevel;
    public Transform UIElement;

    public void SetLabelNameAsElement(Element e)
    {
        if (UIElement != null)
        {
            UIElement.GetComponent<Image>().color = GetColorFromHex(e.ColorHex);
            UIElement.GetComponentInChildren<Text>().text = e.Name;
        }
    }

    /// <summary>
    /// Accepts hex with or without a leading '#'; text that cannot be parsed falls back to white.
    /// </summary>
    protected static Color GetColorFromHex(string Hex)
    {
        Color c;
        if (ColorUtility.TryParseHtmlString(Hex.StartsWith("#") ? Hex : "#" + Hex, out c))
        {
            return c;
        }
        return Color.white;
    }


    public void Set(ElementMastery Mastery, Element e)
    {
        this.UILevel.text = "Lv " + Mastery.GetLevel(e.Id);
        this.SetLabelNameAsElement(e);

        // Progress is measured within the current level. If level 3 starts at 300 total exp, level
        // 4 starts at 500 and the total is 380, the bar gets 80 out of 200.
        int level = Mastery.GetLevel(e.Id);
        int nextLevel = Mastery.GetTotalExpForLevel(level + 1);
        int thisLevel = Mastery.GetTotalExpForLevel(level);
        int totalExp = Mastery.Elements[e.Id];

        int span = nextLevel - thisLevel;
        this.SetValue(totalExp - thisLevel, span);
    }
}
