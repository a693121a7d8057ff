/*
 * Shows a badge's icon on a button: `Set` keeps the badge and loads a sprite named after the badge
 * picture's file name from the local badge icon folder.
 */
using System.IO;
using BattleLib.Core;
using UnityEngine;
using UnityEngine.UI;

public class UIBadgeButton : MonoBehaviour
{
	public Image Image;
	private Badge Badge;

	public void Set(Badge badge)
	{
		this.Badge = badge;
		string spriteName = Path.GetFileNameWithoutExtension(this.Badge.PictureUrl);
		// Only the file name of `PictureUrl` is used, without folder or extension, so
		// "a/b/gold.png" loads "Sprites/Icons/Items/Badges/gold".
		this.Image.sprite = GameResources.Load<Sprite>("Sprites/Icons/Items/Badges/" + spriteName);
	}
}
