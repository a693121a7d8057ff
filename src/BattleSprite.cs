/*
 * Battle sprite that records the sprite index and the shiny and female flags before handing them
 * to the base animator, and ties its information canvas to the visibility state.
 */
using BattleLib;
using UnityEngine;
using UnityEngine.UI;

public class BattleSprite : AnimatedSpriteFromTxt
{
    public UIToggler informationCanvas;
    public Animator SpriteAnimator;

    private void OnChangeSprite(int SpriteIndex, bool isShiny, bool isFemale)
    {
        this.SpriteIndex = SpriteIndex;
        IsShiny = isShiny;
        IsFemale = isFemale;
        base.SetSprite(SpriteIndex, IsShiny, isFemale);
    }

    private void SetVisibile(int state)
    {
        // The canvas is shown only for a positive sprite index combined with the Visible action
        // state; every other combination hides it.
        if (SpriteIndex > 0 && state == (int)PointcutInput.ActionState.Visible)
        {
            informationCanvas.Show();
        }
        else
        {
            informationCanvas.Hide();
        }
    }

    public Sprite LoadSprite(int SpriteIndex)
    {
        // Index 7 becomes "007" and 42 becomes "042", while indices of three or more digits are
        // unchanged. The first sprite loaded from that folder is returned.
        var paddedIndex = (string.Empty + SpriteIndex).PadLeft(3, '0');
        return GameResources.LoadAll<Sprite>("Sprites/Animated/" + paddedIndex)[0];
    }

}
