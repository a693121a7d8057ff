/*
 * Shows one quest chosen by the caller through SelectQuest: its name, description, level note,
 * goal rows, reward rows, and the action buttons that fit its state. UpdateData fetches nothing.
 * ClearUI resets the texts, hides the buttons and canvas, and empties both containers, and
 * UpdateUI then rebuilds them. MakeCommand receives an int action from the UI and sends that one
 * quest action to the server, blocking overlapping requests. On success it either closes the menu
 * (leave) or redraws the view from the returned quest. After every attempt, successful or not, the
 * list controller is asked for a full update.
 */
using BattleLib.Core;
using BattleLib.Core.Quest;
using BattleLib.Protocol.Game;
using BattleClient.Remote;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu controller.
/// Handle menus for the game.
/// </summary>
public class MenuQuestController : BasicController
{
    /// <summary>
    /// Receives RequestFullUpdate at the end of every quest command, whatever the result.
    /// </summary>
    public MenuQuestsListController ListController;

    public Text UIName;
    public Text UIDescription;
    public Text UILevel;

    public Transform RewardsContainer;
    public Transform ListRewardsPrefab;

    public Transform GoalsContainer;
    public Transform ListGoalsPrefab;

    public Button TakeRewardButton;
    public Button AcceptQuestButton;
    public Button LeaveQuestButton;

    /// <summary>
    /// Hidden by ClearUI and shown at the end of UpdateUI, so details appear only once they are
    /// filled in.
    /// </summary>
    public Transform CanvasToToggle;

    /// <summary>
    /// UpdateUI reads this with no null check, so the caller has to set it before the menu opens,
    /// as the quest list does.
    /// </summary>
    public Quest.PreviewDetails SelectQuest { get; set; }



    #region IMenuController implementation

    /// <summary>
    /// Updates the data.
    /// </summary>
    /// <returns>The data.</returns>
    protected override IEnumerator UpdateData()
    {
        // All shown data comes from SelectQuest, so no request is made.
        yield break;
    }

    /// <summary>
    /// Sets the data for UI.
    /// </summary>
    /// <param name="data">Data.</param>
    public override void SetDataForUI (string data)
	{
		
	}

