/*
 * Alert box with a message and an optional title. Set fills the texts, and Alert also makes the
 * box visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAlertController : UIToggler {

	public Text UIText;
	public Text UITitle;

	public void Set(string Message, string Title = "Attenzione") {
		UIText.text = Message;
		// UITitle may be left unassigned, and then the title is skipped.
		if (UITitle != null) {
			UITitle.text = Title;
		}
	}

	public void Alert(string Message, string Title = "Attenzione") {
		Set(Message, Title);
		SetVisible(true);
	}
}
