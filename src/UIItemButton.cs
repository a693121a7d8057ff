/*
 * Fills an item button with its name, icon and quantity badge. Set takes a count and SetRaw takes
 * text. An empty icon name falls back to icon "0", and a zero count or empty text hides the badge.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIItemButton : MonoBehaviour {

	public Text UIName;
	public Image UIImage;
	public Transform UIQuantity;

	public Button Button { get; private set; }

	public object Tag;

	public void Set(string Name, uint Quantity, string Icon) {
		UIName.text = Name;
		// Only an exact empty string takes the fallback. A null icon goes to the else branch.
		if (Icon == string.Empty) {
			UIImage.overrideSprite = GameResources.GetItemsIcon("0");
		} else {
			UIImage.overrideSprite = GameResources.GetItemsIcon(Icon);
		}
		if (UIQuantity != null) {
			// A count of 0 hides the badge, so it is shown only for 1 or more.
			if (Quantity == 0) {
				UIQuantity.gameObject.SetActive(false);
			} else {
				// Concatenating with an empty string turns the number into text.
				UIQuantity.GetComponentInChildren<Text>().text = Quantity + string.Empty;
				UIQuantity.gameObject.SetActive(true);
			}
		}
	}

	public void SetRaw(string Name, string Quantity, string Icon) {
		UIName.text = Name;
		if (Icon == string.Empty) {
			UIImage.overrideSprite = GameResources.GetItemsIcon("0");
		} else {
			UIImage.overrideSprite = GameResources.GetItemsIcon(Icon);
		}
		if (UIQuantity != null) {
			// Null and empty text both hide the badge.
			if (string.IsNullOrEmpty(Quantity)) {
				UIQuantity.gameObject.SetActive(false);
			} else {
				UIQuantity.GetComponentInChildren<Text>().text = Quantity + string.Empty;
				UIQuantity.gameObject.SetActive(true);
			}
		}
	}

}
