using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol.Game;
using BattleLib.Protocol.Invite;
using BattleLib.Protocol.RPC;
using BattleLib.Protocol.World;
using Mapbox.Unity.Map;
using Mapbox.Utils;
using UnityEngine;

/// <summary>
/// The map's view of the world: one marker per entity around the player, kept up by a periodic
/// game-state poll and by the real-time channel. Work pushed from any thread with PushAction runs
/// here, on the main thread, in the order it came.
/// </summary>
public class GameViewUpdater : MonoBehaviour
{
    [Serializable]
    public class MarkerPrefab
    {
        /// <summary>
        /// The entity type the prefab shows; an empty one shows every other type.
        /// </summary>
        public string BaseType;
        public EntityMarker Prefab;
    }

    private static readonly ConcurrentQueue<Action<GameViewUpdater>> actions = new ConcurrentQueue<Action<GameViewUpdater>>();

    public AbstractMap Map;
    public int MapZoom = 16;
    public Transform Markers;
    public List<MarkerPrefab> MarkerPrefabs;
    public GameObject NotCovered;
    public float PollInterval = 20f;

    public RTEClientComponent RTE;
    public TopBarController TopBar;
    public MenuEntityPreview EntityPreview;
    public MenuTerritoryInformation TerritoryInformation;
    public UITerritoryPreview TerritoryPreview;
    public UINotifiesBadge NotifiesBadge;
    public FlashBadgesController FlashBadges;
    public BattleInvite1VS1Preview BattleInvitePreview;
    public TradeMonsterInvitePreview TradePreview;
    public InviteChangeNameController ChangeNamePreview;

    private readonly Dictionary<string, EntityMarker> markers = new Dictionary<string, EntityMarker>();
    private int zoneMagicNumber;
    private long lastBuildingCode;

    public static void PushAction(Action<GameViewUpdater> action)
    {
        actions.Enqueue(action);
    }

    /// <summary>
    /// No location service is read: the map starts at the signed-in trainer's position.
    /// </summary>
    private void Start()
    {
        if (ServerScript.Identity == null)
        {
            return;
        }
        Map.Initialize(new Vector2d(ServerScript.Identity.Latitudine, ServerScript.Identity.Longitude), MapZoom);
        Debug.Log("Mappa centrata su " + ServerScript.Identity.Latitudine + ", " + ServerScript.Identity.Longitude);
        RTE.OnConnectionEvent += (state) =>
        {
            TopBar.RTEStatus.ConnectionValue = RTE.CurrentState;
            if (state == BattleLib.Remote.RTEClient.ConnectionEventEnum.MessageReceived)
            {
                TopBar.RTEStatus.LastInc = DateTime.Now.TimeOfDay;
            }
        };
    }

    /// <summary>
    /// Also runs when the map shows again after a battle, which closed the channel.
    /// </summary>
    private void OnEnable()
    {
        if (ServerScript.Identity == null)
        {
            return;
        }
        RTE.ApiHost = ServerScript.Server.GetServerAddress();
        RTE.Reconnect();
        StartCoroutine(PollLoop());
    }

    private void Update()
    {
        Action<GameViewUpdater> action;
        while (actions.TryDequeue(out action))
        {
            action(this);
        }
    }

    private IEnumerator PollLoop()
    {
        while (true)
        {
            yield return Poll();
            yield return new WaitForSeconds(PollInterval);
        }
    }

    public void ForceViewUpdate()
    {
        StartCoroutine(Poll());
    }

    private IEnumerator Poll()
    {
        var request = new GameStateViewRequest
        {
            Position = new PositionUpdate { Lat = ServerScript.Identity.Latitudine, Lng = ServerScript.Identity.Longitude },
            PrefretchDetails = PlayerPrefs.GetInt("PrefretchDetails", 0) == 1,
            ZoneMagicNumber = zoneMagicNumber
        };
        var response = new ServerResponseHolder<GameStateViewResponse>();
        yield return ServerScript.Server.GetGameStateView(request, response);
        if (response.IsError())
        {
            yield break;
        }

        GameStateViewResponse view = response.Data;
        ServerScript.Identity.Level = view.Level;
        if (view.Zone != null)
        {
            zoneMagicNumber = view.Zone.MagicNumber;
            foreach (ZoneInformation.ZoneStubEntity e in view.Zone.Elements ?? new List<ZoneInformation.ZoneStubEntity>())
            {
                UpdateEntity(e);
            }
            SetTerritory(view.Zone.TerritoryId, view.Zone.Territory, true);
        }
        SetCovered(view.Covered);
        if (view.Tags != null)
        {
            foreach (GameTagsReceiver receiver in FindObjectsOfType<GameTagsReceiver>())
            {
                receiver.SetTags(view.Tags);
            }
        }
        SetFlight(view.Flight);
        if (!string.IsNullOrEmpty(view.BattleId))
        {
            Globals.SetBattleId(view.BattleId);
        }
        CheckIsInBattle();
        if (view.PendingRequests != null)
        {
            NotifiesBadge.Set(view.PendingRequests);
        }
        foreach (InviteGroup invite in view.InviteToHandles ?? new List<InviteGroup>())
        {
            HandleInvite(invite);
        }
        // A building session is resumed once, not again at every poll.
        if (view.CurrentBuilding != null && view.CurrentBuilding.IC != lastBuildingCode)
        {
            lastBuildingCode = view.CurrentBuilding.IC;
            EntityPreview.OpenForEntity(view.CurrentBuilding.TP, view.CurrentBuilding.Id, false);
            EntityPreview.EnterWithState(view.CurrentBuilding);
        }
    }

