/*
 * Fills a move button with the move's name, PP counter and a colored panel for each type. It
 * builds a `MoveDescriptor` from the move, or a placeholder for an empty slot. It then drives the
 * type panels from that descriptor's `Types`.
 */
using BattleLib.Core;
using UnityEngine;
using UnityEngine.UI;

public class UIMoveButton : MonoBehaviour
{
    public Text UIName;
    public Text UIPP;
    public Transform[] UITypes;

    public void SetMove(Move move)
    {
        MoveDescriptor moveDescriptor = new MoveDescriptor();
        // An empty slot shows "Slot vuoto" and "--". It also has zero types, so every type panel
        // is hidden.
        if (move == null)
        {
            moveDescriptor.DisplayName = "Slot vuoto";
            moveDescriptor.PP = 0;
            moveDescriptor.PPMax = 0;
            moveDescriptor.Power = 40;
            moveDescriptor.Types = new MoveDescriptor.TypeDescriptor[0];
            this.UIName.text = moveDescriptor.DisplayName;
            moveDescriptor.Category = Move.CategoryEnum.Physical;
            this.UIPP.text = "--";
        }
        else
        {
            moveDescriptor.DisplayName = move.Name;
            moveDescriptor.PP = move.Pp;
            moveDescriptor.PPMax = move.MaxPP;
            // A real move always yields exactly one type, taken from its element, so only
            // `UITypes[0]` can be shown.
            moveDescriptor.Types = new MoveDescriptor.TypeDescriptor[]
            {
                new MoveDescriptor.TypeDescriptor
                {
                    Name = move.Element.Name,
                    Color = move.Element.ColorHex
                }
            };
            this.UIName.text = moveDescriptor.DisplayName;
            moveDescriptor.Category = move.Category;
            moveDescriptor.Power = move.Power;
            // Produces text like "PP 12/15" from the current and maximum PP.
            this.UIPP.text = string.Concat(new object[]
            {
                "PP ",
                moveDescriptor.PP,
                "/",
                moveDescriptor.PPMax
            });
        }
        for (int i = 0; i < this.UITypes.Length; i++)
        {
            Transform typePanel = this.UITypes[i];
            // Unassigned entries in `UITypes` are skipped and left untouched.
            if (!(typePanel == null))
            {
                if (i < moveDescriptor.Types.Length)
                {
                    typePanel.GetComponentInChildren<Text>().text = moveDescriptor.Types[i].Name;
                    if (!string.IsNullOrEmpty(moveDescriptor.Types[i].Color))
                    {
                        Color color;
                        // A "#" is added when missing, so "FF0000" is parsed as "#FF0000". The
                        // parse result is not checked before the color is applied.
                        ColorUtility.TryParseHtmlString(moveDescriptor.Types[i].Color.StartsWith("#") ? moveDescriptor.Types[i].Color : "#" + moveDescriptor.Types[i].Color, out color);
                        typePanel.GetComponent<Image>().color = color;
                    }
                    else
                    {
                        typePanel.GetComponent<Image>().color = Color.white;
                    }
                    typePanel.gameObject.SetActive(true);
                }
                else
                {
                    typePanel.gameObject.SetActive(false);
                }
            }
        }
    }
}
