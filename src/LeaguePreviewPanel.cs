/*
 * Shows a league entity and passes the player on to a league-rooms menu and a hall-of-fame menu.
 * Enter makes a new InstanceCode from the current ticks, configures both controllers for room 1
 * and opens the hall of fame. EnterWithState resumes a saved visit: it reads the current room from
 * the saved state and calls Enter. It then replaces the instance code with the saved IC and opens
 * the league menu for a room above 0, or the hall of fame otherwise.
 */
using System;
using Newtonsoft.Json;
using UnityEngine.UI;

public class LeaguePreviewPanel : GenericEntityPreviewPanel
{
    public UIRemoteImage UIRemoteImage;

    public MenuLeagueController LeagueController;
    public MenuHallOfFameController HallOfFameController;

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

        // Local clock ticks, in 100-nanosecond units, give each fresh entry its own code.
        this.InstanceCode = System.DateTime.Now.Ticks;

        LeagueController.EntityType = "League";
        LeagueController.EntityId = this.EntityId;
        LeagueController.CurrentRoom = 1;
        LeagueController.InstanceCode = this.InstanceCode;

        HallOfFameController.EntityType = "League";
        HallOfFameController.EntityId = this.EntityId;

        HallOfFameController.Open();
    }

    public override void EnterWithState(BattleLib.Core.CurrentBuildingDefinition state)
    {
        base.EnterWithState(state);

        long CurrentRoom = 1;
        // The saved state is read as text. A JSON array takes its second element, so "[3,5]" gives
        // room 5, and a plain number like "4" gives 4. Empty text gives -1, and any parse error is
        // logged with the room left at 1.
        try
        {
            if (state.State.ToString().Contains("["))
            {
                var array = JsonConvert.DeserializeObject<long[]>(state.State.ToString());
                CurrentRoom = array[1];
            }
            else if (!string.IsNullOrEmpty(state.State.ToString()))
            {
                CurrentRoom = int.Parse(state.State.ToString());
            }
            else {
                CurrentRoom = -1;
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError(ex);
        }

        // Enter runs first, so its new tick code and room 1 are then overwritten by the saved
        // values below.
        Enter();

        // A long's text is never empty, so Room always equals CurrentRoom.
        var Room = (CurrentRoom.ToString() != string.Empty) ? long.Parse(CurrentRoom.ToString()) : 1;

        this.InstanceCode = state.IC;

        LeagueController.EntityType = "League";
        LeagueController.EntityId = this.EntityId;
        LeagueController.InstanceCode = this.InstanceCode;
        // Room 0 is shown as room 1, while a negative room is passed through as it is.
        LeagueController.CurrentRoom = (Room == 0) ? 1: (int)Room;

        HallOfFameController.EntityType = "League";
        HallOfFameController.EntityId = this.EntityId;

        HallOfFameController.Open();
        // For example, empty state gives -1 and only the hall of fame opens, while "[1,2]" gives
        // room 2 and the league menu opens.
        if (Room > 0)
        {
            LeagueController.Open();
        }
        else {
            HallOfFameController.Open();
        }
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
