/*
 * Fetches the list of game events and shows them under two headers: events starting on today's UTC
 * date, then events on later dates, each sorted by start time. An empty section gets a white "no
 * events" line, while an error or an empty list shows a message for 4 seconds and then hides the
 * menu. A click on a row opens an entity preview, but only for a running event whose action is
 * OpenEntity.
 */
using BattleClient.Remote;
using BattleLib.Core.Events;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MenuGameEventsController:BasicController
{
    ServerResponseHolder<List<GameEvent>> LastServerResponse;
    public Transform Container;
    public Transform ListItemPrefab;
    public Transform HeaderItemPrefab;

    public override void SetDataForUI(string data)
    {
        this.LastServerResponse.Data = JsonConvert.DeserializeObject<List<GameEvent>>(data);
        this.StartCoroutine(UpdateUI());
    }

    /// <summary>
    /// The result is stored only after the request completes, so UpdateUI never sees a half-filled
    /// holder.
    /// </summary>
    protected override IEnumerator UpdateData()
    {
        this.SetMessage("Attendere, sto caricando gli eventi ...");
        LoadingPanel.SetVisible(true);
        ServerResponseHolder<List<GameEvent>> response = new ServerResponseHolder<List<GameEvent>>();
        yield return ServerScript.Server.GetGameEvents(response);
        this.LastServerResponse = response;
    }

	/// <summary>
	/// Ignored unless the event has started and is not finished. Only OpenEntity actions
	/// do anything.
	/// </summary>
	public void OnSelectItem(Transform obj, GameEvent Item)
    {
        if (!Item.IsStarted() || Item.IsFinished())
        {
            return;
        }

        if (Item.Action != null)
        {
            if (Item.Action.Action == GameEvent.ActionDefinition.ActionTypeEnum.OpenEntity)
            {
                // A MenuEntityPreview child of this menu is used first. Otherwise the one
                // referenced by the main camera's FollowCamera is used. The ad panel is never
                // shown from here.
                var t = this.transform.Find("MenuEntityPreview");
                if (t == null)
                {
                    Camera.main.GetComponent<FollowCamera>().EntityPreviewMenu.OpenForEntity(Item.Action.EntityType, Item.Action.Id,false);
                }
                else
                {
                    t.GetComponent<MenuEntityPreview>().OpenForEntity(Item.Action.EntityType, Item.Action.Id, false);
                }
                
            }
        }
    }

    protected override IEnumerator UpdateUI()
    {
        if (LastServerResponse == null || LastServerResponse.IsError())
        {
            base.SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4f);
            MenuToggler.SetVisible(false);
            yield break;
        }
        if (LastServerResponse.Data.Count == 0)
        {
            base.SetMessage("Non ci sono eventi in questo momento.");
            yield return new WaitForSeconds(4f);
            MenuToggler.SetVisible(false);
            yield break;
        }

        int NoItems = 0;
        PushHeader("Eventi imminenti", null);
        // Only the date part is compared. If today is day D, an event at D 18:00 goes here, one on
        // D+1 goes under the second header, and one on D-1 is in neither section.
        foreach (var Item in from x in LastServerResponse.Data where x.StartTime.Date == DateTime.UtcNow.Date  orderby x.StartTime  select x)
        {
            PushUIEvent(Item);
            NoItems += 1;
        }
        if (NoItems == 0)
        {
            PushHeader("Non ci sono eventi.", Color.white);
        }

        NoItems = 0;
        PushHeader("Prossimamente", null);
        foreach (var Item in from x in LastServerResponse.Data where x.StartTime.Date > DateTime.UtcNow.Date  orderby x.StartTime  select x)
        {
            PushUIEvent(Item);
            NoItems += 1;
        }

        if (NoItems == 0)
        {
            PushHeader("Non ci sono eventi.", Color.white);
        }

        LoadingPanel.SetVisible(false);
    }

    Transform PushUIEvent(GameEvent e)
    {
        var item = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, Container);
        item.GetComponent<UIEventsRow>().Set(e);

        item.GetComponent<Button>().onClick.AddListener(() =>
        {
            OnSelectItem(item, e);
        });

        return item;
    }
    /// <summary>
    /// A null Color keeps the prefab's text color. If the prefab has no Text child, the title is
    /// not set.
    /// </summary>
    Transform PushHeader(string Title, Color? Color)
    {
        Transform obj = Instantiate(this.HeaderItemPrefab, Container.position,Quaternion.identity, Container);
        var text = obj.GetComponentInChildren<Text>();
        if (text != null)
        {
            text.text = Title;
            if (Color != null)
            {
                text.color = Color.Value;
            }
        }
        return obj;

    }

    protected override void ClearUI()
    {
        // Each child is detached before Destroy, which Unity defers to the end of the frame.
        // Otherwise childCount would not drop and the loop would not end.
        while (Container.childCount > 0)
        {
            var child = Container.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }
}
