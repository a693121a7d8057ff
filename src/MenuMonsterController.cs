/*
 * Shows one monster's profile, which UpdateData asks the server for using the id given to
 * SetMonsterToShow, so that id must be set before it runs. The reply is kept in
 * LastServerResponse. UpdateUI reads it to fill the texts, one row per former owner and one move
 * row per move. SetDataForUI instead puts already fetched JSON into that same holder and redraws.
 * Each move row reports its network state, errors and reorders back here through events.
 */
using System.Collections;
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol.UserIdentity;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One monster's details: name, level, picture, stats and status, the trainers it belonged to,
/// and its moves, whose rows can be moved up and down.
/// </summary>
public class MenuMonsterController : BasicController
{
    public Text UIName;
    public Text UILevel;
    public Image UIImage;
    public Text UIStats;
    public Text UIStatus;
    public Transform HistoryContainer;
    public Transform HistoryItemPrefab;
    public Transform MovesContainer;
    public Transform MoveItemPrefab;

    private string MonsterId;
    private ServerResponseHolder<MonsterProfileResponse> LastServerResponse;

    public void SetMonsterToShow(string monsterId)
    {
        MonsterId = monsterId;
    }

    public override void SetDataForUI(string data)
    {
        // Writes into the holder left by the last UpdateData, so one must have run, since a null
        // holder throws. That holder's Error and ErrorCode stay as they were.
        LastServerResponse.Data = JsonConvert.DeserializeObject<MonsterProfileResponse>(data);
        StartCoroutine(UpdateUI());
    }

    protected override IEnumerator UpdateData()
    {
        LoadingPanel.SetVisible(true);
        var response = new ServerResponseHolder<MonsterProfileResponse>();
        yield return ServerScript.Server.GetMonsterProfile(MonsterId, response);
        // Stored only once the request ends, so UpdateUI must run after this coroutine finishes.
        LastServerResponse = response;
    }

    protected override void ClearUI()
    {
        foreach (Transform container in new[] { HistoryContainer, MovesContainer })
        {
            while (container.childCount > 0)
            {
                // Detaching first makes childCount drop at once. Destroy only takes effect at the
                // end of the frame, so without SetParent(null) the loop would keep finding the
                // same child.
                Transform row = container.GetChild(0);
                row.SetParent(null);
                Destroy(row.gameObject);
            }
        }
    }

    protected override IEnumerator UpdateUI()
    {
        // A missing holder or a failed reply shows an error message for four seconds, then closes
        // the menu without drawing anything.
        if (LastServerResponse == null || LastServerResponse.IsError())
        {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4f);
            MenuToggler.SetVisible(false);
            yield break;
        }

        Monster m = LastServerResponse.Data.Profile;
        // Stats sent beside the profile take priority; the monster's own stats are the fallback
        // when the reply has none.
        Stats s = LastServerResponse.Data.Stats ?? m.Stats;
        UIName.text = m.Name;
        UILevel.text = "Livello " + m.Level;
        UIImage.sprite = GameResources.GetConstSize(m.IsShiny, m.Sex == Monster.SexEnum.Female, m.Species);
        UIStats.text = "PS " + s.Hp + "/" + s.Maxhp
            + "\nAttacco " + s.Attack + "\nDifesa " + s.Defense
            + "\nAttacco Sp. " + s.SpecialAttack + "\nDifesa Sp. " + s.SpecialDefense
            + "\nVelocità " + s.Speed;
        UIStatus.text = m.Status != null ? m.Status.Name : string.Empty;

        // A null list of owners or moves draws no rows rather than failing.
        foreach (var owner in LastServerResponse.Data.Owners ?? new System.Collections.Generic.List<MonsterProfileResponse.HistoryRow>())
        {
            Transform row = Instantiate(HistoryItemPrefab, HistoryContainer);
            row.GetComponent<UIHistoryTrainer>().Set(owner.Name, owner.ProfilePic);
        }

        foreach (Move move in m.Moves ?? new System.Collections.Generic.List<Move>())
        {
            Transform row = Instantiate(MoveItemPrefab, MovesContainer);
            row.GetComponent<UIMoveButton>().SetMove(move);
            var dr = row.GetComponent<UIRemoteDragableMove>();
            dr.MonsterId = m.Id;
            dr.OnNetwork += (state) =>
            {
                LoadingPanel.SetVisible(state);
            };
            dr.OnError += (sender, error) =>
            {
                SetMessage(error);
            };
            // Keeps the local list in the order of the rows, for the next move.
            dr.OnSuccess += (OldSlot, NewSlot) =>
            {
                // For example, moving the move in slot 0 down to slot 1 swaps Moves[0] and
                // Moves[1]; every row's handler shares the same m.
                Move t = m.Moves[OldSlot];
                m.Moves[OldSlot] = m.Moves[NewSlot];
                m.Moves[NewSlot] = t;
            };
        }

        LoadingPanel.SetVisible(false);
    }
}
