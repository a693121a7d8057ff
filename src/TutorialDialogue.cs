using UnityEngine;

/// <summary>
/// Game Script
/// 
/// TutorialDialogue Script, used for tutorial trigger purpose
/// </summary>
public class TutorialDialogue : TalkDialogue
{
	public string TutorialID;
	public bool OpenOnEnable = true;


	/// <summary>
	/// Opens on enable, when OpenOnEnable is set, only while the tutorial has not been confirmed
	/// for this ID.
	/// </summary>
	public void OnEnable()
	{

		if (OpenOnEnable && CanBeOpened())
		{
			TalkSystem.Open(this);
		}
	}

	public void Open()
	{
		TalkSystem.Open(this);
	}

	/// <summary>
	/// Invoked by UIEffect on hide complete
	/// </summary>
	public void ConfirmTutorial()
	{
		// Marks this tutorial as seen for good; Save writes it at once so a crash does not show it
		// again.
		PlayerPrefs.SetInt("tutorial_" + TutorialID, 1);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Each tutorial is keyed by "tutorial_" plus its ID, so two dialogues with the same ID share
	/// one seen flag.
	/// </summary>
	public override bool CanBeOpened()
	{
		if (PlayerPrefs.GetInt("tutorial_" + TutorialID, 0) == 0)
			return true;
		else
			return false;

	}
}
