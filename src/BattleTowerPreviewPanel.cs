/*
 * Preview panel for a battle tower entity. It shows the name, description and a remote picture
 * from the server reply, then hands the entity over to the battle tower menu controller when the
 * player enters. A fresh entry stamps a new instance code from the current clock ticks, while an
 * entry with a saved building state takes that state's code instead.
 */
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol.RPC;
using System;
using UnityEngine;

/// <summary>
/// Game Script
/// 
/// BattleTower Script, used for displaying the detail in the preview panel
/// when you tap over the entity
/// </summary>
public class BattleTowerPreviewPanel : GenericEntityPreviewPanel
{
    public UIRemoteImage UIRemoteImage;

    public MenuBattleTowerController BattleTowerController;

    public long InstanceCode { get; set; }

    public override bool IsTakePhotoAvaible()
    {
        return true;
    }

    protected override void ClearUI()
    {
        UIName.text = string.Empty;
        UIDescriptions.text = string.Empty;
        UIRemoteImage.enabled = false;
        Buttons.gameObject.SetActive(false);
    }

    public override void Enter()
    {
        base.Enter();

        // Clock ticks give a different code on each fresh entry.
        InstanceCode = DateTime.Now.Ticks;

        BattleTowerController.EntityType = "BattleTower";
        BattleTowerController.EntityId = EntityId;
        BattleTowerController.Open();
    }

    public override void EnterWithState(CurrentBuildingDefinition state)
    {
        base.EnterWithState(state);


        Enter();

        // Set after Enter() so that the state's code replaces the one Enter just stamped.
        InstanceCode = state.IC;

        BattleTowerController.EntityType = "BattleTower";
        BattleTowerController.EntityId = EntityId;
        BattleTowerController.Open();


    }

    internal override void SetupUI()
    {
        UIName.text = LastResponse.Data.Name;
        UIDescriptions.text = LastResponse.Data.Description;
        UIRemoteImage.enabled = true;
        // ProcessPictureUrl turns the picture field into a full address, a local artwork path or
        // the entity photo address.
        UIRemoteImage.SetImage(ProcessPictureUrl(LastResponse.Data.Picture));

        UIName.color = GetColorFromHex(LastResponse.Data.HexName);
        UIDescriptions.color = GetColorFromHex(LastResponse.Data.HexDescription);


    }


}
