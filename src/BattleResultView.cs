/*
 * Shows the end-of-battle screen. SetBattleResult picks a banner text and a sound from the battle
 * outcome, plays the sound, and rebuilds the reward list from the given rows.
 */
using BattleServer.Remote.Data;
using UnityEngine;
using UnityEngine.UI;

public class BattleResultView : MonoBehaviour
{
    public Transform RewardsContainer;
    public UIRewardRow RowToUsePrefab;
    public AudioSource AudioSource;
    public AudioClip AudioVictory;
    public AudioClip AudioTied;
    public AudioClip AudioLose;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// State is compared with the BattleLib.BattleState values. Any other outcome leaves the banner
    /// empty and replays whatever clip the AudioSource already holds.
    /// </summary>
    public void SetBattleResult(int State, RemoteRewardRowDescriptor[] Rows)
    {
        string DisplayMessage = string.Empty;

        switch (State)
        {
            case (int)BattleLib.BattleState.BattleGiven:
                DisplayMessage = "CONTESA!";
                AudioSource.clip = AudioTied;
                break;
            case (int)BattleLib.BattleState.Victory:
                DisplayMessage = "VITTORIA!";
                AudioSource.clip = AudioVictory;
                break;
            case (int)BattleLib.BattleState.Death:
                DisplayMessage = "SCONFITTA!";
                AudioSource.clip = AudioLose;
                break;
        }
        AudioSource.Play();
        AudioSource.loop = false;

        // With zero rows the container is hidden and its old rows stay in place; the list is only
        // rebuilt when there is something to show.
        RewardsContainer.gameObject.SetActive(Rows.Length > 0);
        if (Rows.Length > 0)
        {
            // Each child is detached before Destroy because Destroy is deferred to the end of the
            // frame. Without SetParent(null), childCount would never drop and this loop would not
            // end.
            while (RewardsContainer.childCount > 0)
            {
                Transform child = RewardsContainer.GetChild(0);
                child.SetParent(null);
                Destroy(child.gameObject);
            }

            foreach (var row in Rows)
            {
                var newRow = Instantiate<UIRewardRow>(RowToUsePrefab, RewardsContainer);
                newRow.GetComponent<UIRewardRow>().Set(row.Icon, row.Description, row.ColorHex);
            }
        }

        this.transform.Find("YouWinMessage").GetComponent<Text>().text = DisplayMessage;
    }
}
