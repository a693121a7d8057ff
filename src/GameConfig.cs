/*
 * After a two-second wait, reads four launch values from the Android intent extras, stores them in
 * PlayerPrefs and loads the Playground scene. An exception anywhere in that chain, such as
 * getExtras returning null, is only logged. Because all four reads happen before any write, a
 * failure skips every write and the scene load. The static accessors read stored values back for
 * other code.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameConfig : MonoBehaviour
{
    // Start is called before the first frame update
    IEnumerator Start()
    {
        yield return new WaitForSeconds(2);
        this.Check();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void Check()
    {
        var tokenId = PlayerPrefs.GetString("TokenId");
        var battleId = PlayerPrefs.GetString("BattleId");
        var trainerId = PlayerPrefs.GetString("MyEmail");
        var serverip = PlayerPrefs.GetString("ServerIp");

        try
        {
            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            var intent = activity.Call<AndroidJavaObject>("getIntent");
            var extras = intent.Call<AndroidJavaObject>("getExtras");
            tokenId = extras.Call<string>("getString", "token");
            battleId = extras.Call<string>("getString", "battleid");
            trainerId = extras.Call<string>("getString", "trainerid");
            serverip = extras.Call<string>("getString", "serverip");
        
            PlayerPrefs.SetString("TokenId", tokenId);
            PlayerPrefs.SetString("BattleId", battleId);
            PlayerPrefs.SetString("MyEmail", trainerId);
            PlayerPrefs.SetString("ServerIp", serverip);
            
            
            Debug.Log("Identity is ok!");
            GoToBattle();
        }
        catch (System.Exception)
        {
            Debug.LogError("No identity");
        }
    }

    public void SetMyEmail(string value)
    {
        PlayerPrefs.SetString("MyEmail", value);
    }

    public void GoToBattle()
    {
        SceneManager.LoadScene("Playground");
    }

    /// <summary>
    /// Returns the value stored under the email key, which Check or SetMyEmail writes.
    /// </summary>
    public static string MyUserId()
    {
        return PlayerPrefs.GetString("MyEmail");
    }
    
    public static string AuthToken()
    {
        return PlayerPrefs.GetString("AuthToken");
    }
}
