/*
 * Runs first-time setup: the player picks a sex and a starter monster. UpdateData fetches the
 * starter list, and UpdateUI rebuilds one button per starter, shows the sex panel and opens the
 * opening dialogue. Clicking a starter records it and calls Confirm, which proceeds only when both
 * a sex and a starter are chosen. OnConfirm sends the choice, stores the returned squad on
 * Identity and loads the map scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using BattleLib.Core;
using System.Collections.Generic;
using BattleClient.Remote;
using UnityEngine.SceneManagement;
using BattleLib.Protocol.UserIdentity;
using static ServerScript;

public class MenuStarterController : BasicController
{
	public Text UIWelcome;
	public Transform StarterItemPrefab, StarterContainer;
	public Image UITrainerImageM, UITrainerImageF;

    public UIToggler SexPanel;
    public UIToggler StarterPanel;
    public TalkDialogue OpeningDialog;

    private string SelectedSex;
    private Monster SelectedStarter;

    private ServerResponseHolder<List<Monster>> LastServerResponse = new ServerResponseHolder<List<Monster>>();
	/// <summary>
	/// The chosen image is opaque and the other half transparent; a value other than M or F dims
	/// both.
	/// </summary>
	public void SetSex(string Sex)
    {
		SelectedSex = Sex;
        if (Sex == "M")
        {
            UITrainerImageM.color = Color.white;
        }
        else
        {
            UITrainerImageM.color = new Color(1, 1, 1, 0.5F);
        }

        if (Sex == "F")
        {
            UITrainerImageF.color = Color.white;
        }
        else
        {
            UITrainerImageF.color = new Color(1, 1, 1, 0.5F);
        }
    }

    // Use this for initialization
    void Start()
    {
        this.StarterPanel.Hide();
        this.SexPanel.Hide();
        
    }

    // Update is called once per frame
    void Update()
    {

    }

	protected override void ClearUI()
	{
        this.StarterPanel.Hide();
        this.SexPanel.Hide();
    }

    void OnSelectStarter(Monster m)
    {
        this.SelectedStarter = m;
		this.Confirm();
	}

	/// <summary>
	/// Returns silently if either choice is missing; choosing the sex after the starter does not
	/// proceed until Confirm is called again.
	/// </summary>
	public void Confirm()
    {
        if (SelectedStarter == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(this.SelectedSex))
        {
            return;
        }

        StartCoroutine(this.OnConfirm());
    }

    IEnumerator OnConfirm()
    {
        ShowAlert("Bene!\nAttendi solo un momento, sto preparando il tuo starter ... ", "Attenzione");

        var holder = new ServerResponseHolder<Trainer>();
        yield return ServerScript.Server.SelectStarter(new StarterRequest()
        {
            Id = this.SelectedStarter.Species + string.Empty,
            Sex = this.SelectedSex
        }, holder);

        if (holder.IsError() || holder.Data == null)
        {
            ShowAlert("Si è verificato un errore. Riprova in un secondo momento!", "Attenzione");
            yield break;
        }

        // The returned trainer's squad is kept before the scene changes, so the map scene starts
        // with it.
        Identity.Squad = holder.Data.Squad;
        ShowAlert("Bene, tutto pronto!\nLa tua avventura sta per iniziare, divertiti!", "Attenzione");
        yield return new WaitForSeconds(2.0F);
        SceneManager.LoadScene("Scenes/MapScene");
    }

    
	protected override IEnumerator UpdateData()
	{
		ShowAlert("Attendere\nSto ottenendo gli starter per te ...", "Attenzione");
		yield return ServerScript.Server.GetStarters(LastServerResponse);
    }



	protected override IEnumerator UpdateUI()
	{
        // On error the alert stays three seconds, then OpenCoroutine is called again to retry.
        if (this.LastServerResponse.IsError())
        {
            ShowAlert("Si è verificato un errore. Resta connesso, riproverò tra pochi secondi!", "Attenzione");
            yield return new WaitForSeconds(3.0F);
            StartCoroutine(OpenCoroutine());
            yield break;
        }
		LoadingPanel.Hide();
        UIWelcome.text = "Benvenuto " + Identity.Name + "!";

		// Detaching each child first keeps childCount falling, so the loop ends even though
		// Destroy waits until frame end.
		while (StarterContainer.childCount > 0) {
			Transform t = StarterContainer.GetChild (0);
			t.SetParent (null);
			Transform.Destroy (t.gameObject);
		}

		foreach (Monster m in LastServerResponse.Data)
        {
			Transform goMonster = Transform.Instantiate(StarterItemPrefab, StarterContainer.position,
			Quaternion.identity, this.StarterContainer);

			goMonster.GetComponent<UISquadElement>().SetElementShowFirstElement(m);
			goMonster.localScale = new Vector3(0.8F, 0.8F, 0.8F);

			// Each iteration has its own m, so each button selects its own starter.
			goMonster.GetComponentInChildren<Button>().onClick.AddListener(() => {
				OnSelectStarter(m);
			});
		}

        this.SexPanel.Show();
        TalkSystem.Open(OpeningDialog);
    }

	public override void SetDataForUI(string data)
	{
	}
}
