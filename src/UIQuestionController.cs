/*
 * Question box that builds one button per label. Clicking a button hides the box and passes that
 * label to the callback. Set only fills the box, so callers call Show afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIQuestionController : UIAlertController {

	public Button ButtonPrefab;
	public Transform ButtonsContainer;

	public void Set(string Message, string Title, string[] Buttons, Action<string> Callback) {
			
		// Buttons from the previous question are removed before the new ones are made.
		while (ButtonsContainer.childCount > 0) {
			Transform ch = ButtonsContainer.GetChild(0);
			ch.SetParent(null);
			Destroy(ch.gameObject);
		}

		for (int i = 0; i < Buttons.Length; i++) {
			Button btnObj = Instantiate(ButtonPrefab, ButtonsContainer.position, Quaternion.identity, ButtonsContainer);
			// The box is still hidden while its buttons are made, so the look-ups include inactive
			// objects.
			btnObj.GetComponentInChildren<Text>(true).text = Buttons[i];
			// The label is kept in the object's name, and the click handler reads it back from
			// there.
			btnObj.name = Buttons[i];
			btnObj.GetComponentInChildren<Button>(true).onClick.AddListener(() => {
				this.Hide();

				// btnObj is declared inside the loop, so each listener reports its own button.
				Callback(btnObj.name);
			});
		}
		// Calls the base two-argument Set to fill the message and title.
		Set(Message, Title);
	}


}
