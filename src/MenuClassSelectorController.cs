/*
 * Lets the caller pick one trainer class from a list it supplies; nothing is fetched from the
 * server. OpenForSelection stores the list, the cancel option and the callback before opening.
 * UpdateData wraps the list into LastServerResponse, and UpdateUI builds one button per class.
 * Clicking a button hides the menu and hands the chosen class, or null for the cancel entry, to
 * the callback once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol.UserIdentity;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class MenuClassSelectorController : BasicController {

	public Transform Container;

    public Transform ListItemPrefab;

    ServerResponseHolder<List<TrainerClassDefinition>> LastServerResponse;

    Action<TrainerClassDefinition> OpenForSelectionCallback;
    bool sendNullWhenCancel;

    List<TrainerClassDefinition> classes;

    public override void Open()
    {
        // A plain Open wipes any earlier selection state, so with no list UpdateData only shows
        // the loading panel and leaves LastServerResponse untouched.
        OpenForSelectionCallback = null;
        sendNullWhenCancel = false;
        classes = null;
        base.Open();
    }

    public override void SetDataForUI(string data) {
        LastServerResponse.Data = JsonConvert.DeserializeObject<List<TrainerClassDefinition>>(data);
        StartCoroutine(UpdateUI());
    }

    public void OpenForSelection(Action<TrainerClassDefinition> cb, List<TrainerClassDefinition> classes, bool sendNullWhenCancel)
    {
        this.classes = classes;
        this.sendNullWhenCancel = sendNullWhenCancel;
        this.OpenForSelectionCallback = cb;
        // Calls base.Open directly because this class's Open override would wipe the values just
        // set.
        base.Open();
    }

    protected override IEnumerator UpdateData() {
        if (classes == null)
        {
            LoadingPanel.SetVisible(true);
            yield break;
        }

        LoadingPanel.SetVisible(false);
        // The holder is built locally from the passed list with an empty Error, in place of a
        // server reply.
        LastServerResponse = new ServerResponseHolder<List<TrainerClassDefinition>>()
        {
            Error = string.Empty,
            Data = classes
        };
    }

    protected virtual void OnSelectItem(TrainerClassDefinition m)
    {
        if (OpenForSelectionCallback != null) {
            // The callback is copied and cleared before it runs, so further clicks do nothing and
            // a callback that calls OpenForSelection again keeps its new callback.
            Action<TrainerClassDefinition> callback = OpenForSelectionCallback;
            OpenForSelectionCallback = null;
            MenuToggler.SetVisible(false);
            callback(m);
        }
    }

    protected override IEnumerator UpdateUI() {

        if (LastServerResponse == null || LastServerResponse.IsError()) {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4);
            MenuToggler.SetVisible(false);
            yield break;
        }

        while (Container.childCount > 0) {
            Transform child = Container.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        // When set, a first entry with a null class is added; selecting it passes null to the
        // callback.
        if (sendNullWhenCancel)
        {
            Transform obj = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, Container);
            RectTransform objRect = obj.GetComponent<RectTransform>();
            obj.GetComponent<UITrainerClassElement>().SetElement(null);
            obj.GetComponent<Button>().onClick.AddListener(() => OnSelectItem(null));
        }

        foreach (TrainerClassDefinition m in LastServerResponse.Data)
        {
            Transform obj = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, Container);
            RectTransform objRect = obj.GetComponent<RectTransform>();
            obj.GetComponent<UITrainerClassElement>().SetElement(m);
            obj.GetComponent<Button>().onClick.AddListener(() => OnSelectItem(m));
        }

        LoadingPanel.SetVisible(false);
    }

    /// <summary>
    /// Nothing to clear here, because UpdateUI empties Container itself before adding buttons.
    /// </summary>
    protected override void ClearUI() {
    }

}
