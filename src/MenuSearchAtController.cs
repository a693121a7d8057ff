/*
 * Asks the server for places within DistanceInMeters of the player, optionally filtered, and lists
 * them grouped by base type. Choosing a place asks for confirmation and then spends a flight.
 * UpdateData fills LastServerResponse, and UpdateUI, OnSelectItem and the fly coroutine all read
 * it, including its flight count. UpdateUI pushes that count to the game view and closes the menu
 * with a message when no flights are left or no places were found. A confirmed flight calls
 * TryFly, lowers the cached count on success, closes the menu and opens the preview for the chosen
 * place.
 */
using BattleLib.Protocol.World;
using BattleClient.Remote;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu controller.
/// Handle menus for the game.
/// </summary>
public class MenuSearchAtController : BasicController
{
    /// <summary>
    /// A comma-separated list; when it is null or empty, the request carries no filters at all.
    /// </summary>
    public string Filters;
    /// <summary>
    /// UpdateData replaces this with a new holder, and SetDataForUI writes into the existing one,
    /// so SetDataForUI needs an earlier UpdateData.
    /// </summary>
    private ServerResponseHolder<FlyPlacesResponse> LastServerResponse;
    public Transform Container;
    public Transform ListItemPrefab;
    public Transform ListGroupPrefab;
    public MenuEntityPreview EntityPreviewer;

    public float DistanceInMeters = 3000f;

    #region IMenuController implementation

    /// <summary>
    /// Sets the data for UI.
    /// </summary>
    /// <param name="data">Data.</param>
    public override void SetDataForUI(string data)
    {
        // Cleared before redrawing because UpdateUI only appends rows.
        LastServerResponse.Data = JsonConvert.DeserializeObject<FlyPlacesResponse>(data);
        ClearUI();
        StartCoroutine(UpdateUI());
    }

    /// <summary>
    /// Sets the filter.
    /// </summary>
    /// <param name="FilterString">Filter string.</param>
    public void SetFilterString(string FilterString)
    {
        Filters = FilterString;
    }

