/*
 * Picks up launch values handed over by another Android app. The token, battle id, trainer id and
 * server address are read from the launching intent's extras, stored in PlayerPrefs, and shown in
 * every child Text. When the Java calls fail, as happens outside Android, the inspector's desktop
 * values and a placeholder token are stored instead.
 */
using UnityEngine;

using UnityEngine.UI;

public class SetupFromOtherApp : MonoBehaviour
{
    public string DesktopBattleId;
    public string DesktopTrainerId;
    public string DesktopServer = "http://localhost:12350";

    void Start()
    {
        var TokenId = PlayerPrefs.GetString("TokenId");
        var BattleId = PlayerPrefs.GetString("BattleId");
        var MyEmail = PlayerPrefs.GetString("MyEmail");
        var ServerIp = PlayerPrefs.GetString("ServerIp");
        try {
            var pluginClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = pluginClass.GetStatic<AndroidJavaObject>("currentActivity");
            var intent = activity.Call<AndroidJavaObject>("getIntent");
            var bundle = intent.Call<AndroidJavaObject>("getExtras");
            // The "trainerid" extra ends up under the MyEmail key.
            TokenId = bundle.Call<string>("getString", "token");
            BattleId = bundle.Call<string>("getString", "battleid");
            MyEmail = bundle.Call<string>("getString", "trainerid");
            ServerIp = bundle.Call<string>("getString", "serverip");
            PlayerPrefs.SetString("TokenId", TokenId);
            PlayerPrefs.SetString("BattleId", BattleId);
            PlayerPrefs.SetString("MyEmail", MyEmail);
            PlayerPrefs.SetString("ServerIp", ServerIp);
        } catch (System.Exception ex)
        {
            // Any failure in the Java call chain lands here, including a missing extras bundle,
            // whose null reference throws on the next call.
            Debug.LogError(ex);
            TokenId = "YOUR_AUTH_TOKEN";
            BattleId = DesktopBattleId;
            MyEmail = DesktopTrainerId;
            ServerIp = DesktopServer;
            PlayerPrefs.SetString("TokenId", TokenId);
            PlayerPrefs.SetString("BattleId", BattleId);
            PlayerPrefs.SetString("MyEmail", MyEmail);
            PlayerPrefs.SetString("ServerIp", ServerIp);
        }
        // Every Text under this object gets the same four-line summary.
        var texts = GetComponentsInChildren<Text>();
        foreach (var text in texts) {
            text.text = "Server: " + ServerIp + "\nMyEmail " + MyEmail + "\nTokenId " + TokenId + "\nBattleId " + BattleId;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
