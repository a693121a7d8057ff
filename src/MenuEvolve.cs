/*
 * Offers an evolution for one monster and, on request, asks the server to evolve it and plays the
 * evolution animation. OpenFor stores the monster id and optional options before Open; UpdateData
 * then fetches the state from the server, or parses Options[0] as the state when options are
 * given. UpdateUI shows the first candidate through SetNext, whose index EvolveCoroutine later
 * sends.
 */
using System.Collections;
using System.Collections.Generic;
using BattleClient.Remote;
using BattleLib.Protocol;
using BattleLib.Protocol.Game;
using Newtonsoft.Json;
using static ServerScript;
using UnityEngine;
using UnityEngine.UI;

public class MenuEvolve : BasicController
{
	public string MonsterId { get; set; }

	public Text UIName, UIMessage;
	public Image UIImage;
	public string[] Options { get; internal set; }

	private ServerResponseHolder<EvolutionStateResponse> LastServerResponse;
	/// <summary>
	/// Index into Data.Nexts of the shown candidate, set by SetNext and used by RequestEvolve.
	/// </summary>
	private int NextIndex;

	public Transform Buttons, Closer;

	public override void SetDataForUI(string data)
	{
		this.LastServerResponse.Data = JsonConvert.DeserializeObject<EvolutionStateResponse>(data);
		StartCoroutine(UpdateUI());
	}

	protected override void ClearUI()
	{
		UIName.text = "???";
		UIMessage.text = string.Empty;
		UIImage.color = new Color(0,0,0,0);
		Buttons.gameObject.SetActive(false);
		Closer.gameObject.SetActive(false);
	}
	
	protected override IEnumerator UpdateData()
	{
		if((Options == null))
		{
			LoadingPanel.SetVisible(true);
			SetMessage("Qualcuno può evolversi, resta in attesa per non perdere questa occasione!");
			this.LastServerResponse = new  ServerResponseHolder<EvolutionStateResponse>();
			yield return ServerScript.Server.GetEvolveState(new EvolutionStateRequest { Id = MonsterId }, this.LastServerResponse);
		} else {
			// Only Options[0] is parsed; any further entries are ignored.
			this.LastServerResponse = new  ServerResponseHolder<EvolutionStateResponse>();
			this.LastServerResponse.Error = string.Empty;
			this.LastServerResponse.Data = JsonConvert.DeserializeObject<EvolutionStateResponse>(Options[0]);
		}
	}
	
	protected override IEnumerator UpdateUI()
	{
		// On failure it waits 3 seconds and starts OpenCoroutine again, so it keeps retrying until
		// a state arrives.
		if(LastServerResponse == null || LastServerResponse.IsError())
		{
			SetMessage("Si è verificato un errore, riproverò tra poco!");
			yield return new WaitForSeconds(3);
			StartCoroutine(OpenCoroutine());
		}else{
			UIName.text = LastServerResponse.Data.Name;
			SetNext(0);
			Buttons.gameObject.SetActive(true);
			LoadingPanel.SetVisible(false);
		}
	}
	
	/// <summary>
	/// index must lie within Data.Nexts; UpdateUI always passes 0, so the state needs at least one
	/// candidate.
	/// </summary>
	private void SetNext(int index)
	{
		NextIndex = index;
		UIMessage.text = "Può evolversi in " + LastServerResponse.Data.Nexts[index].Name;
		UIImage.sprite = GameResources.GetConstSize(LastServerResponse.Data.Nexts[index].IsShiny, LastServerResponse.Data.Nexts[index].IsFemale, LastServerResponse.Data.Nexts[index].Sprite);
		UIImage.color = Color.white;
	}

	public void OpenFor(string mid)
	{
		MonsterId = mid;
		Options = null;
		Open();
	}
	
	public void OpenFor(string mid, string[] options)
	{
		MonsterId = mid;
		Options = options;
		Open();
	}

	public void RequestEvolve()
	{
		LoadingPanel.SetVisible(true);
		SetMessage("Attendere ... ");

		StartCoroutine("EvolveCoroutine", NextIndex);
	}

	/// <summary>
	/// Sends the target as the candidate's Sprite text. A failed call waits 3 seconds and starts a
	/// new copy of itself; a false Result shows an alert and leaves the menu open; success plays
	/// the animation from the current to the chosen form and hides this menu.
	/// </summary>
	private IEnumerator EvolveCoroutine(int NextIndex)
	{
		LoadingPanel.SetVisible(true);
		SetMessage("Attendere ... ");
		
		ServerResponseHolder<GenericResultResponse<bool>> serverResponse = new ServerResponseHolder<GenericResultResponse<bool>>();
		
		yield return ServerScript.Server.RequestEvolution(this.MonsterId, LastServerResponse.Data.Nexts[NextIndex].Sprite.ToString(), serverResponse);

		if(serverResponse == null || serverResponse.IsError())
		{
			SetMessage("Si è verificato un errore, riproverò tra poco!");
			yield return new WaitForSeconds(3);
			StartCoroutine(EvolveCoroutine(NextIndex));
		} else {
			if (!serverResponse.Data.Result) {
				ShowAlert("Evoluzione fallita! Al momento il Pokémon non è in grado di evolversi, riprova più in là!", "Attenzione");
				yield break;
			}
			
			StartCoroutine(EvolveAnimationScript.RunCoroutine("" + LastServerResponse.Data.Sprite, LastServerResponse.Data.IsShiny, LastServerResponse.Data.IsFemale,
			                                                  "" + LastServerResponse.Data.Nexts[NextIndex].Sprite, LastServerResponse.Data.Nexts[NextIndex].IsShiny, LastServerResponse.Data.Nexts[NextIndex].IsFemale,
			                                                  LastServerResponse.Data.Name + " si sta evolvendo!", "Congratulazioni! " + LastServerResponse.Data.Name + " si è evoluto in " + LastServerResponse.Data.Nexts[NextIndex].Name + "!"));
			MenuToggler.SetVisible(false);
		}
	}
}