    /// <summary>
    /// Updates the data.
    /// </summary>
    /// <returns>The data.</returns>
    protected override IEnumerator UpdateData()
    {
        SetMessage("Attendere, sto volando in alto!");
        LoadingPanel.SetVisible(true);

        var response = new ServerResponseHolder<FlyPlacesResponse>();
        // For example, "shop,gym" becomes "shop,gym," and splits to ["shop","gym"]; with empty
        // entries removed, the added comma changes nothing, and a string of only commas gives an
        // empty array rather than null.
        yield return ServerScript.Server.SearchAt(
            new SearchAtRequest()
            {
                Position = new PositionUpdate() { Lat = ServerScript.Identity.Latitudine, Lng = ServerScript.Identity.Longitude },
                Distance = DistanceInMeters,
                Filters = String.IsNullOrEmpty(Filters) ? null : (Filters + ",").Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries)
            }, response);
        // Assigned only after the request completes, so the earlier response stays readable while
        // waiting.
        LastServerResponse = response;
    }

    protected IEnumerator TryFlyCorotuine(ZoneInformation.ZoneStubEntity Item)
    {
        SetMessage("Sto volando verso " + Item.Stub.Name);
        LoadingPanel.SetVisible(true);
        var response = new ServerResponseHolder<FlyPlacesResponse>();
        yield return ServerScript.Server.TryFly(response);
        if (response == null || response.IsError())
        {
            SetMessage("Si è verificato un errore");
            yield return new WaitForSeconds(4);
            LoadingPanel.SetVisible(false);
            MenuToggler.SetVisible(false);
            yield break;
        }
        // The fly reply's count decides whether the flight went through; the cached search count
        // is then lowered and pushed to the game view, so 3 becomes 2.
        if (response.Data.AvaibleFlights > 0)
        {
            LastServerResponse.Data.AvaibleFlights--;
            GameViewUpdater.PushAction((p) => p.SetFlight(LastServerResponse.Data.AvaibleFlights));
            MenuToggler.Hide();
            // The preview opens only after this menu is hidden, for the flown-to entity's type and
            // Id.
            EntityPreviewer.OpenForEntity(Item.Stub.BaseType, Item.Stub.Id, false);
        }
        else
        {
            SetMessage("Non puoi volare adesso, riprova domani!");
            yield return new WaitForSeconds(4);
            MenuToggler.SetVisible(false);
        }
        LoadingPanel.SetVisible(false);
    }

    public void OnSelectItem(Transform obj, ZoneInformation.ZoneStubEntity Item)
    {
        // Shows flights left after this one: with 3 available it reads "2 voli"; with 2 it reads
        // "1 volo".
        QuestionController.Set($"Vuoi volare verso {Item.Stub.Name}? Avrai a disposizione ancora {this.LastServerResponse.Data.AvaibleFlights-1} vol{(this.LastServerResponse.Data.AvaibleFlights - 1 != 1 ? "i" : "o")}", "Sicuro", new[] { "Sì", "No" }, delegate (string c)
        {
            // Any answer other than "No" starts the flight.
            if (c != "No")
            {
                StartCoroutine(TryFlyCorotuine(Item));
            }
        });
        QuestionController.Show();
    }

    /// <summary>
    /// Updates the UI.
    /// Goal: Update all UI and put it on the menu.
    /// </summary>
    /// <returns>Loop value</returns>
    protected override IEnumerator UpdateUI()
    {
        if (LastServerResponse == null || LastServerResponse.IsError())
        {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4);
            MenuToggler.SetVisible(false);
            yield break;
        }
        // The count is pushed even when it is zero, before the zero check closes the menu.
        GameViewUpdater.PushAction((p) => p.SetFlight(LastServerResponse.Data.AvaibleFlights));

        if (LastServerResponse.Data.AvaibleFlights == 0)
        {
            SetMessage("Non hai più voli disponibili.");
            yield return new WaitForSeconds(4);
            MenuToggler.SetVisible(false);
            yield break;
        }

        if (LastServerResponse.Data.Entities.Count == 0)
        {
            SetMessage("Non vedo edifici del genere nelle vicinanze!");
            yield return new WaitForSeconds(4);
            MenuToggler.SetVisible(false);
            yield break;
        }
        // Sorting by BaseType puts each type's places next to each other, so a header row is added
        // whenever the type changes; the first place gets one unless its BaseType is empty.
        string lastGroup = string.Empty;
        var containerRect = Container.GetComponent<RectTransform>();
        foreach (var Item in this.LastServerResponse.Data.Entities.OrderBy(x => x.Stub.BaseType))
        {
            if (lastGroup != Item.Stub.BaseType)
            {
                lastGroup = Item.Stub.BaseType;
                var o = Instantiate(ListGroupPrefab, this.Container.position, Quaternion.identity, this.Container);
                o.GetComponentInChildren<Text>().text = UIFlyMenuRow.Describe(Item.Stub.BaseType);
            }
            var obj = Instantiate(ListItemPrefab, this.Container.position, Quaternion.identity, this.Container);
            // Places without Information show their base type as the description, in white "#FFF".
            obj.GetComponent<UIFlyMenuRow>().SetRaw(Item.Stub.OverworldSprite, Item.Stub.Name, Item.Information == null ? Item.Stub.BaseType : Item.Information.Description, Item.Information == null ? "#FFF" : Item.Information.HexDescription);
            obj.GetComponent<Button>().onClick.AddListener(delegate
            {
                this.OnSelectItem(obj, Item);
            });
        }
        LoadingPanel.SetVisible(false);
    }

    /// <summary>
    /// Clears the UI.
    /// Goal: Clear all UI before updating it.
    /// </summary>
    protected override void ClearUI()
    {
        // Detaching first makes childCount fall at once, since Destroy waits until the end of the
        // frame.
        while (this.Container.childCount > 0)
        {
            Transform obj = this.Container.GetChild(0);
            obj.SetParent(null);
            Destroy(obj.gameObject);
        }
    }

    #endregion
}
