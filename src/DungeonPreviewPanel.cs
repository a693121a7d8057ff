/*
 * Preview panel for a dungeon entity. It draws the server reply like the other preview panels and
 * also reads an optional JSON payload to decide whether the enter button can be used. Entering
 * passes the entity and an instance code to the dungeon menu controller and opens it. A fresh
 * entry uses clock ticks as the code, and a saved state supplies its own.
 */
using BattleLib.Core;
using BattleLib.Protocol.Game;
using BattleLib.Protocol.RPC;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game Script
/// 
/// DungeonPreviewPanel Script, used for displaying the detail in the preview panel
/// when you tap over the entity
/// </summary>
public class DungeonPreviewPanel : GenericEntityPreviewPanel
{
    public MenuDungeonController DungeonController;
    public UIRemoteImage UIRemoteImage;

    public Button EnterButton;

    public override bool IsTakePhotoAvaible()
    {
        return true;
    }

    protected override void ClearUI()
    {
        UIName.text = string.Empty;
        UIDescriptions.text = string.Empty;
        Buttons.gameObject.SetActive(false);
    }

    public override void Enter()
    {
        base.Enter();

        DungeonController.InstanceCode = System.DateTime.Now.Ticks;

        DungeonController.EntityType = EntityType;
        DungeonController.EntityId = EntityId;
        DungeonController.Open();

    }

    public override void EnterWithState(CurrentBuildingDefinition state)
    {
        base.EnterWithState(state);

        DungeonController.InstanceCode = state.IC; 

        DungeonController.EntityType = EntityType;
        DungeonController.EntityId = EntityId;
        DungeonController.Open();
    }

    internal override void SetupUI()
    {
        UIName.text = LastResponse.Data.Name;
        UIDescriptions.text = LastResponse.Data.Description;
        UIRemoteImage.enabled = true;
        UIRemoteImage.SetImage(ProcessPictureUrl(LastResponse.Data.Picture));

        UIName.color = GetColorFromHex(LastResponse.Data.HexName);
        UIDescriptions.color = GetColorFromHex(LastResponse.Data.HexDescription);

        // Default when no payload is sent: entering is allowed.
        var Dict = new Dictionary<string, string>
        {
            { "enter", "true" }
        };

        if (!string.IsNullOrEmpty(LastResponse.Data.JSONPayload))
            Dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(LastResponse.Data.JSONPayload);

        // A missing "enter" key counts as true, and "false" disables the button; bool.Parse throws
        // on any value it does not accept.
        bool Enter = bool.Parse(Dict.ContainsKey("enter") ? Dict["enter"] : "true");
        EnterButton.interactable = Enter;
    }
}
