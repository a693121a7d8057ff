/*
 * Keeps one persistent Server object for the whole game. The first instance to start creates it
 * from Host with the chosen gzip setting, survives scene loads, and sends the player to the Login
 * scene when no Identity is set. Any later instance destroys its own game object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using BattleClient.Remote;
using BattleLib.Core;
using UnityEngine.SceneManagement;

public class ServerScript : MonoBehaviour
{
    public bool EnableGzip;
    public string Host = "http://gameserver.example:12350";
    public string DevHost = "http://localhost.it:12350";
    public static Server Server { get; set; }
    public static Trainer Identity { get; internal set; }

    public void LeaveFeedback()
    {
        HockeyAppAndroid.ShowFeedbackForm();
    }

    // Use this for initialization
    void Start()
    {
        if (Server == null)
        {
            // Only the component is passed, but Unity keeps its whole game object across scene
            // loads.
            DontDestroyOnLoad(this);
            Server = new Server(this.Host);
            Server.EnableGzip = this.EnableGzip;
            Debug.Log("Server object creato " + Host);
            if (ServerScript.Identity == null)
            {
                
                if (SceneManager.GetActiveScene().name != "Login")
                {
                    SceneManager.LoadScene("Login");
                }
            }
        }
        else
        {
            Destroy(this.gameObject);
        }
        
    }

    // Update is called once per frame
    void Update()
    {
    }
}
