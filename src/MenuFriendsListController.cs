/*
 * Loads the friend list named by FriendListName into a shared response holder and builds one
 * clickable row per friend. After the first successful draw it polls every 15 seconds, redrawing
 * only when a poll succeeds with an OK response. The isPolling flag ties the pieces together:
 * UpdateUI starts the poll only while it is false, the poll sets it true, and ForceUpdate and
 * OnDisable set it false to end polling. A click on a row opens the friend's actions panel.
 */
using BattleLib.Protocol.Friends;
using BattleClient.Remote;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class MenuFriendsListController : BasicController {
    public string FriendListName = "general";
    public Transform Container;
    public Transform ListItemPrefab;
    public UIFriendsAction MenuFriendActions;
    /// <summary>
    /// Shared by the first load, SetDataForUI, ForceUpdate and the poll; UpdateUI always draws from
    /// it.
    /// </summary>
    protected ServerResponseHolder<FriendsResponse> LastServerResponse = new ServerResponseHolder<FriendsResponse>();
    bool isPolling = false;

    /// <summary>
    /// Draws the given JSON on top of whatever rows already exist, since ClearUI is not called
    /// here.
    /// </summary>
    public override void SetDataForUI(string data)
    {
        this.LastServerResponse.Data = JsonConvert.DeserializeObject<FriendsResponse>(data);
        this.StartCoroutine(UpdateUI());
    }

    protected override IEnumerator UpdateData()
    {
        LoadingPanel.SetVisible(true);
        yield return ServerScript.Server.GetFriendsList(this.FriendListName, LastServerResponse);
    }

    protected IEnumerator BackgroundRefresh()
    {
        yield return ServerScript.Server.GetFriendsList(this.FriendListName, LastServerResponse);
        ClearUI();
        yield return UpdateUI();
    }

    /// <summary>
    /// The poll, started by name, is stopped by name here.
    /// </summary>
    public void ForceUpdate()
    {
        // Clearing the flag lets UpdateUI, once the refresh finishes, start a fresh poll. Because
        // the poll was started by name, stopping it by name works here.
        LoadingPanel.SetVisible(true);
        isPolling = false;
        StartCoroutine(BackgroundRefresh());
        this.StopCoroutine("ContinousPollingCoroutine");
    }

    public void OnSelectItem(FriendsResponse.Friend Item)
    {
        if(MenuFriendActions != null)
        {
            SystemAudio.Instance.PlayCursor();
            this.MenuFriendActions.OpenFriend(Item.Id, Item.Name,Item.ChatSession);
        }
    }

    /// <summary>
    /// On an error or a non-OK response, shows a message for 4 seconds and then hides the menu.
    /// Callers clear old rows first, because this method only appends.
    /// </summary>
    protected override IEnumerator UpdateUI()
    {
        if (LastServerResponse == null || LastServerResponse.IsError())
        {
            base.SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4f);
            MenuToggler.SetVisible(false);
            yield break;
        }

        if (LastServerResponse.Data.Response != FriendsResponse.ResponseEnum.OK)
        {
            base.SetMessage(LastServerResponse.Data.Message);
            yield return new WaitForSeconds(4f);
            MenuToggler.SetVisible(false);
            yield break;
        }
        foreach (var Item in LastServerResponse.Data.Friends)
        {
            Transform obj = Instantiate(ListItemPrefab, Container.position,Quaternion.identity, Container);
            obj.GetComponent<UIFriendElement>().SetElement(Item);

            // Each iteration captures its own Item, so every row's button selects its own friend.
            obj.GetComponent<Button>().onClick.AddListener(() =>
            {
                OnSelectItem(Item);
            });
        }
        // When UpdateUI runs inside the poll, isPolling is already true, so no second poll starts.
        if (!isPolling)
        {
            StartCoroutine("ContinousPollingCoroutine");
        }
        LoadingPanel.SetVisible(false);

    }

    protected override void ClearUI()
    {
        // Each child is detached before Destroy because Unity destroys objects only at the end of
        // the frame. Without the detach, childCount would never drop and the loop would not end.
        while (Container.childCount > 0)
        {
            var child = Container.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }

    IEnumerator ContinousPollingCoroutine()
    {
        if (this.isPolling) yield break;
        this.isPolling = true;
        while (this.isPolling)
        {
            // Each poll uses a new holder, so a failed or non-OK poll leaves the rows and
            // LastServerResponse untouched. Setting isPolling false ends the loop only at its next
            // check, after the current wait and fetch.
            yield return new WaitForSeconds(15);
            ServerResponseHolder<FriendsResponse> response = new ServerResponseHolder<FriendsResponse>();
            yield return ServerScript.Server.GetFriendsList(this.FriendListName, response);
            if (response != null && response.IsError())
            {
                continue;
            }

            if (response.Data.Response != FriendsResponse.ResponseEnum.OK)
            {
                continue;
            }
            LastServerResponse.Data = response.Data;
            ClearUI();
            yield return UpdateUI();

        }
    }

    internal override void OnDisable()
    {
        base.OnDisable();
        // Stops polling on disable; a later draw can start it again.
        this.isPolling = false;
    }
}
