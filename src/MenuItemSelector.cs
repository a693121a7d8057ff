/*
 * Lists the bag's items as buttons and passes the chosen one to a callback. UpdateData fetches the
 * bag into LastServerResponse, UpdateUI builds one button for each item, and ClearUI destroys
 * them. Open clears the callback, so picking an item only hides the menu; OpenForSelection stores
 * one first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol.Game;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuItemSelector : BasicController
{
    ServerResponseHolder<BagStateResponse> LastServerResponse;
    public Transform Container;
    public Transform ListItemPrefab;
    Action<Item> OpenForSelectionCallback;

    /// <summary>
    /// Resets the callback so a plain open never reports to a caller left over from an earlier
    /// OpenForSelection.
    /// </summary>
    public override void Open()
    {
        this.OpenForSelectionCallback = null;
        base.Open();
    }

    public override void SetDataForUI(string data)
    {
        this.LastServerResponse.Data = JsonConvert.DeserializeObject<BagStateResponse>(data);
        StartCoroutine(this.UpdateUI());
    }

    public void OpenForSelection(Action<Item> cb)
    {
        this.OpenForSelectionCallback = cb;
        base.Open();
    }

    protected override IEnumerator UpdateData()
    {
        LoadingPanel.SetVisible(true);
        ServerResponseHolder<BagStateResponse> response = new ServerResponseHolder<BagStateResponse>();
        yield return ServerScript.Server.GetBag(ServerScript.Identity.Id, response);
        this.LastServerResponse = response;
    }

    /// <summary>
    /// Reports null to the callback, meaning no item was chosen.
    /// </summary>
    public void SelectNone()
    {
        this.OnSelectItem(null);
    }

    public void OnSelectItem(Item Item)
    {
        SystemAudio.Instance.PlayCursor();
        MenuToggler.Hide();
        if (this.OpenForSelectionCallback != null) {
            this.OpenForSelectionCallback(Item);
        }
    }

    protected override IEnumerator UpdateUI()
    {
        // On a missing or failed response it shows the error for four seconds and then closes the
        // menu, without building any buttons.
        if (LastServerResponse == null || LastServerResponse.IsError()) {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4f);
            MenuToggler.SetVisible(false);
            yield break;
        }
        foreach (var i in LastServerResponse.Data.Items) {
            var instance = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, Container);
            instance.GetComponent<UIItemButton>().Set(i.Name, i.MaxQuantity, i.Icon);
            // Each button's listener captures its own item, so a click reports that item.
            instance.GetComponent<Button>().onClick.AddListener(() => {
                this.OnSelectItem(i);
            });
        }
        LoadingPanel.SetVisible(false);
    }



    protected override void ClearUI()
    {
        // Each child is detached before Destroy because Unity destroys objects only at the end of
        // the frame. Without SetParent(null), childCount would never drop and the loop would not
        // end.
        while (Container.childCount > 0) {
            var child = Container.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }

}
