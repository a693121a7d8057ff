/*
 * Shows an entity's overworld sprite as the main texture of a mesh renderer, reloading only when
 * the entity's sprite path changes.
 */
using UnityEngine;
using BattleLib.Protocol.RPC;
using System;
using BattleClient.Remote;

public class Sprite3DEntityMarker : EntityMarker
{
    string lastLoadedSprite;
    public MeshRenderer Renderer;
    public bool LookAtCamera = true;

    protected override void Start()
    {
        base.Start();
    }

    public override void SetEntity(BattleLib.Core.IEntity e, EntityInformationResponse details, DateTime OnlineTill)
    {
        base.SetEntity(e, details, OnlineTill);
        try
        {
            // The path is recorded before loading, so a failed load is not retried until the path
            // changes; load errors are swallowed and leave the previous texture in place.
            if (lastLoadedSprite != Entity.OverworldSprite)
            {
                lastLoadedSprite = Entity.OverworldSprite;
                var name = Helper.GetFullPathWithoutExtension(Entity.OverworldSprite);
                var spriteName = "Overworld/" + name + ".png";
                Renderer.material.mainTexture = GameResources.Load<Sprite>(spriteName).texture;
            }
        }
        catch (System.Exception)
        {
        }
    }
}
