using System.Linq;
using BattleLib.Core;
using BattleLib.Protocol;
using BattleLib.Protocol.UserIdentity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game Script
/// 
/// TrainerClassBox Script, visualize a trainer class
/// Can be a UI component
/// </summary>
public class TrainerClassBox : MonoBehaviour
{

	public Sprite NullSprite;
	public Image UIClassPreviewImage;
	public Text UIClassPreviewName;

	/// <summary>
	/// Gets or sets a value indicating whether this instance is locked.
	/// </summary>
	/// <value><c>true</c> if this instance is locked; otherwise, <c>false</c>.</value>
	public bool IsLocked { get; set; }

	public Text UIClassPreviewLevel;


	/// <summary>
	/// A locked slot wins over a definition; a null definition on an unlocked slot shows as a free
	/// slot. Only the owner's boxes are clickable.
	/// </summary>
	public void Set(TrainerClassDefinition definition, char sex, bool IsLocked, bool IsMe)
	{
		this.IsLocked = IsLocked;

		GetComponentInChildren<Button>().interactable = IsMe;

		if (IsLocked)
		{
			UIClassPreviewName.text = "Slot bloccato";
			UIClassPreviewImage.sprite = NullSprite;
			UIClassPreviewLevel.text = string.Empty;
		}
		else if (definition == null)
		{
			UIClassPreviewName.text = "Slot libero";
			UIClassPreviewImage.sprite = NullSprite;
			UIClassPreviewLevel.text = string.Empty;
		}
		else
		{
			string Image;
			// Any sex other than 'M' uses the female sprite list; an empty list gives a null name
			// and so a path ending in "/.png".
			if (sex == 'M')
				Image = definition.MaleOverworldSprite.FirstOrDefault();
			else
				Image = definition.FemaleOverworldSprite.FirstOrDefault();

			UIClassPreviewName.text = definition.Name;
			UIClassPreviewImage.sprite = GameResources.Load<Sprite>("Overworld/Trainers/" + Image + ".png");
			UIClassPreviewLevel.text = "di livello " + definition.Level;
		}
	}

}
