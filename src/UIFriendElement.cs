/*
 * Fills a friend list entry with a remote profile picture, name and level. A status dot is green
 * when online and gray otherwise. `SetElement` unpacks a friend response into `SetRaw`.
 */
using BattleLib.Protocol.Friends;
using UnityEngine;
using UnityEngine.UI;

public class UIFriendElement : MonoBehaviour
{
	public UIRemoteImage UIImage;
	public Text UIName;
	public Text UILevel;
	public Image UIStatus;

	public void SetRaw(string ProfilePic, string Name, int Level, bool IsOnline)
	{
		this.UIImage.SetImage(ProfilePic);
		this.UIName.text = Name;
		// Shows the level as "Livello 12" for level 12.
		this.UILevel.text = "Livello " + Level;
		this.UIStatus.color = ((!IsOnline) ? Color.gray : Color.green);
	}

	public void SetElement(FriendsResponse.Friend friend)
	{
		this.SetRaw(friend.ProfilePicture, friend.Name, friend.Level, friend.IsOnline);
	}
}
