/*
 * Panel for a raid tower entity. Enter and EnterWithState open MenuRaidTowerController for this
 * entity id. SetupUI fills the labels and a start time from JSON payload keys. Update then runs
 * every frame and shows either a countdown or a started/finished label. StartsAt is shared by
 * ClearUI, SetupUI and Update, and its MinValue setting keeps Update from touching the start
 * label.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

using BattleClient.Remote;
using BattleLib.Protocol.Invite;
using BattleLib.Core;

using UnityEngine.UI;

public class RaidTowerPreviewPanel : GenericEntityPreviewPanel
{
    public MenuRaidTowerController RaidTowerController;

    override protected void ClearUI()
    {
        // Putting StartsAt back to MinValue stops Update from writing the start label until
        // SetupUI sets a new time.
        StartsAt = DateTime.MinValue;

        // A fully transparent colour hides whatever sprite was shown last.
        UIImage.color = new Color(0, 0, 0, 0);
        UIEnemyName.text = string.Empty;
        UIName.text = string.Empty;
        UIDescriptions.text = string.Empty;
        UIMaxPlayers.text = "???";
        UILevel.text = "???";

        Buttons.gameObject.SetActive(false);
    }

    public long InstanceCode { get; set; }

    public override void Enter()
    {
        base.Enter();

        // Set from the local clock's ticks. EnterWithState overwrites it with the state's IC after
        // calling Enter.
        InstanceCode = System.DateTime.Now.Ticks;

        RaidTowerController.EntityType = "RaidTower";
        RaidTowerController.EntityId = EntityId;
        RaidTowerController.Open();
    }

    public override void EnterWithState(CurrentBuildingDefinition state)
    {
        base.EnterWithState(state);

        // The level is parsed from the state text. A JSON array takes its second element, so
        // "[5,12]" gives 12. A plain number such as "7" gives 7, and empty text gives -1.
        long level = 1;

        try
        {
            if (state.State.ToString().Contains("["))
            { 
                var p = JsonConvert.DeserializeObject<long[]>(state.State.ToString());
                level = p[1];
            }
            else if (!string.IsNullOrEmpty("" + state.State))
            {
                level = int.Parse(state.State.ToString());
            }
            else
            {
                level = -1;
            }

            // Enter runs base.Enter, stamps InstanceCode from the clock and opens the controller.
            // Any parse failure above throws before this line, so it is skipped and only logged.
            Enter();

            long lLevel = ("" + level != string.Empty) ? long.Parse(level.ToString()) : 1;
            InstanceCode = state.IC;

            RaidTowerController.EntityType = "RaidTower";
            RaidTowerController.EntityId = EntityId;
            RaidTowerController.Open();



        }
        catch (Exception e)
        {
            Debug.LogError("RaidTowerPreviewPanel.EnterWithState = " + state);
            Debug.LogError(e);

        }
    }

    DateTime StartsAt = DateTime.MinValue;
    bool IsFinished = false;

    override internal void SetupUI()
    {
        // Every key read below must be present in the payload, or the dictionary indexer throws.
        // "startsat" holds a DateTime.ToBinary value.
        var jsonDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(LastResponse.Data.JSONPayload);

        // The join buttons depend on "canjoin" being "1". Update hides them again every frame once
        // the start time has passed.
        Buttons.gameObject.SetActive(jsonDict["canjoin"] == "1");

        StartsAt = DateTime.FromBinary(long.Parse(jsonDict["startsat"]));
        IsFinished = (jsonDict["isfinished"] == "1");

        // Loaded from local resources under Sprites/Big, using the picture name plus ".png".
        UIImage.sprite = GameResources.Load<Sprite>("Sprites/Big/" + LastResponse.Data.Picture + ".png");
        UIImage.color = Color.white;

        UIName.text = LastResponse.Data.Name;
        UIDescriptions.text = LastResponse.Data.Description;
        UIStartsAt.text = " ... ";
        UILevel.text = jsonDict["level"];
        UIEnemyName.text = jsonDict["enemyname"];

        UIMaxPlayers.text = jsonDict["joined"] + "/" + jsonDict["max"];

        UIName.color = BasicController.GetColorFromHex(LastResponse.Data.HexName);
        UIDescriptions.color = BasicController.GetColorFromHex(LastResponse.Data.HexDescription);
    }

    void Update()
    {
        if(StartsAt != DateTime.MinValue)
        {
            // Once the start time is reached the label switches to finished or started, depending
            // on "isfinished".
            if (StartsAt <= DateTime.UtcNow)
            {
                var diff = (DateTime.UtcNow - StartsAt);
                
                if(IsFinished)
                {
                    UIStartsAt.text = "Terminato";
                }
                else
                {
                    UIStartsAt.text = "Iniziato";
                }

                // After the start the join buttons are hidden every frame, whatever "canjoin"
                // said.
                Buttons.gameObject.SetActive(false);
            }
            else
            {
                var diff = (StartsAt - DateTime.UtcNow);
                // Whole days count as hours, so a start 1 day 2 hours away shows as 26:00:00.
                UIStartsAt.text = string.Format("{0:00}:{1:00}:{2:00}", (int)diff.TotalHours, diff.Minutes, diff.Seconds);
            }
        }
    }

    /// <summary>
    /// Raid towers never offer a photo.
    /// </summary>
    public override bool IsTakePhotoAvaible()
    {
        return false;
    }
}
