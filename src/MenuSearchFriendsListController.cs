/*
 * Shows player search results one page at a time and fetches the next page when the list is
 * scrolled near its bottom. Search clears the list and the page counter, then SearchCoroutine
 * works out the next page from how many rows exist, calls the server and appends one button per
 * friend returned. OnScroll and the coroutine share IsSearching and LastRequestedPage, which keep
 * requests from overlapping or repeating a page. Picking a row passes the friend's id, name and
 * chat session to the friend actions menu.
 */
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol.Friends;
using BattleLib.Protocol.RPC;
using Newtonsoft.Json;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MenuSearchFriendsListController : BasicController {

	public Transform Container;
	public Transform ListItemPrefab;

	public UIFriendsAction MenuFriendActions;

	public ScrollRect UIScroller;

	bool IsSearching = false;

	/// <summary>
	/// -1 means no page has loaded yet, so page 0 always passes the check in SearchCoroutine.
	/// </summary>
	int LastRequestedPage = -1;

	public InputField UISearchText;

	public override void SetDataForUI(string data) {
	}

	void ResetSearch() {
		LastRequestedPage = -1;
		ClearUI();
	}

	internal override void OnEnable() {
		base.OnEnable();
		ClearUI();
		UISearchText.text = string.Empty;
	}
	protected override IEnumerator UpdateData() {
		yield break;
	}

	public void OnScroll() {
		// A vertical normalized position of 0 is the bottom, so this fires in the lowest fifth of
		// the list. It needs at least one row, so scrolling before any search starts nothing.
		if (UIScroller.verticalNormalizedPosition < 0.2f && Container.childCount > 0 && !IsSearching) {
			this.StartCoroutine(SearchCoroutine());
		}
	}


	IEnumerator SearchCoroutine() {
		if (IsSearching) {
			yield break;
		}
		if (string.IsNullOrEmpty(UISearchText.text)) {
			yield break;
		}
		int perPage = 20;
		// The page comes from the row count: 40 rows gives page 2. If page 2 held only 5 friends,
		// 45 rows still gives 2, which is not above LastRequestedPage, so no further request is
		// made.
		int p = Container.childCount / perPage;
		if (p <= LastRequestedPage) {
			yield break;
		}

		ServerResponseHolder<BattleLib.Protocol.Friends.SearchFriendsResponse> LastServerResponse = new ServerResponseHolder<BattleLib.Protocol.Friends.SearchFriendsResponse>();

		IsSearching = true;
		LoadingPanel.SetVisible(true);
		yield return ServerScript.Server.SearchFriends(new SearchFriendsRequest() {
			PerPage = perPage,
			Name = UISearchText.text,
			Page = p
		}, LastServerResponse);
		// The flag is cleared before the result is checked, so an error branch does not leave
		// later scrolls blocked.
		IsSearching = false;

		if (LastServerResponse == null || LastServerResponse.IsError()) {
			SetMessage("Si è verificato un errore.");
			yield return new WaitForSeconds(4f);
			MenuToggler.SetVisible(false);
			yield break;
		}

		if (LastServerResponse.Data.Response != SearchFriendsResponse.ResponseEnum.OK) {
			SetMessage(LastServerResponse.Data.Message);
			yield return new WaitForSeconds(4f);
			MenuToggler.SetVisible(false);
			yield break;
		}

		// The page is recorded only after an OK reply, so a page that failed can be asked for
		// again.
		LastRequestedPage = p;

		foreach (var i in LastServerResponse.Data.Friends) {
			Transform el = Instantiate(ListItemPrefab, Container.position, Quaternion.identity, Container);
			el.GetComponent<UIFriendElement>().SetElement(i);
			// The foreach variable is new on each pass, so each button's listener gets its own
			// friend.
			el.GetComponent<Button>().onClick.AddListener(() => OnSelectItem(i));
		}

		LoadingPanel.SetVisible(false);
	}



	public void Search() {
		ResetSearch();
		StartCoroutine(SearchCoroutine());
	}


	public void OnSelectItem(FriendsResponse.Friend Item) {
		SystemAudio.Instance.PlayCursor();
		MenuFriendActions.OpenFriend(Item.Id, Item.Name, Item.ChatSession);
	}

	protected override IEnumerator UpdateUI() {
		yield break;
	}

	protected override void ClearUI() {
		while (Container.childCount > 0) {
			Transform ch = Container.GetChild(0);
			// Destroy takes effect at the end of the frame. Detaching the child first lowers
			// childCount at once, which lets the loop end.
			ch.SetParent(null);
			Destroy(ch.gameObject);
		}
	}

}
