/*
 * Fills the description text of an egg button.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIEggButton : MonoBehaviour {

	public Text UIDescription;
	public Image UIImage;

	public void Set(string description, string image) {
		UIDescription.text = description;
	}

}
