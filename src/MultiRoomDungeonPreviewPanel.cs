/*
 * Shows a multi-room dungeon entity and passes the player on to the dungeon menu. Enter keeps the
 * controller's InstanceCode when it is already non-zero and otherwise makes one from the current
 * ticks, while EnterWithState uses the saved IC instead. Both pass on EntityType and EntityId and
 * open the controller. SetupUI fills the texts, image and colours and enables EnterButton
 * according to the "enter" key in JSONPayload.
 */
using System;
using Newtonsoft.Json;
using UnityEngine.UI;

public class MultiRoomDungeonPreviewPanel : GenericEntityPreviewPanel
{
    public MenuMultiRoomDungeon MultiRoomDungeonController;
    
    public UIRemoteImage UIRemoteImage;

    public Button EnterButton;
    
    public override bool IsTakePhotoAvaible()
    {
        return true;
    }
    
    /// <summary>
    /// Leaves the image and EnterButton as they are, since SetupUI sets both again.
    /// </summary>
    protected override void ClearUI()
    {
        UIName.text = string.Empty;
        UIDescriptions.text = string.Empty;

        Buttons.gameObject.SetActive(false);
    }

    public override void Enter()
    {
        base.Enter();
        // Zero means no instance yet, so a non-zero code is reused across later entries instead of
        // being replaced.
        if (MultiRoomDungeonController.InstanceCode == 0) {
            MultiRoomDungeonController.InstanceCode = DateTime.Now.Ticks;
        }
        MultiRoomDungeonController.EntityType = EntityType;
        MultiRoomDungeonController.EntityId = EntityId;
        MultiRoomDungeonController.Open();
    }

    public override void EnterWithState(BattleLib.Core.CurrentBuildingDefinition state)
    {
        base.EnterWithState(state);
        // The saved IC always replaces any code the controller already had.
        MultiRoomDungeonController.InstanceCode = state.IC;

        MultiRoomDungeonController.EntityType = EntityType;
        MultiRoomDungeonController.EntityId = EntityId;
        MultiRoomDungeonController.Open();
    }

    internal override void SetupUI()
    {
        UIName.text = LastResponse.Data.Name;
        UIDescriptions.text = LastResponse.Data.Description;
        
        UIRemoteImage.enabled = true;
        UIRemoteImage.SetImage(ProcessPictureUrl(LastResponse.Data.Picture));

        UIName.color = GetColorFromHex(LastResponse.Data.HexName);
        UIDescriptions.color = GetColorFromHex(LastResponse.Data.HexDescription);

        // With an empty payload, entering is allowed.
        var d = new System.Collections.Generic.Dictionary<string, string>() {
            {"enter", "true" }
        };
        if (!string.IsNullOrEmpty(LastResponse.Data.JSONPayload)) d = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(LastResponse.Data.JSONPayload);
        // A missing "enter" key counts as "true", while {"enter":"False"} disables the button,
        // because bool.Parse ignores letter case; any other value makes it throw.
        var enter = bool.Parse(d.ContainsKey("enter") ? d["enter"]: "true");
        EnterButton.interactable = enter;
    }
}