    /// <summary>
    /// Makes or moves the marker of the entity; the marker's prefab is picked by its type.
    /// </summary>
    public void UpdateEntity(ZoneInformation.ZoneStubEntity ze)
    {
        if (ze == null || ze.Stub == null)
        {
            return;
        }
        EntityMarker marker;
        if (!markers.TryGetValue(ze.Stub.Id, out marker) || marker == null)
        {
            MarkerPrefab prefab = MarkerPrefabs.FirstOrDefault(p => p.BaseType == ze.Stub.BaseType)
                ?? MarkerPrefabs.First(p => string.IsNullOrEmpty(p.BaseType));
            marker = Instantiate(prefab.Prefab, Markers);
            marker.name = ze.Stub.Id;
            markers[ze.Stub.Id] = marker;
        }
        marker.SetEntity(ze.Stub, ze.Information, ze.OnlineTill);
    }

    public void RemoveEntity(string id)
    {
        EntityMarker marker;
        if (markers.TryGetValue(id, out marker))
        {
            markers.Remove(id);
            if (marker != null)
            {
                marker.LeaveMap();
            }
        }
    }

    public void SetCovered(bool covered)
    {
        NotCovered.SetActive(!covered);
    }

    /// <summary>
    /// The territory the map is in: the map's preview shows it, and its information screen this one.
    /// </summary>
    public void SetTerritory(string tileId, EntityInformationResponse information, bool current)
    {
        TerritoryInformation.EntityId = tileId;
        TerritoryPreview.Set(information);
    }

    public void SetFlight(int flights)
    {
        ServerScript.Identity.AvaibleFlights = flights;
    }

    /// <summary>
    /// A pending battle starts unless a battle is already on screen.
    /// </summary>
    public void CheckIsInBattle()
    {
        string battleId;
        if (Globals.IsInBattleScene == null && Globals.HasPendingBattle(out battleId))
        {
            Globals.StartBattle(battleId);
        }
    }

    private T MyPayload<T>(InviteGroup invite)
    {
        InviteGroup.Recipient me = invite.Recipients.FirstOrDefault(x => x.ID == ServerScript.Identity.Id);
        return me == null ? default(T) : me.GetPayload<T>();
    }

    /// <summary>
    /// The line an invite shows in the pending list; empty for an invite that is not shown.
    /// </summary>
    public string DescribeInvite(InviteGroup invite)
    {
        switch (invite.Kind)
        {
            case "Friend":
                return "Richiesta di amicizia";
            case "Battle":
                return "Sfida a una lotta";
            case "Trade":
                return "Proposta di scambio";
            case "ChangeName":
                return "Dai un nome al tuo nuovo mostro";
            case "EnterInBuilding":
                var building = MyPayload<EnterInBuildingInviteData>(invite);
                return building == null ? string.Empty : building.Message;
            case "FlashMessage":
                var flash = MyPayload<FlashMessageInviteData>(invite);
                return flash == null ? string.Empty : flash.Message;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Opens the screen that answers the invite.
    /// </summary>
    public void HandleInvite(InviteGroup invite)
    {
        switch (invite.Kind)
        {
            case "Friend":
            case "Battle":
                BattleInvitePreview.Set(invite.Id);
                BattleInvitePreview.Open();
                break;
            case "Trade":
                TradePreview.Set(invite.Id);
                TradePreview.Open();
                break;
            case "ChangeName":
                ChangeNamePreview.Set(invite);
                ChangeNamePreview.Open();
                break;
            case "EnterInBuilding":
                var building = MyPayload<EnterInBuildingInviteData>(invite);
                EntityPreview.OpenForEntity(building.BuildingType, building.BuildingId, false);
                break;
            case "FlashMessage":
                var flash = MyPayload<FlashMessageInviteData>(invite);
                FlashBadges.Push(flash.Message, flash.Icon);
                break;
        }
    }
}
