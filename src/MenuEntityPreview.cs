/*
 * Previews one map entity by opening whichever of eleven panels matches a type string, then
 * forwarding photo and enter requests to that panel. Both OpenForEntity overloads record a type,
 * an id and optional details, hide every panel's toggler, set the ad panel and call Open. ClearUI
 * switches on the recorded type to open the matching panel with those values, then calls
 * UpdatePhotoButton. That shows the photo button only when the panel allows a photo, and remembers
 * the panel for StartTakePhoto. EnterWithState uses the same type switch, so it reaches a panel
 * only after an open has set TypeToOpen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuEntityPreview : BasicController {

    /// <summary>
    /// Handed to the active panel's TakePhoto when the photo button is used.
    /// </summary>
    public WebCamPhotoCamera PhotoTaker;
    public Button PhotoTakerButton;

    /// <summary>
    /// The marker whose entity is shown; set only by the marker overload of OpenForEntity.
    /// </summary>
    public EntityMarker Marker;

    /// <summary>
    /// Key for the switches in ClearUI, UpdatePhotoButton and EnterWithState; a value with no case
    /// opens and enters nothing.
    /// </summary>
    private String TypeToOpen;
    private String IdToOpen;
    /// <summary>
    /// Details already held by the marker, passed to the panel so it can use them; null when opened
    /// by type and id.
    /// </summary>
    private BattleLib.Protocol.RPC.EntityInformationResponse ProvidedDetails;

    //UI ELEMENTS
    public TrainerPreviewPanel TrainerPanel;
    public GenericEntityPreviewPanel MonsterPanel;
    public GenericEntityPreviewPanel HospitalPanel;
    public GenericEntityPreviewPanel MarketPanel;
    public GenericEntityPreviewPanel GymPanel;
    public GenericEntityPreviewPanel LeaguePanel;
    public GenericEntityPreviewPanel DungeonPanel;
    public GenericEntityPreviewPanel MultiRoomDungeonPanel;
    public GenericEntityPreviewPanel PokestopPanel;
    public GenericEntityPreviewPanel BattleTowerPanel;
    public GenericEntityPreviewPanel RaidTowerPanel;

    public UIToggler AdPanel;

    /// <summary>
    /// The panel StartTakePhoto forwards to; null when the shown panel reports no photo available.
    /// </summary>
    private GenericEntityPreviewPanel PhotoActivePanel;
    /// <summary>
    /// Incoming data is ignored; this menu gets its content only through the OpenForEntity
    /// overloads.
    /// </summary>
    public override void SetDataForUI(String data)
    {

    }

    /// <summary>
    /// Opens from a map marker: a stub entity gives its base type and id, any other entity its
    /// class name and id.
    /// </summary>
    public void OpenForEntity(EntityMarker Marker, bool shouldShowAd)
    {
        // The marker opened before no longer closes this menu.
        if (this.Marker != null)
        {
            this.Marker.OnLeaveMap -= Marker_OnLeaveMap;
        }
        this.Marker = Marker;

        if (this.Marker.Entity is BattleLib.Core.StubEntity)
        {
            // Only stub markers get the leave-map handler, so only they close this menu when they
            // leave the map.
            this.Marker.OnLeaveMap += Marker_OnLeaveMap;
            BattleLib.Core.StubEntity stub = this.Marker.Entity as BattleLib.Core.StubEntity;
            this.TypeToOpen = stub.BaseType;
            this.IdToOpen = stub.Id;
            Debug.Log("Opening STUB " + this.IdToOpen);
        }
        else
        {
            // For a non-stub entity the runtime class name becomes the key, so renaming an entity
            // class changes which case it matches in every type switch.
            this.TypeToOpen = this.Marker.Entity.GetType().Name;
            this.IdToOpen = this.Marker.Entity.Id;
            Debug.Log("Opening " + this.IdToOpen);
        }

        this.ProvidedDetails = this.Marker.LinkedDetails;
        // Every panel is hidden first so that only the one ClearUI opens for the new type stays
        // visible.
        this.MonsterPanel.MenuToggler.SetVisible(false);
        this.HospitalPanel.MenuToggler.SetVisible(false);
        this.MarketPanel.MenuToggler.SetVisible(false);
        this.GymPanel.MenuToggler.SetVisible(false);
        this.TrainerPanel.MenuToggler.SetVisible(false);
        this.DungeonPanel.MenuToggler.SetVisible(false);
        this.LeaguePanel.MenuToggler.SetVisible(false);
        this.MultiRoomDungeonPanel.MenuToggler.SetVisible(false);
        this.PokestopPanel.MenuToggler.SetVisible(false);
        this.BattleTowerPanel.MenuToggler.SetVisible(false);
        this.RaidTowerPanel.MenuToggler.SetVisible(false);

        this.AdPanel.SetVisible(shouldShowAd);

        // The type, id and details stored above must be set before this call, because ClearUI
        // reads them.
        this.Open();
    }

    private void Marker_OnLeaveMap(object sender,EventArgs e)
    {
        // Closes the preview and releases the follow camera's target when a stub's marker leaves
        // the map. Any exception from finding or clearing the camera is swallowed, so the handler
        // still unsubscribes from the sender afterwards.
        this.MenuToggler.Hide();
        try
        {
            var FC = FindObjectOfType<FollowCamera>();
            if (FC != null)
            {
                FindObjectOfType<FollowCamera>().ClearTarget();
            }
            
        }catch (Exception) { }
        (sender as EntityMarker).OnLeaveMap -= Marker_OnLeaveMap;
    }

    /// <summary>
    /// Opens by type and id alone, as the events menu does. Details are reset to null, and Marker
    /// and its leave-map subscription are left unchanged.
    /// </summary>
    public void OpenForEntity(String Type, String Id, bool shouldShowAd)
    {
        this.ProvidedDetails = null;
        this.TypeToOpen = Type;
        this.IdToOpen = Id;
        this.MonsterPanel.MenuToggler.SetVisible(false);
        this.HospitalPanel.MenuToggler.SetVisible(false);
        this.MarketPanel.MenuToggler.SetVisible(false);
        this.GymPanel.MenuToggler.SetVisible(false);
        this.TrainerPanel.MenuToggler.SetVisible(false);
        this.DungeonPanel.MenuToggler.SetVisible(false);
        this.LeaguePanel.MenuToggler.SetVisible(false);
        this.MultiRoomDungeonPanel.MenuToggler.SetVisible(false);
        this.PokestopPanel.MenuToggler.SetVisible(false);
        this.BattleTowerPanel.MenuToggler.SetVisible(false);
        this.RaidTowerPanel.MenuToggler.SetVisible(false);

        this.AdPanel.SetVisible(shouldShowAd);  

        this.Open();
    }

    protected override void ClearUI()
    {
        // The button is hidden first, so it stays hidden for a type with no case.
        this.PhotoTakerButton.gameObject.SetActive(false);
        switch (this.TypeToOpen)
        {
            case "Monster":
                this.MonsterPanel.OpenForEntity(TypeToOpen, IdToOpen, ProvidedDetails);
                break;
            case "Hospital":
                this.HospitalPanel.OpenForEntity(TypeToOpen, IdToOpen, ProvidedDetails);
                break;

            case "Market":
                this.MarketPanel.OpenForEntity(TypeToOpen, IdToOpen, ProvidedDetails);
                break;

            case "Gym":
                this.GymPanel.OpenForEntity(TypeToOpen, IdToOpen, ProvidedDetails);
                break;

            case "League":
                this.LeaguePanel.OpenForEntity(TypeToOpen, IdToOpen, ProvidedDetails);
                break;

            // Three dungeon kinds share one panel. The panel still receives the exact type string,
            // so it can tell them apart.
            case "Dungeon":
            case "CustomDungeon":
            case "RandomDungeon":
                this.DungeonPanel.OpenForEntity(TypeToOpen, IdToOpen, ProvidedDetails);
                break;
            case "MultiRoomDungeon":
                this.MultiRoomDungeonPanel.OpenForEntity(TypeToOpen, IdToOpen, ProvidedDetails);
                break;
            case "Trainer":
                this.TrainerPanel.OpenForEntity(TypeToOpen, IdToOpen, ProvidedDetails);
                break;
            case "Pokestop":
                this.PokestopPanel.OpenForEntity(TypeToOpen, IdToOpen, ProvidedDetails);
                break;
            case "BattleTower":
                this.BattleTowerPanel.OpenForEntity(TypeToOpen, IdToOpen, ProvidedDetails);
                break;

            case "RaidTower":
                this.RaidTowerPanel.OpenForEntity(TypeToOpen, IdToOpen, ProvidedDetails);
                break;
        }
        // Runs after the panel has opened, so the panel's photo availability reflects the entity
        // just loaded.
        this.UpdatePhotoButton();
    }

    /// <summary>
    /// Mirrors the type switch in ClearUI. For example, "RandomDungeon" selects DungeonPanel, and
    /// the button appears only if that panel's IsTakePhotoAvaible returns true.
    /// </summary>
    private void UpdatePhotoButton()
    {
        this.PhotoTakerButton.gameObject.SetActive(false);
        switch (this.TypeToOpen)
        {
            case "Monster":
                UpdatePhotoButton(this.MonsterPanel);
                break;
            case "Hospital":
                UpdatePhotoButton(this.HospitalPanel);
                break;

            case "Market":
                UpdatePhotoButton(this.MarketPanel);
                break;

            case "Gym":
                UpdatePhotoButton(this.GymPanel);
                break;

            case "League":
                UpdatePhotoButton(this.LeaguePanel);
                break;

            case "Dungeon":
            case "CustomDungeon":
            case "RandomDungeon":
                UpdatePhotoButton(this.DungeonPanel);
                break;
            case "MultiRoomDungeon":
                UpdatePhotoButton(this.MultiRoomDungeonPanel);
                break;
            case "Pokestop":
                UpdatePhotoButton(this.PokestopPanel);
                break;
            case "BattleTower":
                UpdatePhotoButton(this.BattleTowerPanel);
                break;
            case "RaidTower":
                UpdatePhotoButton(this.RaidTowerPanel);
                break;
            case "Trainer":
                UpdatePhotoButton(this.TrainerPanel);
                break;
        }
    }

    /// <summary>
    /// Keeps the button's visibility and PhotoActivePanel in step: visible with the panel stored,
    /// or hidden with null.
    /// </summary>
    private void UpdatePhotoButton(GenericEntityPreviewPanel panel)
    {
        if (panel.IsTakePhotoAvaible() == false)
        {
            this.PhotoTakerButton.gameObject.SetActive(false);
            this.PhotoActivePanel = null;
        }
        else
        {
            this.PhotoTakerButton.gameObject.SetActive(true);
            this.PhotoActivePanel = panel;
        }
    }

    /// <summary>
    /// Does nothing when the shown panel offers no photo.
    /// </summary>
    public void StartTakePhoto()
    {
        if (this.PhotoActivePanel != null)
        {
            this.PhotoActivePanel.TakePhoto(this.PhotoTaker);
        }
    }

    /// <summary>
    /// Sends a building state to the panel chosen by the current type, using the same type-to-panel
    /// mapping as ClearUI. A null TypeToOpen matches no case.
    /// </summary>
    public void EnterWithState(BattleLib.Core.CurrentBuildingDefinition state)
    {
        switch (this.TypeToOpen)
        {
            case "Monster":
                this.MonsterPanel.EnterWithState(state);
                break;
            case "Hospital":
                this.HospitalPanel.EnterWithState(state);
                break;

            case "Market":
                this.MarketPanel.EnterWithState(state);
                break;

            case "Gym":
                this.GymPanel.EnterWithState(state);
                break;

            case "League":
                this.LeaguePanel.EnterWithState(state);
                break;

            case "Dungeon":
            case "CustomDungeon":
            case "RandomDungeon":
                this.DungeonPanel.EnterWithState(state);
                break;

            case "MultiRoomDungeon":
                this.MultiRoomDungeonPanel.EnterWithState(state);
                break;

            case "Pokestop":
                this.PokestopPanel.EnterWithState(state);
                break;

            case "BattleTower":
                this.BattleTowerPanel.EnterWithState(state);
                break;

            case "RaidTower":
                this.RaidTowerPanel.EnterWithState(state);
                break;

            case "Trainer":
                this.TrainerPanel.EnterWithState(state);
                break;
        }
    }

    /// <summary>
    /// Fetches and redraws nothing here; the panels load their own content when opened.
    /// </summary>
    protected override IEnumerator UpdateData()
    {
        yield break;
    }

    protected override IEnumerator UpdateUI()
    {
        yield break;
    }
}
