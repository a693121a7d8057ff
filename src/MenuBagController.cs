/*
 * Shows the player's bag as item buttons for one category at a time, plus the money total.
 * UpdateData fetches the bag state into LastServerResponse, or SetDataForUI fills it from JSON.
 * UpdateUI then rebuilds the list through SetFilter with the stored Filter. Picking an item opens
 * MenuItemPreview for use, and the use result either adjusts that one button or asks for a full
 * refresh.
 */
using System.Collections;
using System.Collections.Generic;
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol.Actions;
using BattleLib.Protocol.Game;
using BattleLib.Protocol.UserIdentity;
using Newtonsoft.Json;
using static ServerScript;
using UnityEngine;
using UnityEngine.UI;

public class MenuBagController : BasicController {

    /// <summary>
    /// Last bag state received; UpdateUI and SetFilter both stop early while it is null or holds an
    /// error.
    /// </summary>
    ServerResponseHolder<BagStateResponse> LastServerResponse;

    public Transform Container;
    public Text UIGold;
    public Transform ListItemPrefab;
    public MenuItemPreview MenuItemPreview;
    public Item.CategoryEnum Filter;
    public Text UICategory;

    public override void SetDataForUI(string data) {
        LastServerResponse.Data = JsonConvert.DeserializeObject<BagStateResponse>(data);
        StartCoroutine(UpdateUI());
    }

    protected override IEnumerator UpdateData() {
        LoadingPanel.SetVisible(true);
        var response = new ServerResponseHolder<BagStateResponse>();

        yield return ServerScript.Server.GetBag(Identity.Id, response);

        LastServerResponse = response;
    }

    public void OnSelectItem(Transform obj, Item Item) {
        SystemAudio.Instance.PlayCursor();
        
        // The callback is registered before Open so it is in place when the preview opens. On a
        // successful use it subtracts the used quantity q from MaxQuantity and relabels the
        // button: 3 with q 1 shows 2, while 1 with q 1 reaches 0 and the button is removed.
        MenuItemPreview.OpenForUse(Item, (UseItemResponse result, int q) => {
            if (Item.MaxQuantity > 0 && result.Result)
            {
                Item.MaxQuantity-=(uint)q;
                obj.GetComponent<UIItemButton>().Set(Item.Name, Item.MaxQuantity, Item.Icon);
                if (Item.MaxQuantity <= 0)
                {
                    obj.SetParent(null);
                    Destroy(obj.gameObject);
                }
            }

            // Reloads are checked whether or not the use succeeded, and each BagUpdate entry
            // requests a refresh.
            foreach (var reload in result.Reloads)
            {
                if (reload.Motivation == UseItemResponse.ReloadMotivationEnum.BagUpdate)
                {
                    RequestRefresh("Attendere");
                }
            }
        });

        MenuItemPreview.Open();
    }

    protected override IEnumerator UpdateUI() {

        if (LastServerResponse == null || LastServerResponse.IsError()) {
            SetMessage("Si è verificato un errore.");
            yield return new WaitForSeconds(4);
            MenuToggler.SetVisible(false);
            yield break;
        }

        UIGold.text = LastServerResponse.Data.Money + " Monete";

        // Rebuilds the list with the category already held in Filter, so the last selected tab
        // survives a refresh.
        SetFilter(Filter);

        LoadingPanel.SetVisible(false);

    }

    /// <summary>
    /// Maps a category name to the enum, e.g. "moves" selects Moves; an unknown name is logged and
    /// falls back to Generic.
    /// </summary>
    public void SetFilter(string name)
    {
        if (name == "capture") SetFilter(Item.CategoryEnum.Capture);
        else if (name == "generic") SetFilter(Item.CategoryEnum.Generic);
        else if (name == "moves") SetFilter(Item.CategoryEnum.Moves);
        else if (name == "quests") SetFilter(Item.CategoryEnum.Quests);
        else if (name == "specials") SetFilter(Item.CategoryEnum.Specials);
        else {
            Debug.LogError("[BAG] category not found: " + name);
            SetFilter(Item.CategoryEnum.Generic);
        }
    }

    public void SetFilter(Item.CategoryEnum selectedCategory)
    {
        // Filter is stored before the data check, so a category chosen while data is missing is
        // applied by the next UpdateUI.
        Filter = selectedCategory;

        if (LastServerResponse == null || LastServerResponse.IsError())  return;

        // Each child is detached before Destroy; otherwise childCount would not drop until the end
        // of the frame and this loop would never end.
        while (Container.childCount > 0) {
            Transform child = Container.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        // A category outside these five cases leaves the header text as it was.
        switch (Filter)
        {
            case Item.CategoryEnum.Generic:
                UICategory.text = "Strumenti base";
                break;
            case Item.CategoryEnum.Capture:
                UICategory.text = "Strumenti per la cattura";
                break;
            case Item.CategoryEnum.Moves:
                UICategory.text = "MT e MN";
                break;
            case Item.CategoryEnum.Quests:
                UICategory.text = "Oggetti generici";
                break;
            case Item.CategoryEnum.Specials:
                UICategory.text = "Oggetti speciali";
                break;
        }

        RectTransform contentRect = Container.GetComponent<RectTransform>();

        foreach (Item Item in LastServerResponse.Data.Items)
        {
            if (Item.Category != Filter) continue;
            
            Transform obj = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, Container);
            obj.GetComponent<UIItemButton>().Set(Item.Name, Item.MaxQuantity, Item.Icon);

            // The lambda captures this iteration's obj and Item, so each button opens its own
            // item.
            obj.GetComponent<Button>().onClick.AddListener(() => OnSelectItem(obj, Item));
        }
    }

    protected override void ClearUI() {
        UICategory.text = string.Empty;
        while (Container.childCount > 0) {
            Transform child = Container.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }

}
