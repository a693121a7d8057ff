/*
 * One trainer's row in the raid tower team list, whose single button label and click action depend
 * on the trainer's team state and on the IsTeamLeader flag. Set fills the row, SetButton records
 * an action code, and HandleClick dispatches that code to a request run through the
 * MenuRaidTowerController coroutine. While a request runs, the button is hidden behind a loading
 * indicator, and the request's callback sets the button to the new state.
 */
using System;
using BattleLib.Protocol.Game;
using UnityEngine;
using UnityEngine.UI;

public class UIRaidTeamButton : MonoBehaviour {

    public GameObject LoadingIndicator;
    public Button UIMainButton;
    public Text UIName;
    public UIRemoteImage UIImage;

    private MenuRaidTowerController RAID;
    private bool IsTeamLeader;
    /// <summary>
    /// Click action code: -1 means no action, 0 invite, 2 remove.
    /// </summary>
    private int OnClickAction = -1;


    private string TrainerIndex = String.Empty;
    public void Set(MenuRaidTowerController RAID,string TrainerIndex,string Name,string ProfileUrl,RaidTowerResponse.TrainerDefinition.TeamStateEnum State,bool IsTeamLeader)
    {
        this.RAID = RAID;
        this.TrainerIndex = TrainerIndex;
        UIName.text = Name;
        UIImage.SetImage(ProfileUrl);
        // Only a leader gets clickable buttons: invite for a trainer with no team state and remove
        // for one already in the team. A state outside these three cases leaves the button as it
        // was.
        if (IsTeamLeader)
        {
            switch (State)
            {
                case RaidTowerResponse.TrainerDefinition.TeamStateEnum.None:
                    SetButton("Invita",0);
                    break;
                case RaidTowerResponse.TrainerDefinition.TeamStateEnum.Waiting:
                    SetButton("In attesa", -1);
                    break;
                case RaidTowerResponse.TrainerDefinition.TeamStateEnum.InYourTeam:
                    SetButton("Rimuovi", 2);
                    break;
            }
        }
        else
        {
            switch (State)
            {
                case RaidTowerResponse.TrainerDefinition.TeamStateEnum.None:
                    SetButton("Disponibile", -1);
                    break;
                case RaidTowerResponse.TrainerDefinition.TeamStateEnum.Waiting:
                    SetButton("In attesa", -1);
                    break;
                case RaidTowerResponse.TrainerDefinition.TeamStateEnum.InYourTeam:
                    SetButton("In squadra", -1);
                    break;
            }
        }
    }

    void SetButton(string Text,int State)
    {
        UIMainButton.GetComponentInChildren<Text>().text = Text;
        OnClickAction = State;
        // Code -1 makes the button non-clickable, matching the no-op case in HandleClick.
        UIMainButton.interactable = (State != -1);
        UIMainButton.gameObject.SetActive(true);



    }

    public void HandleClick()
    {
        switch (OnClickAction)
        {
            case -1:
                break;
            case 0:
                TrySendInviteTo();
                break;
            case 2:
                TryRemoveFromTeam();
                break;
        }
    }

    void TrySendInviteTo()
    {
        LoadingIndicator.gameObject.SetActive(true);
        UIMainButton.gameObject.SetActive(false);
        // The coroutine runs on this component, so deactivating this row's GameObject stops it and
        // the callback would not run.
        StartCoroutine(RAID.MakeRequestCoroutine(RaidTowerRequest.ActionEnum.InviteToTeam, TrainerIndex, false, () =>
        {
            LoadingIndicator.gameObject.SetActive(false);
            SetButton("In attesa",-1);
        }));

    }

    void TryRemoveFromTeam()
    {
        LoadingIndicator.gameObject.SetActive(true);
        UIMainButton.gameObject.SetActive(false);
        StartCoroutine(RAID.MakeRequestCoroutine(RaidTowerRequest.ActionEnum.RemoveFromTeam, TrainerIndex, false, () =>
        {
            LoadingIndicator.gameObject.SetActive(false);
            // Returns to the invite state with code 0, so the trainer can be invited again.
            SetButton("Invita",0);
        }));

    }

}
