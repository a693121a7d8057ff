/*
 * Shows a user's level and profile picture. Start applies the values set in the inspector, and
 * SetProfile replaces them later.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIUserPlate : MonoBehaviour
{
    public UIRemoteImage ProfilePicture;

    public int Level = 0;
    public string ProfilePictureURL;

    public Text LevelText;

	// Use this for initialization
	void Start ()
    {
        SetProfile(Level, ProfilePictureURL);
	}

    /// <summary>
    /// Level is stored so the field always matches the label.
    /// </summary>
    public void SetProfile( int Level, string ProfilePictureUrl )
    {
        this.Level = Level;
        LevelText.text = "Lv " + this.Level;
        ProfilePicture.SetImage(ProfilePictureUrl);
    }

    public void PlayCursor()
    {
        SystemAudio.Instance.PlayCursor();
    }
}
