using BattleServer.Core.RTE.Commands;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu controller.
/// Handle menus for the game.
/// </summary>
public class MenuPendingInvitesController : BasicController
{
    public Transform Container;
    public Transform NoInvites;
    public Transform ListItemPrefab;
    public GameViewUpdater GameViewUpdater;

    private BattleClient.Remote.ServerResponseHolder<BattleLib.Core.InviteGroup[]> LastServerResponse = new BattleClient.Remote.ServerResponseHolder<BattleLib.Core.InviteGroup[]>();

    #region IMenuController implementation

    /// <summary>
    /// Sets the data for UI.
    /// </summary>
    /// <param name="data">Data.</param>
    public override void SetDataForUI(string data)
    {
        // Data pushed from outside bypasses the server fetch, and the holder's error state is left
        // as it was.
        LastServerResponse.Data = Newtonsoft.Json.JsonConvert.DeserializeObject<BattleLib.Core.InviteGroup[]>(data);
        StartCoroutine(UpdateUI());
    }

    /// <summary>
    /// Updates the data.
    /// </summary>
    /// <returns>The data.</returns>
    protected override IEnumerator UpdateData()
    {
        LoadingPanel.SetVisible(true);
        // Hidden during loading so the empty notice does not flash before results arrive.
        this.NoInvites.gameObject.SetActive(false);
        yield return ServerScript.Server.GetPendingInvites(this.LastServerResponse);
    }

    /// <summary>
    /// Refetch without the loading panel, used when an invite changes while the menu is open.
    /// </summary>
    protected IEnumerator BackgroundRefresh()
    {
        yield return ServerScript.Server.GetPendingInvites(this.LastServerResponse);
        yield return UpdateUI();
    }

    internal override void OnEnable()
    {
        base.OnEnable();
        // Subscribed only while enabled and removed in OnDisable, so a hidden menu does not
        // refresh and handlers do not pile up.
        InviteUpdateCommand.OnInviteUpdate += InviteUpdateCommand_OnInviteUpdate;
    }

    private void InviteUpdateCommand_OnInviteUpdate(string id, string state)
    {
        StartCoroutine(BackgroundRefresh());
    }

    internal override void OnDisable()
    {
        base.OnDisable();
        InviteUpdateCommand.OnInviteUpdate -= InviteUpdateCommand_OnInviteUpdate;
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
        foreach (BattleLib.Core.InviteGroup Item in this.LastServerResponse.Data)
        {
            String text = GameViewUpdater.DescribeInvite(Item);
            // Invites the updater cannot describe are skipped, and do not count as rows below.
            if (text == String.Empty) continue;

            var obj = Instantiate(ListItemPrefab, this.Container.position, Quaternion.identity, this.Container);
            obj.GetComponentInChildren<Text>().text = text;
            obj.GetComponent<Button>().onClick.AddListener(delegate
            {
                GameViewUpdater.HandleInvite(Item);
                MenuToggler.Hide();
            });
        }
        // Based on the rows made, so a list of only skipped invites shows the empty notice.
        this.NoInvites.gameObject.SetActive(this.Container.childCount == 0);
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
