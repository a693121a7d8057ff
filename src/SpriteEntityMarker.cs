/*
 * Shows an entity's overworld sprite on a sprite renderer that turns toward the camera each frame.
 * Paths containing "Monsters" map to an animated sprite sheet, whose first frame is shown, and
 * trigger a throttled vibration when the player has enabled it in PlayerPrefs. Other paths load a
 * single overworld sprite.
 */
using UnityEngine;
using BattleLib.Protocol.RPC;
using System;
using BattleClient.Remote;

public class SpriteEntityMarker : EntityMarker
{
    string lastLoadedSprite;
    public SpriteRenderer SpriteRenderer;
    public bool LookAtCamera = true;

    protected override void Start()
    {
        base.Start();
    }

    public override void SetEntity(BattleLib.Core.IEntity e, EntityInformationResponse details, DateTime OnlineTill)
    {
        base.SetEntity(e, details, OnlineTill);

        if (lastLoadedSprite != Entity.OverworldSprite)
        {
            lastLoadedSprite = Entity.OverworldSprite;
            // Drops the last four characters, treated as the extension; for example,
            // "Monsters/12.png" becomes "Monsters/12". A path shorter than four characters throws
            // here.
            var name = Entity.OverworldSprite.Substring(0, Entity.OverworldSprite.Length - 4);
            var spriteName = "Overworld/" + name + ".png"; ;

            if (Entity.OverworldSprite.Contains("Monsters"))
            {
                Vibrate();

                var end = string.Empty;
                // Index above 3 keeps short names from matching; the suffix before the extension
                // picks the "s" variant of the sprite, e.g. "Monsters/7s.png" gives "007s".
                if (Entity.OverworldSprite.LastIndexOf("s.") > 3)
                {
                    end = "s";
                    name = name.Substring(0, name.Length - 1);
                }
                // For "Monsters/12.png" this gives "Sprites/Animated/012.png": the folder prefix
                // is removed and the number is padded to three digits.
                spriteName = "Sprites/Animated/" + name.Substring("Monsters/".Length).PadLeft(3, '0') + end + ".png";
                var sprites = GameResources.LoadAll<Sprite>(spriteName);
                if (sprites != null && sprites.Length > 0)
                {
                    SpriteRenderer.sprite = sprites[0];
                } else
                {
                    // An empty result clears the sprite rather than keeping the previous one.
                    SpriteRenderer.sprite = null;
                }
            }
            else
            {
               
                Debug.Log("spriteName: " + spriteName);
                SpriteRenderer.sprite = GameResources.Load<Sprite>(spriteName);
            }
        } 

    }

    /// <summary>
    /// Static, so the one-second throttle is shared by all markers rather than kept per marker.
    /// </summary>
    private static DateTime lastVibration = DateTime.MinValue;

    private void Vibrate()
    {
        if (PlayerPrefs.GetInt("vibrate", 0) == 1)
        {
            if (DateTime.UtcNow - lastVibration < TimeSpan.FromSeconds(1))
            {
                return;
            }
            lastVibration = DateTime.UtcNow;
            Handheld.Vibrate();
        }
    }

    protected override void Update()
    {
        if (this.LookAtCamera)
        {
            SpriteRenderer.transform.LookAt(Camera.main.transform.position);
            SpriteRenderer.transform.Rotate(Vector3.up, 190);
        }

        base.Update();
    }
}