    /// <summary>
    /// Updates the UI.
    /// Goal: Update all UI and put it on the menu.
    /// </summary>
    /// <returns>Loop value</returns>
    protected override IEnumerator UpdateUI()
    {
        this.UIName.text = SelectQuest.Name;
        this.UIDescription.text = SelectQuest.Description;
        // For example, RequestedLevel 5 gives "Richiede il livello 5", and 0 or less gives the
        // any-level text.
        this.UILevel.text = SelectQuest.RequestedLevel > 0
            ? "Richiede il livello " + SelectQuest.RequestedLevel
            : "Disponibile a qualsiasi livello";
        
        // Rows are only appended, which relies on ClearUI having emptied the container first;
        // otherwise rows would duplicate.
        foreach (Quest.PreviewDetails.GoalRow Row in SelectQuest.Goals)
        {
            var o = Instantiate(ListGoalsPrefab, this.GoalsContainer.position, Quaternion.identity, this.GoalsContainer);
            o.GetComponentInChildren<UIQuestGoalRow>().Set(Row.Text, Row.State, Row.Color);
        }
        var RewardContainerRect = this.GoalsContainer.GetComponent<RectTransform>();
        // Sizes GoalsContainer to 64 units per goal plus 16, so three goals give 208; the rewards
        // container is not resized.
        RewardContainerRect.sizeDelta = new Vector2(RewardContainerRect.sizeDelta.x, SelectQuest.Goals.Count * 64 + 16);

        foreach (BattleServer.Remote.Data.RemoteRewardRowDescriptor Reward in SelectQuest.Rewards)
        {

            var obj = Instantiate(ListRewardsPrefab, this.RewardsContainer.position, Quaternion.identity,
                this.RewardsContainer);
            obj.GetComponentInChildren<UIRewardRow>().Set(Reward.Icon, Reward.Description, Reward.ColorHex);
        }

        // A state matching no case leaves all three buttons hidden as ClearUI left them.
        switch (SelectQuest.State)
        {
            case Quest.PreviewDetails.StateEnum.Acceptable:
                AcceptQuestButton.gameObject.SetActive(true);
                LeaveQuestButton.gameObject.SetActive(true);
                TakeRewardButton.gameObject.SetActive(false);
                break;
            case Quest.PreviewDetails.StateEnum.WorkingOnIn:
                AcceptQuestButton.gameObject.SetActive(false);
                LeaveQuestButton.gameObject.SetActive(true);
                TakeRewardButton.gameObject.SetActive(false);
                break;
            case Quest.PreviewDetails.StateEnum.CompletedWithFailure:
                AcceptQuestButton.gameObject.SetActive(false);
                LeaveQuestButton.gameObject.SetActive(false);
                TakeRewardButton.gameObject.SetActive(SelectQuest.CanTakeReward);
                // The completed states replace the level text written above with the outcome.
                this.UILevel.text = "Missione fallita";
                break;
            case Quest.PreviewDetails.StateEnum.CompletedWithSuccess:
                AcceptQuestButton.gameObject.SetActive(false);
                LeaveQuestButton.gameObject.SetActive(false);
                TakeRewardButton.gameObject.SetActive(SelectQuest.CanTakeReward);
                this.UILevel.text = "Missione completata";
                break;
        }

        CanvasToToggle.gameObject.SetActive(true);

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Clears the UI.
    /// First step of the change view.
    /// </summary>
    protected override void ClearUI()
    {
        // Also hides the loading panel, so a redraw after a command never leaves it showing.
        LoadingPanel.Hide();
        CanvasToToggle.gameObject.SetActive(false);

        this.UIName.text = string.Empty;
        this.UIDescription.text = string.Empty;
        this.UILevel.text = string.Empty;

        AcceptQuestButton.gameObject.SetActive(false);
        LeaveQuestButton.gameObject.SetActive(false);
        TakeRewardButton.gameObject.SetActive(false);

        // Detaching first makes childCount fall at once; Destroy alone waits until the end of the
        // frame and this loop would never end.
        while (this.RewardsContainer.childCount > 0)
        {
            Transform obj = this.RewardsContainer.GetChild(0);
            obj.SetParent(null);
            Destroy(obj.gameObject);
        }
        while (this.GoalsContainer.childCount > 0)
        {
            Transform obj = this.GoalsContainer.GetChild(0);
            obj.SetParent(null);
            Destroy(obj.gameObject);
        }
    }

    /// <summary>
    /// The int from the UI event is cast straight to ActionQuestEnum, so button values must match
    /// that enum's values.
    /// </summary>
    public void MakeCommand(int Action)
    {
        SystemAudio.Instance.PlayCursor();
        StartCoroutine(TryMakeCommand((QuestInformationRequest.ActionQuestEnum) Action));
    }

    /// <summary>
    /// While a request is in flight, further calls return at once, so a double click sends only one
    /// command.
    /// </summary>
    private bool isWorking = false;
    private IEnumerator TryMakeCommand(QuestInformationRequest.ActionQuestEnum Operation)
    {
        if (isWorking) {
            yield break;
        }
        isWorking = true;
        LoadingPanel.SetVisible(true);

        // Only these three actions set a waiting message; any other value sends the request
        // without one.
        switch(Operation)
        {
            case QuestInformationRequest.ActionQuestEnum.ACCEPT:
                SetMessage("Attendere, sto accettando la missione ...");
                break;
            case QuestInformationRequest.ActionQuestEnum.LEAVE:
                SetMessage("Attendere, sto rifiutando la missione ...");
                break;
            case QuestInformationRequest.ActionQuestEnum.ASK_REWARD:
                SetMessage("Attendere, sto chiedendo la ricompensa ...");
                break;
        }
        
        QuestInformationRequest data = new QuestInformationRequest();
        data.Action = Operation;
        data.ID = SelectQuest.Id;

        var holder = new ServerResponseHolder<QuestInformationResponse>();
        yield return ServerScript.Server.UpdateQuest(data, holder);

        LoadingPanel.SetVisible(false);
        // The flag is cleared before the result is shown, so a new command can start while an
        // alert is open.
        isWorking = false;

        var results = holder.Data;
        if (holder.IsError())
        {
            PlayError();
            ShowAlert("Si è verificato un errore, riprova.", "Attenzione");
        }
        else if (results.Result != QuestInformationResponse.ResultEnum.OK)
        {
            PlayError();
            ShowAlert(string.IsNullOrEmpty(results.Message) ? "Si è verificato un errore sconosciuto, riprova" : results.Message, "Attenzione");
        }
        else
        {
            PlaySuccess();
            if (Operation == QuestInformationRequest.ActionQuestEnum.LEAVE)
            {
                MenuToggler.Hide();
            }
            else
            {
                // Takes the first quest of the response as the refreshed quest, so a successful
                // accept or reward reply has to carry at least one entry.
                SelectQuest = holder.Data.List[0];
                // Clearing comes first because UpdateUI only appends goal and reward rows.
                ClearUI();
                StartCoroutine(UpdateUI());
                if (Operation == QuestInformationRequest.ActionQuestEnum.ASK_REWARD)
                {
                    ShowAlert("Grazie per l'aiuto!\nLa ricompensa ti è stata consegnata con successo!", "Attenzione");
                }
            }
        }
        // Runs on errors too, so the quest list is refreshed after every attempt.
        ListController.RequestFullUpdate();
    }

    #endregion
}
