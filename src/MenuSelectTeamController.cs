/*
 * Lets the player choose a group: SetGroup sends the chosen group id to the server for the trainer
 * "me". On success it plays a success sound and opens the exit dialogue. On failure it plays an
 * error sound, shows a retry message for 3 seconds and leaves the screen open. ClearUI opens the
 * entry dialogue; no data is loaded, so the data and UI hooks do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using BattleClient.Remote;
using BattleLib.Core;
using UnityEngine;
using UnityEngine.UI;
using BattleLib.Protocol.Invite;
using Newtonsoft.Json;
using Mapbox.Unity.Utilities;

public class MenuSelectTeamController : BasicController
{
    public TalkDialogue entryDialog, exitDialog;

    protected override void ClearUI()
    {
        TalkSystem.Open(entryDialog);
    }

    protected override IEnumerator UpdateData()
    {
        yield break;
    }

    protected override IEnumerator UpdateUI()
    {
        yield break;
    }

    public override void SetDataForUI(string data)
    {
    }

    public void SetGroup(string groupId)
    {
        StartCoroutine(TrySetGroup(groupId));
    }

    IEnumerator TrySetGroup(string groupId)
    {
        PlayCursor();
        LoadingPanel.SetVisible(true);
        var response = new ServerResponseHolder<BattleLib.Protocol.Friends.FriendsResponse.Friend>();
        yield return ServerScript.Server.SetTrainersGroupId("me", groupId, response);

        if (response.IsError())
        {
            PlayError();
            SetMessage("Si è verificato un errore, riprova!");
            yield return new WaitForSeconds(3);
            LoadingPanel.SetVisible(false);
        }
        else
        {
            PlaySuccess();
            TalkSystem.Open(exitDialog);
        }

    }
}
