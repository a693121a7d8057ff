using System.Collections;
using BattleClient.Remote;
using System.Collections.Generic;
using BattleLib.Core;
using BattleLib.Core.Quest;
using BattleLib.Protocol.Game;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu controller.
/// Handle menus for the game.
/// </summary>
public class MenuQuestsListController : BasicController
{
    public Transform Container;
    public Transform ListItemPrefab;
    public MenuQuestController QuestController;
    private ServerResponseHolder<QuestInformationResponse> LastServerResponse = new ServerResponseHolder<QuestInformationResponse>();

    #region IMenuController implementation

    /// <summary>
    /// Sets the data for UI.
    /// </summary>
    /// <param name="data">Data.</param>
    public override void SetDataForUI(string data)
    {
        // Externally supplied data replaces the fetched response and is rendered right away.
        LastServerResponse.Data = Newtonsoft.Json.JsonConvert.DeserializeObject<QuestInformationResponse>(data);
        StartCoroutine(UpdateUI());
    }

    /// <summary>
    /// Updates the data.
    /// </summary>
    /// <returns>The data.</returns>
    protected override IEnumerator UpdateData()
    {
        LoadingPanel.SetVisible(true);
        yield return ServerScript.Server.GetMyQuests(LastServerResponse);
    }

    protected IEnumerator BackgroundRefresh()
    {
        yield return ServerScript.Server.GetMyQuests(LastServerResponse);
        // Explicit clear here is redundant with UpdateUI's own clear but harmless, since clearing
        // an empty container does nothing.
        ClearUI();
        yield return UpdateUI();
    }

    public void OnSelectItem(Quest.PreviewDetails Item)
    {
        SystemAudio.Instance.PlayCursor();
        // Set before Open so the detail menu's UpdateUI has a quest to show.
        QuestController.SelectQuest = Item;
        QuestController.Open();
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
        this.ClearUI();
        foreach (Quest.PreviewDetails Item in this.LastServerResponse.Data.List)
        {
            var obj = Instantiate(ListItemPrefab, this.Container.position, Quaternion.identity, this.Container);
            obj.GetComponentInChildren<Text>().text = Item.Name;
            obj.GetComponent<Button>().onClick.AddListener(delegate
            {
                this.OnSelectItem(Item);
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
        while (this.Container.childCount > 0)
        {
            Transform obj = this.Container.GetChild(0);
            obj.SetParent(null);
            Destroy(obj.gameObject);
        }
    }

    #endregion
}
