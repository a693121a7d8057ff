/*
 * A market screen lists the merchant's stock in Container and the player's bag, filtered by
 * category, in ContainerZaino. UpdateData fetches a MarketOperationResponse for EntityId, or
 * SetDataForUI supplies one as JSON. UpdateUI then builds the merchant buttons and applies the
 * current Filter to the bag. Buying and selling go through MenuItemPreview, and its success
 * callback swaps in the bag the server returned and rebuilds both lists. Tabs is a separate set of
 * panels, and only one of them is shown at a time.
 */
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol.Game;
using BattleLib.Protocol.RPC;
using Newtonsoft.Json;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MenuShopController : BasicController {

	/// <summary>
	/// Null until UpdateData runs, and UpdateUI checks for that. SetDataForUI writes into Data, so
	/// the holder must already exist when it is called.
	/// </summary>
	ServerResponseHolder<MarketOperationResponse> LastServerResponse;

	public Transform Container;
	public Transform ContainerZaino;
	public Text UIGold;
	public Text UICategory;
	public Text UITitle;
	public Transform ListItemPrefab;

	public string EntityId { get; set; }

	/// <summary>
	/// Holds the enum's default value until SetFilter is first called.
	/// </summary>
	public Item.CategoryEnum Filter { get; private set; }

	public MenuItemPreview MenuItemPreview;

	public Transform[] Tabs;
	int lastTab;
	public void SetActiveTab(int index) {
		for (int i = 0; i < Tabs.Length; i++) {
			Tabs[i].gameObject.SetActive(i == index);
		}
		lastTab = index;
	}

	public void GotoNextTab() {
		// Wraps to the start: with 3 tabs, lastTab 2 gives (2+1)%3 = 0.
		SetActiveTab((lastTab + 1) % Tabs.Length);
	}

	internal override void OnEnable() {
		base.OnEnable();
		SetActiveTab(0);
	}

	public override void SetDataForUI(string data) {
		LastServerResponse.Data = JsonConvert.DeserializeObject<MarketOperationResponse>(data);
		StartCoroutine(UpdateUI());
	}

	protected override IEnumerator UpdateData() {
		LoadingPanel.SetVisible(true);
		ServerResponseHolder<MarketOperationResponse> response = new ServerResponseHolder<MarketOperationResponse>();
		yield return ServerScript.Server.EntityRPC("Market", EntityId, new MarketOperationRequest(), response);
		LastServerResponse = response;
	}

	public void OnSelectItemFromMerchant(Item Item) {
		this.MenuItemPreview.OpenForBuy(Item, EntityId, (result, q) => {
			if (result.OperationResult == MarketOperationResponse.OperationResultEnum.BuyOK) {
				// Cost is BasePrice times quantity: a price of 50 and q of 3 takes 150. The gold
				// text set on the next line is replaced when UpdateUI calls SetFilter, which reads
				// Money from the bag the server returned.
				LastServerResponse.Data.YourBag.Money -= (uint)(Item.BasePrice * q);
				UIGold.text = LastServerResponse.Data.YourBag.Money + " Monete";
				LastServerResponse.Data.YourBag = result.YourBag;
				ClearUI();
				StartCoroutine(UpdateUI());
			}
		});
		this.MenuItemPreview.Open();
	}

	public void SetFilter(BagStateResponse Response, Item.CategoryEnum selectedCategory) {
		Filter = selectedCategory;
		// Clears only the bag list. The merchant list in Container is left as it is.
		while (ContainerZaino.childCount > 0) {
			Transform ch = ContainerZaino.GetChild(0);
			ch.SetParent(null);
			Destroy(ch.gameObject);
		}

		// A category not named here leaves the previous UICategory text in place.
		switch (Filter) {
			case Item.CategoryEnum.Generic: UICategory.text = "Strumenti base"; break;
			case Item.CategoryEnum.Capture: UICategory.text = "Strumenti per la cattura"; break;
			case Item.CategoryEnum.Moves: UICategory.text = "MT e MN"; break;
			case Item.CategoryEnum.Quests: UICategory.text = "Oggetti generici"; break;
			case Item.CategoryEnum.Specials: UICategory.text = "Oggetti speciali"; break;
		}

		UIGold.text = Response.Money + " Monete";
		foreach (var i in Response.Items) {
			// Only items in the selected category get a button.
			if (i.Category != Filter) {
				continue;
			}
			Transform el = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, ContainerZaino);
			el.GetComponent<UIItemButton>().Set(i.Name, i.MaxQuantity, i.Icon);
			el.GetComponent<Button>().onClick.AddListener(() => OnSelectItemFromMyBag(i));
		}
	}

	/// <summary>
	/// String form for UI buttons. An unknown name is logged and falls back to Generic.
	/// </summary>
	public void SetFilter(string name) {
		switch (name) {
			case "capture": SetFilter(LastServerResponse.Data.YourBag, Item.CategoryEnum.Capture); break;
			case "generic": SetFilter(LastServerResponse.Data.YourBag, Item.CategoryEnum.Generic); break;
			case "moves": SetFilter(LastServerResponse.Data.YourBag, Item.CategoryEnum.Moves); break;
			case "quests": SetFilter(LastServerResponse.Data.YourBag, Item.CategoryEnum.Quests); break;
			case "specials": SetFilter(LastServerResponse.Data.YourBag, Item.CategoryEnum.Specials); break;
			default: Debug.LogError("[BAG] category not found: " + name); SetFilter(LastServerResponse.Data.YourBag, Item.CategoryEnum.Generic); break;
		}
	}

	public void OnSelectItemFromMyBag(Item Item) {
		if (!Item.Sellable) {
			ShowAlert("Questo oggetto non può essere venduto", "Attenzione");
			return;
		}
		// The item's MaxQuantity is passed as the largest amount that may be sold.
		this.MenuItemPreview.OpenForSell(Item, EntityId, (int)Item.MaxQuantity, (result, q) => {
			if (result.OperationResult == MarketOperationResponse.OperationResultEnum.BuyOK) {
				LastServerResponse.Data.YourBag = result.YourBag;
				ClearUI();
				StartCoroutine(UpdateUI());
			}
		});
		this.MenuItemPreview.Open();
	}

	protected override IEnumerator UpdateUI() {

		if (LastServerResponse == null || LastServerResponse.IsError()) {
			SetMessage("Si è verificato un errore.");
			yield return new WaitForSeconds(4f);
			MenuToggler.SetVisible(false);
			yield break;
		}
		// The merchant's stock is read from Data.Bag, and the player's own bag from Data.YourBag.
		foreach (var i in LastServerResponse.Data.Bag.Items) {
			Transform el = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, Container);
			el.GetComponent<UIItemButton>().Set(i.Name, i.MaxQuantity, i.Icon);
			el.GetComponent<Button>().onClick.AddListener(() => OnSelectItemFromMerchant(i));
		}

		// Applies the current Filter again, which rebuilds the bag list and the gold text.
		SetFilter(LastServerResponse.Data.YourBag, Filter);

		LoadingPanel.SetVisible(false);

	}

	/// <summary>
	/// Clears both lists. Callers run this before UpdateUI because UpdateUI only adds rows.
	/// </summary>
	protected override void ClearUI() {
		while (Container.childCount > 0) {
			Transform ch = Container.GetChild(0);
			ch.SetParent(null);
			Destroy(ch.gameObject);
		}
		while (ContainerZaino.childCount > 0) {
			Transform ch = ContainerZaino.GetChild(0);
			ch.SetParent(null);
			Destroy(ch.gameObject);
		}
	}

}
