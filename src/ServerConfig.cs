using UnityEngine;
using BattleClient.Remote;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ServerConfig : MonoBehaviour
{
    Text about;

    // Use this for initialization
    void Start()
    {
        // Expects a Text on the same GameObject.
        about = GetComponent<Text>();
    }

    public void ConfirmFromInput(InputField Input)
    {
        ServerScript.Server = new Server(Input.text);
    }

    // Update is called once per frame
    void Update()
    {
        // Throws while ServerScript.Server is null.
        about.text = ServerScript.Server.GetServerAddress();
    }
}
