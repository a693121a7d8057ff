/*
 * Shows one hall-of-fame trainer entry. SetDataForUI deserializes a JSON string into an Element,
 * and Set fills the text fields, the remote profile picture and one squad row per squad member.
 * The base controller's update and clear hooks do nothing here, so all content arrives through
 * SetDataForUI or a direct Set call.
 */
using System.Collections;
using static BattleLib.Core.Monster;
using BattleLib.Protocol.Game;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using static BattleLib.Protocol.Game.HallOfFameResponse;
public class HallOfFameTrainerPreviewController : BasicController {
	public Text UIName;
	public Text UILevel;
	public Text UIPoints;
	public UIRemoteImage UIRemoteImage;
	public Text UIVictories;
	public Text UILosses;
	public Text UITotalFight;
	public Text UITieds;
	public Text UIEscapes;
	public Text UIRank;
	public Transform Container;
	public Transform SquadPrefab;
	protected override IEnumerator UpdateUI() {
		yield break;
	}

	protected override void ClearUI() {
	}

	protected override IEnumerator UpdateData() {
		yield break;
	}

	public override void SetDataForUI(string data) {
		Set(JsonConvert.DeserializeObject<Element>(data));
	}

	internal void Set(Element element) {
		// Each row is detached before it is destroyed. Destroy is deferred to the end of the
		// frame, so detaching is what makes childCount drop and ends the loop.
		while (Container.childCount > 0) {
			Transform transform = Container.GetChild(0);
			transform.SetParent(null);
			Destroy(transform.gameObject);
		}

		UIName.text = element.Name;
		UILevel.text = "Livello " + element.Level;
		UIPoints.text = "" + element.Points;
		UIRemoteImage.SetImage(element.ProfilePic);
		UIVictories.text = element.Victories + "";
		UILosses.text = element.Losses + "";
		UITotalFight.text = element.Totals + "";
		UITieds.text = element.Tied + "";
		UIEscapes.text = element.Escapes + "";
		UIRank.text = element.Rank;
		foreach (Element.SquadElement squadElement in element.Squad) {
			Transform transform = Instantiate(SquadPrefab, Container);
			// The row sprite is chosen by shininess, female sex and species, along with the name
			// and level. The remaining row fields are passed as blank strings or zero.
			transform.GetComponent<UISquadElement>().SetRaw(GameResources.GetConstSize(squadElement.IsShiny, squadElement.Sex == SexEnum.Female, squadElement.Species), squadElement.Name,
				squadElement.Level, "", "", 0, 0);
		}
	}
}
