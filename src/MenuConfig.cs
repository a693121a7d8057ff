/*
 * Settings menu that keeps each toggle in a PlayerPrefs key. ClearUI reloads the toggles from the
 * stored values, and each Toggle method writes and saves its key, then calls Apply. Apply pushes
 * only audio volume and vSyncCount into the engine; the other stored settings are not applied
 * here. Logout drops the saved token and identity, then switches scenes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using static ServerScript;

public class MenuConfig : BasicController
{
	public Toggle UIVibrateOnAppear;

	public Toggle UIPrefretchDetails;

	public Toggle UIAudio;

	public Toggle UIVSync;

	public Toggle UIMenuAnimation;

	public override void SetDataForUI(string data)
	{
	}

	protected override void ClearUI()
	{
	    Load();
	}

    public void LeaveFeedback()
    {
        HockeyAppAndroid.ShowFeedbackForm();
    }

	protected override IEnumerator UpdateData()
	{
		yield break;
	}

	protected override IEnumerator UpdateUI()
	{
        yield break;
	}

	public void Logout()
	{
		StartCoroutine("LogoutAsync");
	}

	/// <summary>
	/// Empties and saves the stored login token, and clears the server auth token and Identity,
	/// before loading the Login scene and then unloading MapScene.
	/// </summary>
	private IEnumerator LogoutAsync()
	{
		SetMessage("Attendere\nSto uscendo");
        LoadingPanel.Show();

		PlayerPrefs.SetString("login_token", string.Empty);
		PlayerPrefs.Save();

		Server.SetAuthToken(string.Empty);
		Identity = null;

		yield return SceneManager.LoadSceneAsync("Scenes/Login");
		yield return SceneManager.UnloadSceneAsync("Scenes/MapScene");
	}

	public void ToggleVibrate()
	{
		PlayerPrefs.SetInt("vibrate", UIVibrateOnAppear.isOn ? 1 : 0);
		Debug.Log("Vibrate = " + UIVibrateOnAppear.isOn);
		PlayerPrefs.Save();

		Apply();
	}

	public void TogglePrefetch()
	{
		PlayerPrefs.SetInt("PrefretchDetails", UIPrefretchDetails.isOn ? 1 : 0);
		Debug.Log("PrefretchDetails = " + UIPrefretchDetails.isOn);
		PlayerPrefs.Save();

		Apply();
	}

	public void ToggleAudio()
	{
		PlayerPrefs.SetInt("config_audio", UIAudio.isOn ? 1 : 0);
		Debug.Log("config_audio = " + UIAudio.isOn);
		PlayerPrefs.Save();

		Apply();
	}

	public void ToggleVSync()
	{
		PlayerPrefs.SetInt("config_vsync", UIVSync.isOn ? 1 : 0);
		Debug.Log("config_vsync = " + UIVSync.isOn);
		PlayerPrefs.Save();

		Apply();
	}

	public void ToggleMenuAnim()
	{
		// Inverted compared with the other toggles: 0 is stored when the toggle is on, and Load
		// reads it back the same way.
		PlayerPrefs.SetInt("menu_anim", UIMenuAnimation.isOn ? 0 : 1);
		Debug.Log("Menu = " + UIMenuAnimation.isOn);
		PlayerPrefs.Save();

		Apply();
	}

	/// <summary>
	/// With no stored value, audio starts on and every other toggle starts off; for menu_anim, the
	/// default of 1 reads as off.
	/// </summary>
	public void Load()
	{
		UIVibrateOnAppear.isOn = PlayerPrefs.GetInt("vibrate", 0) == 1;
		UIPrefretchDetails.isOn = PlayerPrefs.GetInt("PrefretchDetails", 0) == 1;
		UIAudio.isOn = PlayerPrefs.GetInt("config_audio", 1) == 1;
		UIVSync.isOn = PlayerPrefs.GetInt("config_vsync", 0) == 1;
		UIMenuAnimation.isOn = PlayerPrefs.GetInt("menu_anim", 1) == 0;
	}

	/// <summary>
	/// Audio is all or nothing: volume 1 or 0. VSync is either every frame (1) or off (0).
	/// </summary>
	public void Apply()
	{
		if (UIAudio.isOn)
		{
			AudioListener.volume = 1;
		}
		else
		{
			AudioListener.volume = 0;
		}

		if (UIVSync.isOn)
		{
		    QualitySettings.vSyncCount = 1;
		}
		else
		{
		    QualitySettings.vSyncCount = 0;
		}
	}
}
