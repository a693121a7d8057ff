/*
 * Holds one battle fighter's state and mirrors it onto the scene: property setters push name,
 * level, sprite and elevation changes to the Canvas UI and the Sprite child as they are assigned.
 * SetupFromRemote is the main entry, run as a coroutine with each server snapshot; it copies the
 * snapshot into these properties, rebuilds the move, party and bag lists, updates the status panel
 * and squad slots, then animates the HP and experience bars and sets the profile picture once both
 * finish. Sprite and Canvas must be set before any setter runs, as the change handlers read them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using BattleServer.Remote.Data;

public class BattleEntity : MonoBehaviour {

	public class Choice {
		public int Type;
		public int Value;
		public string[] Targets;
	}

	public string OwnerID { get; set;}
	public string EntityID { get; set;}
	public Choice SelectedChoice { get; set; }

	private int spriteIndex = 0;
	private int elevation = 0;
	private int level = 0;
	private float maxHp =0;
	private float hp = 0;

	private List<MoveDescriptor> moves = new List<MoveDescriptor>();
	private List<PartyElementDescriptor> party = new List<PartyElementDescriptor>();
	private List<BagItemDescriptor> items = new List<BagItemDescriptor>();

	/// <summary>
	/// Writes to the GameObject's name and the Name text on the Canvas.
	/// </summary>
	public string DisplayName { get { return name; } set { name = value; OnChangeName (value); } }

	/// <summary>
	/// Reloads the sprite only when the index differs, using the current IsShiny and IsFemale.
	/// </summary>
	public int SpriteIndex { get { return spriteIndex; } 
		set { 		
			if (spriteIndex != value) {
				spriteIndex = value; 
				OnChangeSprite (value, IsShiny, IsFemale);
			}
		} 
	}
	public int Elevation { get { return elevation; } set { if (elevation != value) { elevation = value; OnChangeElevation (elevation); } } }
	public int Level { get { return level;} set { level = value; OnChangeLevel(value); } }
	public float MaxHp { get { return maxHp;} set { maxHp = value; OnChangeStats ("MaxHp", value); } }
	public float Hp { get { return hp; } set { hp = value; OnChangeStats ("Hp", value); } }

	public Transform Sprite;

	// -----------------------------------------

	// just for pokemon
	public bool Catchable;
	public bool NeedChange;
	public bool Unswitchable;

	// per turn
	public bool HasChoiced = false;

	public List<MoveDescriptor> Moves { get {return moves;} private set { moves = value; }}
	public List<PartyElementDescriptor> Party { get {return party;} private set { party = value; }}
	public List<BagItemDescriptor> Items { get {return items;} private set { items = value; }}

	public bool IsShiny { get; private set; }
	public bool IsFemale { get; private set; }

	public UIToggler Canvas;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}
		
	public IEnumerator SetupFromRemote(RemoteBattleEntity remote)
	{
		// A fighter counts as dead when it has no entity id or a sprite index of 0; it hides the
		// Canvas below.
		bool IsDead = string.IsNullOrEmpty (remote.EntityID) || remote.SpriteIndex == 0;

		// Kept before overwriting so the bars can tell whether a different fighter took this slot.
		string oldid = EntityID;

		Debug.Log (remote.DisplayName + " owned by " + remote.OwnerID);
		NeedChange = remote.NeedChange;
		Catchable = remote.Catchable;
		OwnerID = remote.OwnerID;
		EntityID = remote.EntityID;
		DisplayName = remote.DisplayName;
		Level = remote.Level;
		MaxHp = remote.MaxHp;
		Hp = remote.Hp;
		Unswitchable = remote.Unswitchable;
		// Computed before IsShiny and IsFemale are overwritten, since it compares old against new.
		bool variantChanged = IsShiny != remote.IsShiny || IsFemale != (remote.Sex == 2);
		IsShiny = remote.IsShiny;
		IsFemale = remote.Sex == 2;
		// Index 0 is stored without a reload, so a fainted fighter keeps its last image and the
		// Hidden flag below hides it.
		if (remote.SpriteIndex != 0) {
			// The setter reloads the sprite only when the index changes, so a change of shininess
			// or sex alone on the same index is reloaded here.
			if (variantChanged && SpriteIndex == remote.SpriteIndex) {
				OnChangeSprite (SpriteIndex, IsShiny, IsFemale);
			}
			// IsShiny and IsFemale were already updated, so the setter loads the new index in its
			// new variant.
			SpriteIndex = remote.SpriteIndex;
		} else {
			spriteIndex = 0;
		}
		// Index 0 drives the Hidden flag, hiding the sprite of a fainted fighter.
		GetComponentInChildren<BattleSprite> ().SpriteAnimator.SetBool ("Hidden", SpriteIndex == 0);

		// per turn :
		HasChoiced = false;

		// sprite state changes :

		Elevation = remote.Elevation;
		// HasChoiced was cleared above, so it stays false unless the snapshot's choice is for turn
		// 1.
		if (remote.Choice != null) {
			HasChoiced = remote.Choice.Turn == 1; // é o turno atual
		}

		// ok, finished pokemon data, now let's get the diferent, real time pull datas!

		moves = new List<MoveDescriptor> ();
		// Null type entries are skipped, and a move with no types gets an empty array.
		foreach (RemoteMoveDescriptor move in remote.Moves) {
			List<MoveDescriptor.TypeDescriptor> descrs = new List<MoveDescriptor.TypeDescriptor> ();
			if (move.Types != null) {
				foreach (RemoteMoveDescriptor.TypesDescriptor type in move.Types) {
					if (type != null) {
						descrs.Add (new MoveDescriptor.TypeDescriptor {
							Name = type.Name,
							Color = type.Background
						});
					}
				}
			}

			moves.Add(new MoveDescriptor {
				DisplayName = move.DisplayName,
				PP = move.PP,
				PPMax = move.PPMax,
				Types = descrs.ToArray(),
				TargetType = move.TargetType,
				Accurancy = move.Accurancy,
				Power = move.Power,
				Description = move.Description
			});			
		}

		// Party and bag lists are rebuilt from scratch on each snapshot rather than merged.
		party = new List<PartyElementDescriptor> ();
		foreach (RemotePartyDescriptor p in remote.Party) {
			party.Add (new PartyElementDescriptor {
				SpriteIndex = p.SpriteIndex,
				IsShiny = p.IsShiny,
				Exp = p.Exp,
				MaxExp = p.MaxExp,
				Id = p.Id,
				DisplayName = p.DisplayName,
				Hp = p.Hp,
				Level = p.Level,
				MaxHp = p.MaxHp,
				Status = p.Status,
				StatusBackground = p.StatusBackground
			});
		}

		items = new List<BagItemDescriptor> ();
		foreach (RemoteItemDescriptor p in remote.Items) {
			items.Add (new BagItemDescriptor {
				Id = p.Id,
				Icon = p.Icon,
				Description = p.Description,
				Name = p.Name,
				Quantity = p.Quantity,
				Usable = p.Usable,
				OnlyAlive = p.OnlyAlive,
				TargetType = (BagItemDescriptor.TargetTypeEnum)p.TargetType
			});
		}

		// trainer status (same battlesprite)
		if (!string.IsNullOrEmpty (remote.StatusBackground)) {
			Color result;
			// The server sends the colour without "#", e.g. "FF0000" becomes "#FF0000".
			ColorUtility.TryParseHtmlString ("#" + remote.StatusBackground, out result);
			Canvas.transform.Find ("StatusPanel").GetComponent<Image> ().color = result;
			Canvas.transform.Find ("StatusPanel/Text").GetComponent<Text> ().text = remote.Status;
			Canvas.transform.Find ("StatusPanel").gameObject.SetActive (true);
		} else {
			Canvas.transform.Find ("StatusPanel").gameObject.SetActive (false);
		}

		// trainer (just for trainers!)
		Canvas.transform.Find ("Gender").GetComponent<Image> ().sprite = BattleLogic.Singleton.GendersIcon [remote.Sex];

		// Six squad slots: white for "NRM", the status colour otherwise, transparent past the
		// party, e.g. a party of 4 clears slots 5 and 6.
		for (int i = 0; i < 6; i++) {
			RawImage next = Canvas.transform.Find ("Squad/Slot" + (1 + i)).GetComponent<RawImage> ();
			if (i < party.Count) {
				Color color;
				if (Party [i].Status == "NRM") {
					color = Color.white;
				} else {
					ColorUtility.TryParseHtmlString ("#" + Party [i].StatusBackground, out color);
				}
				next.color = color;
			} else {
				next.color = new Color (0, 0, 0, 0);
			}
		}

		if (IsDead) {
			Canvas.Hide ();
		} else {
			Canvas.Show ();
			// animated HP & ExpBar
			BarController bar = Canvas.transform.Find ("HpBar").GetComponent<BarController> ();
			// The last argument is true when the entity id changed, marking a new fighter in this
			// slot.
			bar.SetValue (remote.Hp, remote.MaxHp, oldid != EntityID);

			BarController expbar = Canvas.transform.Find ("ExpBar").GetComponent<BarController> ();
			expbar.SetValue ((float)remote.TotalExp, (float)remote.ToNextLevel, oldid != EntityID);

			// The coroutine waits for the HP bar, then the experience bar, before setting the
			// profile picture.
			yield return bar.WaitForComplete ();
			yield return expbar.WaitForComplete ();

			if (remote.SpriteIndex != 0) {
				// With no picture, the big sprite for the index is used, e.g. "Sprites/Big/25";
				// http links pass through unchanged.
				if (remote.ProfilePic == string.Empty) {
					SetProfilePic (string.Format ("Sprites/Big/{0}", remote.SpriteIndex));
				} else {
					if (remote.ProfilePic.StartsWith ("http")) {
						SetProfilePic (remote.ProfilePic);
					} else {
						// Other names lose their extension, and names starting with "Trainer" are
						// looked up under "Faces", e.g. "Trainer12.png" gives "Faces/Trainer12".
						string path = remote.ProfilePic.Substring (0, remote.ProfilePic.Length - Path.GetExtension (remote.ProfilePic).Length);
					
						if (remote.ProfilePic.StartsWith ("Trainer")) { // it's trainer
							path = "Faces/" + path;
						}

						SetProfilePic (path);
					}
				}
			}
		}
		yield break;
	}

	private void SetProfilePic(string url) {
		Debug.Log ("Setting profile pic to " + url);
		Canvas.transform.Find ("ProfilePic").GetComponent<UIRemoteImage> ().SetImage (url);
	}

	public void OnChangeSprite(int value, bool shiny, bool female) {
		// Forwards to BattleSprite.SetSprite on the Sprite transform.
		Sprite.GetComponent<BattleSprite> ().SetSprite (value, shiny, female);
	}

	public void OnChangeElevation(int value) {
		// The Elevation integer on the sprite's Animator; BattleAnimation also sets it to
		// ReachLayer after an effect.
		Sprite.GetComponent<Animator> ().SetInteger("Elevation", value);
	}

	public void OnChangeName(string value) {
		Canvas.transform.Find ("Name").GetComponent<Text>().text = value;
	}

	public void OnChangeLevel(int value) {
		Canvas.transform.Find ("Level").GetComponent<Text>().text = "Lv. " + value.ToString ();
	}

	public void OnChangeStats(string statName, float value) {

	}
}
