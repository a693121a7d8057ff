using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fighter's animated sprite: plays the frames listed in the species' ".animlist.txt" over its
/// sliced sheet, sixteen frames a second, on the SpriteRenderer of this object.
/// </summary>
public class AnimatedSpriteFromTxt : MonoBehaviour
{
    public int SpriteIndex { get; set; }
    public bool IsShiny { get; set; }
    public bool IsFemale { get; set; }

    private SpriteRenderer spriteRenderer;
    private List<Sprite> frames = new List<Sprite>();
    private int currentFrame;
    private float elapsed;

    /// <summary>
    /// Loads the frames of a species; a female sheet falls back to the common one when it has no
    /// frame list, as BattleAnimation does.
    /// </summary>
    public void SetSprite(int index, bool shiny, bool female)
    {
        SpriteIndex = index;
        IsShiny = shiny;
        IsFemale = female;

        string resref = (string.Empty + index).PadLeft(3, '0');
        if (shiny)
        {
            resref += "s";
        }

        string folder = "Sprites/Animated/";
        TextAsset list = null;
        if (female)
        {
            list = GameResources.Load<TextAsset>(folder + "f/" + resref + ".animlist.txt");
            if (list != null)
            {
                folder += "f/";
            }
        }
        if (list == null)
        {
            list = GameResources.Load<TextAsset>(folder + resref + ".animlist.txt");
        }

        frames = new List<Sprite>();
        currentFrame = 0;
        elapsed = 0f;
        if (list == null)
        {
            return;
        }

        // The frame list is tab-separated indices into the sliced sheet, e.g. "0\t1\t1\t2".
        Sprite[] sprites = GameResources.LoadAll<Sprite>(folder + resref + ".png");
        foreach (string frame in list.text.Trim().Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries))
        {
            frames.Add(sprites[int.Parse(frame)]);
        }
        if (frames.Count > 0)
        {
            Renderer().sprite = frames[0];
        }
    }

    /// <summary>
    /// Goes on from the given frame, e.g. the one an attack copy of this sprite stopped at.
    /// </summary>
    public void SetWrappingFrame(int frame)
    {
        if (frames.Count > 0)
        {
            currentFrame = frame % frames.Count;
            Renderer().sprite = frames[currentFrame];
        }
    }

    private SpriteRenderer Renderer()
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        return spriteRenderer;
    }

    void Update()
    {
        if (frames.Count == 0)
        {
            return;
        }
        elapsed += Time.deltaTime;
        if (elapsed >= 1.0f / 16)
        {
            elapsed = 0f;
            currentFrame = (currentFrame + 1) % frames.Count;
            Renderer().sprite = frames[currentFrame];
        }
    }
}
