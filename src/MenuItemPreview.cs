/*
 * Shows the details of one item and lets the player use it, buy it from a market or sell it to
 * one. Each OpenFor method sets the mode flags, the callback, the market id and the quantity
 * limits. UpdateUI reads that state to fill the texts and choose which buttons to show.
 * AddQuantity keeps the chosen amount within bounds, and the request methods start coroutines that
 * call the server and pass the response to the stored callback. One of the OpenFor methods must
 * run before the UI is drawn, because UpdateUI reads SelectedItem without a null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol;
using BattleLib.Protocol.Actions;
using BattleLib.Protocol.Game;
using BattleLib.Protocol.RPC;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuItemPreview : BasicController
{
    public Text UIName;
    public Text UIDescription;
    public Text UIStoreValue;
    public Image UIIcon;
    public Button UIButtonUsa;
    public Transform UIButtonPanel;
    public Button UIButtonCompra;
    public Button UIButtonSellAll;
    public MenuSquadController MonsterSelector;
    public MenuEvolve EvolveController;
    /// <summary>
    /// The item being shown. UpdateUI and every request method read it.
    /// </summary>
    public Item SelectedItem { get; set; }
    private bool EnableUse { get; set; }
    public string MarketEntityId { get; set; }
    private bool EnableBuy { get; set; } = false;
    private bool EnableSell { get; set; } = false;
    /// <summary>
    /// Upper limit for the chosen amount. 0 means there is no limit, which is how buy mode and use
    /// mode leave it.
    /// </summary>
    private int MaxQuantity = 0;
    /// <summary>
    /// Amount for the next buy or sell, despite the name. Each OpenForBuy and OpenForSell call
    /// resets it to 1.
    /// </summary>
    private int BuyQuantity = 1;
    /// <summary>
    /// Set only in buy and sell mode. It receives the server response and the quantity that was
    /// requested.
    /// </summary>
    private Action<MarketOperationResponse, int> CallbackBuyOrSell { get; set; }
    /// <summary>
    /// Set only in use mode. ConfirmUseItem always passes it a quantity of 1.
    /// </summary>
    private Action<UseItemResponse, int> CallbackUse { get; set; }

    /// <summary>
    /// Does nothing. This preview takes its data from the OpenFor methods instead.
    /// </summary>
    public override void SetDataForUI(string data)
    {

    }

    /// <summary>
    /// Hides any alert or loading panel still shown when the preview becomes active.
    /// </summary>
    internal override void OnEnable()
    {
        base.OnEnable();
        AlertController.Hide();
        LoadingPanel.Hide();
    }

    /// <summary>
    /// Use mode clears the market id, the limit and the market callback. It leaves the buy/sell
    /// button label and the sell-all button as they were.
    /// </summary>
    public void OpenForUse(Item Item, Action<UseItemResponse, int> Callback)
    {
        this.SelectedItem = Item;
        this.MaxQuantity = 0;
        this.MarketEntityId = String.Empty;
        this.EnableUse = true;
        this.EnableBuy = false;
        this.EnableSell = false;
        this.CallbackBuyOrSell = null;
        this.CallbackUse = Callback;
    }

    /// <summary>
    /// Buy mode starts at quantity 1 with MaxQuantity 0, so AddQuantity has no upper limit. It
    /// hides the sell-all button and sets the label to "Compra 1".
    /// </summary>
    public void OpenForBuy(Item Item, string MarketEntityId, Action<MarketOperationResponse, int> Callback)
    {
        this.SelectedItem = Item;
        this.MarketEntityId = MarketEntityId;
        this.EnableUse = false;
        this.EnableBuy = true;
        this.EnableSell = false;
        this.BuyQuantity = 1;
        this.MaxQuantity = 0;
        this.UIButtonCompra.GetComponentInChildren<Text>().text = "Compra " + this.BuyQuantity;
        this.UIButtonSellAll.gameObject.SetActive(false);
        this.CallbackBuyOrSell = Callback;
        this.CallbackUse = null;
    }
    
    /// <summary>
    /// Sell mode caps the amount at MaxQuantity, normally the owned count. For example, with 5
    /// owned, the quantity can go from 1 to 5, and sell-all sells all 5.
    /// </summary>
    public void OpenForSell(Item Item, string MarketEntityId, int MaxQuantity, Action<MarketOperationResponse, int> Callback)
    {
        this.SelectedItem = Item;
        this.MarketEntityId = MarketEntityId;
        this.EnableUse = false;
        this.EnableBuy = false;
        this.EnableSell = true;
        this.BuyQuantity = 1;
        this.MaxQuantity = MaxQuantity;
        this.UIButtonCompra.GetComponentInChildren<Text>().text = "Vendi " + this.BuyQuantity;
        this.UIButtonSellAll.gameObject.SetActive(true);
        this.CallbackBuyOrSell = Callback;
        this.CallbackUse = null;
    }

    protected override IEnumerator UpdateData()
    {
        yield break;
    }

    protected override IEnumerator UpdateUI()
    {
        this.UIName.text = this.SelectedItem.Name;
        this.UIDescription.text = this.SelectedItem.Description;
        // When Consumable is 0 the text says the item can't be sold; any other value shows
        // BasePrice in G.
        if (this.SelectedItem.Consumable == 0) {
            this.UIStoreValue.text = "<b>Non vendibile</b>";
        }
        else {
            this.UIStoreValue.text = "<b>Costo:</b> " + this.SelectedItem.BasePrice + " G";
        }
        this.UIButtonUsa.gameObject.SetActive(this.EnableUse);
        // The buy and sell modes share this one panel; what its main button does depends on
        // EnableSell.
        this.UIButtonPanel.gameObject.SetActive(this.EnableBuy || this.EnableSell);
        this.UIIcon.overrideSprite = GameResources.GetItemsIcon(this.SelectedItem.Icon);
        // Restores full opacity, since ClearUI hides the icon by setting its alpha to 0.
        this.UIIcon.color = new Color(1f, 1f, 1f, 1f);
        yield break;
    }

    protected override void ClearUI()
    {
        // Alpha 0 hides the icon without turning off its GameObject.
        this.UIIcon.color = new Color(1f, 1f, 1f, 0f);
        this.UIName.text = String.Empty;
        this.UIDescription.text = String.Empty;
        this.UIStoreValue.text = String.Empty;
        this.UIIcon.sprite = null;
        this.UIButtonUsa.gameObject.SetActive(false);
        this.UIButtonPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sends a use request for the item against the given target ids. Depending on the reloads in
    /// the response, it may open evolution, refresh the game view or start a battle.
    /// </summary>
    IEnumerator ConfirmUseItem(string ItemId, Item.TargetTypeEnum TargetType, params string[] TargetsId)
    {
        this.PlayCursor();
        var action = new UseItemRequest() {
            ItemId = ItemId,
            TargetType = TargetType,
            Targets = TargetsId
        };
        LoadingPanel.SetVisible(true);
        var holder = new ServerResponseHolder<UseItemResponse>();
        yield return ServerScript.Server.UseItem(ServerScript.Identity.Id, action, holder);
        LoadingPanel.SetVisible(false);
        if (holder != null) {
            if (!holder.IsError() && holder.Data != null) {
                var RewardBattleMapId = String.Empty;
                // Each reload asks for follow-up work. Evolution opens the evolve menu with the
                // reload's ID and options, PlayersUpdate queues a forced view refresh, and
                // ForcedEncounter takes the battle map id from Options[0]. NewMove and BagUpdate
                // need nothing here.
                if (holder.Data.Reloads.Length > 0) {
                    foreach (var reload in holder.Data.Reloads) {
                        switch (reload.Motivation) {
                            case UseItemResponse.ReloadMotivationEnum.Evolution:
                                EvolveController.OpenFor(reload.ID, reload.Options);
                                break;
                            case UseItemResponse.ReloadMotivationEnum.NewMove:
                                break;
                            case UseItemResponse.ReloadMotivationEnum.PlayersUpdate:
                                GameViewUpdater.PushAction((GameViewUpdater viewer) => viewer.ForceViewUpdate());
                                break;
                            case UseItemResponse.ReloadMotivationEnum.ForcedEncounter:
                                RewardBattleMapId = reload.Options[0];
                                break;
                            case UseItemResponse.ReloadMotivationEnum.BagUpdate:
                                break;
                        }
                    }
                }
                // The caller's callback runs before the message and before any battle starts, so
                // it can update its own lists first.
                if (this.CallbackUse != null) {
                    this.CallbackUse(holder.Data, 1);
                }
                if (!String.IsNullOrEmpty(holder.Data.Message)) {
                    this.ShowAlert(holder.Data.Message, "Attenzione");
                    LoadingPanel.Hide();
                }
                // The battle is started last, after every reload has been handled and the menu has
                // been hidden.
                if (RewardBattleMapId != String.Empty) {
                    MenuToggler.Hide();
                    Globals.StartBattle(RewardBattleMapId);
                }
            }
            else {
                this.PlayError();
                this.ShowAlert("Non è stato possibile usare questo oggetto, riprova in un secondo momento!", "Attenzione");
            }
        }
        else {
            this.PlayError();
            this.ShowAlert("Si è verificato un errore di connessione.", "Attenzione");
        }
    }

    /// <summary>
    /// Steps the amount by q and clamps it. With no limit, 1 plus -1 gives 0, which is raised back
    /// to 1. With a limit of 5, 4 plus 3 gives 7, which is lowered to 5. In use mode the value
    /// still changes, but no label is updated.
    /// </summary>
    public void AddQuantity(int q)
    {
        this.PlayCursor();
        this.BuyQuantity += q;
        if (this.MaxQuantity == 0) {
            if (this.BuyQuantity < 1) {
                this.BuyQuantity = 1;
            }
        }
        else {
            if (this.BuyQuantity < 1) {
                this.BuyQuantity = 1;
            }
            else if (this.BuyQuantity > this.MaxQuantity) {
                this.BuyQuantity = this.MaxQuantity;
            }
        }
        if (this.EnableBuy) {
            this.UIButtonCompra.GetComponentInChildren<Text>().text = "Compra " + this.BuyQuantity;
        }
        else if (this.EnableSell) {
            this.UIButtonCompra.GetComponentInChildren<Text>().text = "Vendi " + this.BuyQuantity;
        }
    }

    /// <summary>
    /// Handler for the shared buy/sell button. Sell mode sells BuyQuantity, and every other mode
    /// takes the buy path.
    /// </summary>
    public void RequestBuyItem()
    {
        if (this.EnableSell) {
            this.StartCoroutine(this.RequestSellItemCoroutine(this.SelectedItem, this.BuyQuantity));
        }
        else {
            this.StartCoroutine(this.RequestBuyItemCoroutine(this.SelectedItem, this.BuyQuantity));
        }
    }

    /// <summary>
    /// Sells the whole MaxQuantity in one request. It does nothing outside sell mode or when the
    /// limit is 0.
    /// </summary>
    public void RequestSellAll()
    {
        if (this.EnableSell && this.MaxQuantity > 0) {
            this.StartCoroutine(this.RequestSellItemCoroutine(this.SelectedItem, this.MaxQuantity));
        }
    }

    /// <summary>
    /// Sends a buy for QuantityToBuy to the market entity chosen in OpenForBuy. On success it
    /// passes the response and the quantity to CallbackBuyOrSell.
    /// </summary>
    IEnumerator RequestBuyItemCoroutine(Item Item, int QuantityToBuy)
    {
        this.PlayCursor();
        var request = new MarketOperationRequest {
            BuyRequest = new MarketBuyRequest {
                ItemId = Item.Id,
                Quantity = QuantityToBuy
            }
        };
        // The label adds " xN" only when more than one is bought, for example "Sto comprando
        // Pozione x3".
        this.SetMessage("Sto comprando " + Item.Name + (QuantityToBuy > 1 ? " x" + QuantityToBuy : string.Empty));
        LoadingPanel.SetVisible(true);
        var holder = new ServerResponseHolder<MarketOperationResponse>();
        yield return ServerScript.Server.EntityRPC<MarketOperationResponse>("Market", this.MarketEntityId, request, holder);
        LoadingPanel.SetVisible(false);
        // Stops before reading holder.Data, so Data is read only after a successful call.
        if (holder.IsError()) {
            this.ShowAlert("Si è verificato un errore di connessione, riprova più tardi.", "Attenzione");
            yield break;
        }
        // Only these three results are handled; any other value leaves the player with no alert.
        switch (holder.Data.OperationResult) {
            case MarketOperationResponse.OperationResultEnum.BuyOK:
                this.ShowAlert(holder.Data.Message, "Attenzione");
                SystemAudio.Instance.PlaySuccessBuy();
                if (this.CallbackBuyOrSell != null) {
                    this.CallbackBuyOrSell(holder.Data, QuantityToBuy);
                }
                LoadingPanel.Hide();
                break;
            case MarketOperationResponse.OperationResultEnum.BuyFailed:
                this.PlayError();
                this.ShowAlert(holder.Data.Message, "Attenzione");
                break;
            case MarketOperationResponse.OperationResultEnum.None:
                this.PlayError();
                this.ShowAlert("Mi spiace ma non ti voglio più vendere questo oggetto!", "Attenzione");
                break;
        }
    }

    /// <summary>
    /// Same flow as the buy coroutine, but the order goes in SellRequest. The result is read
    /// through the BuyOK and BuyFailed codes.
    /// </summary>
    IEnumerator RequestSellItemCoroutine(Item Item, int QuantityToSell)
    {
        var request = new MarketOperationRequest {
            SellRequest = new MarketBuyRequest {
                ItemId = Item.Id,
                Quantity = QuantityToSell
            }
        };
        this.SetMessage("Sto vendendo " + Item.Name + (QuantityToSell > 1 ? " x" + QuantityToSell : string.Empty));
        LoadingPanel.SetVisible(true);
        var holder = new ServerResponseHolder<MarketOperationResponse>();
        yield return ServerScript.Server.EntityRPC<MarketOperationResponse>("Market", this.MarketEntityId, request, holder);
        LoadingPanel.SetVisible(false);
        if (holder.IsError()) {
            this.PlayError();
            this.ShowAlert("Si è verificato un errore di connessione, riprova più tardi.", "Attenzione");
            yield break;
        }
        switch (holder.Data.OperationResult) {
            case MarketOperationResponse.OperationResultEnum.BuyOK:
                this.ShowAlert(holder.Data.Message, "Attenzione");
                SystemAudio.Instance.PlaySuccessBuy();
                if (this.CallbackBuyOrSell != null) {
                    this.CallbackBuyOrSell(holder.Data, QuantityToSell);
                }
                LoadingPanel.Hide();
                break;
            case MarketOperationResponse.OperationResultEnum.BuyFailed:
                this.PlayError();
                this.ShowAlert(holder.Data.Message, "Attenzione");
                break;
            case MarketOperationResponse.OperationResultEnum.None:
                this.PlayError();
                this.ShowAlert("Mi spiace ma non mi interessa comprare questo oggetto!", "Attenzione");
                break;
        }
        // After any handled result it waits two seconds and then hides the loading panel. The
        // connection-error path has already returned before this point.
        yield return new WaitForSeconds(2f);
        LoadingPanel.Hide();
    }

    /// <summary>
    /// Checks that the item can be used outside battle, then sorts by target type. OwnedMonster
    /// opens the squad selector and uses the item on the chosen monster's Id. OwnerTrainer targets
    /// the player's own identity Id straight away. Every other type plays the buzzer and shows an
    /// alert.
    /// </summary>
    public void RequestUseItem()
    {
        if (!this.SelectedItem.UsableOutside) {
            SystemAudio.Instance.PlayBuzzer();
            this.ShowAlert("Non puoi usare questo oggetto adesso!", "Attenzione");
            return;
        }
        switch (this.SelectedItem.TargetType) {
            case Item.TargetTypeEnum.None:
            case Item.TargetTypeEnum.EnemyMonster:
                SystemAudio.Instance.PlayBuzzer();
                this.ShowAlert("Non puoi usare questo oggetto adesso!", "Attenzione");
                break;
            case Item.TargetTypeEnum.OwnedMonster:
                SystemAudio.Instance.PlayCursor();
                this.MonsterSelector.OpenForSelection((Monster m) => {
                    this.StartCoroutine(this.ConfirmUseItem(this.SelectedItem.Id, this.SelectedItem.TargetType, m.Id));
                });
                break;
            case Item.TargetTypeEnum.OwnedSquad:
                SystemAudio.Instance.PlayBuzzer();
                this.ShowAlert("Non ancora implementato, sorry :(", "Attenzione");
                break;
            case Item.TargetTypeEnum.OwnerTrainer:
                SystemAudio.Instance.PlayCursor();
                this.StartCoroutine(this.ConfirmUseItem(this.SelectedItem.Id, this.SelectedItem.TargetType, ServerScript.Identity.Id));
                break;
        }
    }
}
