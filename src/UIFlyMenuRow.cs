/*
 * Fills a fly-destination row with an icon, a name and a readable building-type label in an
 * optional color. Monster icons come from the first frame of an animated sprite sheet. Other icons
 * come from the overworld folder.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIFlyMenuRow : MonoBehaviour
{
	public Image UIImage;
	public Text UIName;
	public Text UIBUildingType;

	public void SetRaw(string Image, string Name, string BuildingType, string optioncalColor = "#FFF")
	{
		// The code assumes such paths begin with "Monsters/", because it cuts that many leading
		// characters. For example, "Monsters/25.png" loads "Sprites/Animated/025.png".
		if (Image.Contains("Monsters"))
		{
			string spriteName = "Sprites/Animated/" + Image.Substring("Monsters/".Length).Replace(".png", string.Empty).PadLeft(3, '0') + ".png";
			Sprite[] sprites = GameResources.LoadAll<Sprite>(spriteName);
			if (sprites != null && sprites.Length > 0)
			{
				this.UIImage.sprite = sprites[0];
			}
			else
			{
				this.UIImage.sprite = null;
			}
		}
		else
		{
			this.UIImage.sprite = GameResources.Load<Sprite>("Overworld/" + Image);
		}
		this.UIImage.color = Color.white;
		this.UIName.text = Name;
		this.UIBUildingType.text = UIFlyMenuRow.Describe(BuildingType);
		Color color = Color.white;
		// The default "#FFF" parses as white. Any value that cannot be parsed also gives white.
		if (ColorUtility.TryParseHtmlString(optioncalColor, out color))
		{
			this.UIBUildingType.color = color;
		}
		else
		{
			this.UIBUildingType.color = Color.white;
		}
	}

	/// <summary>
	/// The match ignores case. Unknown types containing "dungeon" in any case become "Dungeon", and
	/// anything else is returned with its original spelling.
	/// </summary>
	public static string Describe(string BuildingType)
	{
		switch (BuildingType.ToLower())
		{
		case "hospital":
			return "Pokémon Center";
		case "market":
			return "Pokémon Market";
		case "raidtower":
			return "RAID";
		case "pokestop":
			return "Pokestop";
		case "battletower":
			return "Torre lotta";
		case "gym":
			return "Palestre Pokémon";
		default:
			if (BuildingType.ToLower().Contains("dungeon") || BuildingType.ToLower().Contains("Dungeon"))
			{
				return "Dungeon";
			}
			return BuildingType;
		}
	}
}
