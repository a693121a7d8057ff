/*
 * Preview panel for a gym. It draws the reply with a remote picture and, on entering, passes the
 * entity id to the gym menu controller and opens it. Entering from a saved building state first
 * decodes the requested level from that state.
 */
using BattleLib.Core;
using BattleLib.Protocol.RPC;
using System;
using UnityEngine;
using UnityEngine.UI;
using BattleClient.Remote;
using Newtonsoft.Json;
/// <summary>
/// Game Script
/// 
/// GymPreviewPanel Script, used for displaying the detail in the preview panel
/// when you tap over the entity
/// </summary>
public class GymPreviewPanel : GenericEntityPreviewPanel
{
    public MenuGymController GymController;

    public override bool IsTakePhotoAvaible()
    {
        return true;
    }

    public UIRemoteImage UIRemoteImage;

    protected override void ClearUI()
    {
        UIName.text = string.Empty;
        UIDescriptions.text = string.Empty;
        Buttons.gameObject.SetActive(false);
    }

    public override void Enter()
    {
        base.Enter();

        GymController.EntityId = EntityId;

        GymController.Open();
    }

    public override void EnterWithState(CurrentBuildingDefinition state)
    {
        // State may be a JSON array whose first number is used, so [3,0] gives level 3; a plain
        // number such as 2 gives 2, and an empty state gives -1.
        if (state.State.ToString().Contains("["))
        {
            // array
            var p = JsonConvert.DeserializeObject<long[]>(state.State.ToString());
            GymController.RequestLevel = (int)p[0];
        }
        else if (!string.IsNullOrEmpty(string.Empty + state.State))
            GymController.RequestLevel = int.Parse(state.State.ToString());
        else
            GymController.RequestLevel = -1;

        // Enter plays the cursor sound and opens the controller with the level already set.
        Enter();
    }

    internal override void SetupUI()
    {
        UIName.text = LastResponse.Data.Name;
        UIDescriptions.text = LastResponse.Data.Description;
        UIRemoteImage.enabled = true;
        UIRemoteImage.SetImage(ProcessPictureUrl(LastResponse.Data.Picture));

        UIName.color = GetColorFromHex(LastResponse.Data.HexName);
        UIDescriptions.color = GetColorFromHex(LastResponse.Data.HexDescription);
    }

}
