/*
 * Runs the login screen: on start it fills the fields from saved values and, if a token is stored,
 * tries a token login, while StartLogin offers credential and Google sign-in. Every path shows
 * LoadingPanel while it works, and the token and credential paths refuse to begin while the panel
 * is already visible, so the panel doubles as a lock against overlapping logins. A successful
 * reply sets the returned token on ServerScript.Server and in PlayerPrefs, sets
 * ServerScript.Identity and loads the player-creation scene when the squad is empty, or the map
 * scene otherwise. Most failures show a message for four seconds and then hide the panel.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Linq;
using BattleClient.Remote;
using BattleLib.Core;
using BattleLib.Protocol.UserIdentity;

public class LoginController : MonoBehaviour
{
    public InputField txtUsername;
    public InputField txtPassword;
    public UIToggler LoadingPanel;

    public Text About;

    /// <summary>
    /// Passed to LCGoogleLoginBridge.InitWithClientID in Start, before any other Google call made
    /// here.
    /// </summary>
    public string GoogleWebClientId = "YOUR_GOOGLE_WEB_CLIENT_ID";

    /// <summary>
    /// Logs the text and writes it into the child object named Text under LoadingPanel, so every
    /// status and error message appears inside the loading panel; the panel needs such a child with
    /// a Text component or this throws. Callers decide separately whether the panel is visible.
    /// </summary>
    private void SetMessage(string Message)
    {
        Debug.Log(Message);
        LoadingPanel.transform.Find("Text").GetComponent<Text>().text = Message;
    }

    private void Start()
    {
        // The bridge is initialised first because IsLoggedIn and the silent login below depend on
        // it.
        LCGoogleLoginBridge.InitWithClientID(GoogleWebClientId);

        string username = PlayerPrefs.GetString("login_username", string.Empty);
        string password = PlayerPrefs.GetString("login_password", string.Empty);

        txtUsername.text = username;
        txtPassword.text = password;

        // A token saved by an earlier successful login lets the player get in without typing
        // credentials.
        string token = PlayerPrefs.GetString("login_token", string.Empty);

        if(!token.Equals(string.Empty))
        {
            // Started by name; it runs up to its first wait at once, so the loading panel is
            // already visible when Start continues.
            StartCoroutine("LoginWithToken", token);
        }

        if (LCGoogleLoginBridge.IsLoggedIn())
        {
            // A Google session with no stored token is signed out, so the player has to choose a
            // login method again instead of being let in by Google alone.
            if (token.Equals(string.Empty))
            { 
                LCGoogleLoginBridge.LogoutUser();
            }
            else
            {
                // The token login started above has already shown the loading panel, which works
                // as a lock: the silent Google login continues only while the panel is hidden.
                LCGoogleLoginBridge.LoginUserSilent((bool loggedIn) =>
                {
                    if (!LoadingPanel.IsActive())
                    {
                        StartCoroutine(ContinueLoginWithGoogle(loggedIn));
                    }
                });             
            }

        }

        About.text = "Version " + Application.version;
    }

    /// <summary>
    /// Takes a type string: storedtoken retries the saved token and does nothing if none is saved,
    /// credentials uses the two input fields, and google starts the Google flow. Any other string
    /// does nothing.
    /// </summary>
    public void StartLogin(string Type)
    {
        switch(Type)
        {
            case "storedtoken":
                string token = PlayerPrefs.GetString("login_token", string.Empty);

                if(!token.Equals(string.Empty))
                {
                    StartCoroutine("LoginWithToken", token);
                }

                break;

            case "credentials":
                StartCoroutine(LoginWithCredentials());
                break;

            case "google":
                LoginWithGoogle();
                break;
        }
    }

    /// <summary>
    /// Logs in by sending the saved token as the Password of a Token-type request. The
    /// visible-panel check turns it into a no-op while another login is running, and an empty token
    /// also ends it before the panel appears.
    /// </summary>
    private IEnumerator LoginWithToken(string token)
    {
        if (LoadingPanel.IsActive())
        {
            yield break;
        }

        if(string.IsNullOrEmpty(token))
        {
            yield break;
        }

        LoadingPanel.SetVisible(true);

        // The token is set on the server object before the request, so the login call goes out
        // carrying it.
        ServerScript.Server.SetAuthToken(token);

        ServerResponseHolder<LoginResponse> response = new ServerResponseHolder<LoginResponse>();
        yield return ServerScript.Server.Login(new LoginRequest()
                                                    {
            GameVersion = Application.version,
            AccountType = LoginRequest.AccountTypeEnum.Token,
            Email = string.Empty,
            GoogleToken = string.Empty,
            GoogleUserID = string.Empty,
            Password = token

        }, response);

        // Error code 426 gets the update-required message and any other error gets the
        // connection-error message; in both cases the stored token is kept, so a later retry can
        // use it.
        if(response.IsError())
        {
            if(response.ErrorCode == 426)
            {
                SetMessage("E' necessario effettuare l'aggiornamento per procedere.");
            }
            else
            {
                SetMessage("Si è verificato un errore di connessione.");
            }

            yield return new WaitForSeconds(4);
            LoadingPanel.SetVisible(false);
            yield break;
        }

        if(response.Data != null)
        {
            if(response.Data.State == LoginResponse.ResponseStateEnum.OK)
            {
                // The IdToken from the reply replaces the token that was sent and is saved, so the
                // next start uses the newest one.
                ServerScript.Server.SetAuthToken(response.Data.IdToken);

                Debug.Log("Login OK! Bentornato " + response.Data.Trainer.Name);
                ServerScript.Server.SetAuthToken(response.Data.IdToken);
                PlayerPrefs.SetString("login_token", response.Data.IdToken);
                PlayerPrefs.Save();

                ServerScript.Identity = response.Data.Trainer;

                Debug.Log("Squad has " + response.Data.Trainer.Squad.Count);

                // A squad count of 0 sends the trainer to player creation; a count of one or more
                // goes to the map.
                if (response.Data.Trainer.Squad.Count == 0)
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Scenes/CreatePlayer");
                }
                else
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Scenes/MapScene");
                }
            }
            else
            {
		// A rejected token is cleared both on the server object and in PlayerPrefs, so the next
		// start does not retry it. The state then picks the message, and a state not listed here
		// leaves the previous panel text in place.
		ServerScript.Server.SetAuthToken(string.Empty);
                PlayerPrefs.SetString("login_token", string.Empty);

                switch (response.Data.State)
                {
                    case LoginResponse.ResponseStateEnum.NoAccount:
                        SetMessage("Nessun account trovato!");
                        break;

                    case LoginResponse.ResponseStateEnum.NeedData:
                        SetMessage("Questo account non è completo, servono altri dati. Contatta l'assistenza per maggiori informazioni");
                        break;

                    case LoginResponse.ResponseStateEnum.Blocked:
                        SetMessage("Questo account è stato bloccato. Contatta l'assistenza per maggiori informazioni.");
                        break;

                    case LoginResponse.ResponseStateEnum.Unknow:
                        SetMessage("Si è verificato un errore sconosciuto. Contatta l'assistenza per maggiori informazioni.");
                        break;
                }

                yield return new WaitForSeconds(4);
                LoadingPanel.SetVisible(false);
                yield break;
            }
        }
        else
        {
	    // A reply with neither an error nor data clears the token the same way, but hides the
	    // panel at once without showing any message.
	    ServerScript.Server.SetAuthToken(string.Empty);
            PlayerPrefs.SetString("login_token", string.Empty);
            LoadingPanel.SetVisible(false);
        }
    }

    /// <summary>
    /// The panel is shown before the Google dialog so that the token and credential logins refuse
    /// to start in the meantime; the bridge callback passes its result on to
    /// ContinueLoginWithGoogle.
    /// </summary>
    private void LoginWithGoogle()
    {
        LoadingPanel.SetVisible(true);
        SetMessage("Attendere\nSto entrando con Google");

        LCGoogleLoginBridge.LoginUserBasic((bool loggedIn) =>
        {
            SetMessage("Attendere\nCi sono quasi!");
            StartCoroutine(ContinueLoginWithGoogle(loggedIn));
        });
    }

    /// <summary>
    /// Shared by the interactive Google login and the silent one started from Start. It shows the
    /// panel itself because the silent path arrives here with the panel hidden. A failed Google
    /// sign-in ends after a four-second message.
    /// </summary>
    private IEnumerator ContinueLoginWithGoogle(bool loggedIn)
    {
        LoadingPanel.SetVisible(true);

        if (!loggedIn)
        {
            SetMessage("Si è verificato un errore di autenticazione.");
            yield return new WaitForSeconds(4);
            LoadingPanel.SetVisible(false);
            yield break;
        }

        ServerResponseHolder<LoginResponse> response = new ServerResponseHolder<LoginResponse>();
        // The Google ID token goes into both GoogleToken and Password, together with the profile
        // data from the bridge, and the reply is handled by HandleResponse just like a credential
        // login.
        yield return ServerScript.Server.Login(new NewAccountRequest() 
                                                    {
            GameVersion = Application.version,
            AccountType = LoginRequest.AccountTypeEnum.Google,
            GoogleUserID = LCGoogleLoginBridge.GSIUserID(),
            GoogleToken = LCGoogleLoginBridge.GSIIDUserToken(),
            Password = LCGoogleLoginBridge.GSIIDUserToken(),
            Email = LCGoogleLoginBridge.GSIEmail(),
            Name = LCGoogleLoginBridge.GSIUserName(),
            PhotoUrl = LCGoogleLoginBridge.GSIPhotoUrl()

        }, response);

        yield return HandleResponse(response);
    }

    /// <summary>
    /// Checks the trimmed fields in order (username empty, username shorter than 6, password empty,
    /// password shorter than 6) and stops at the first failure with a four-second message. For
    /// example, a username abcde of five characters fails the second check and no request is sent.
    /// </summary>
    private IEnumerator LoginWithCredentials()
    {
        if (LoadingPanel.IsActive())
        {
            yield break;
        }

        var username = this.txtUsername.text.Trim();
        var password = this.txtPassword.text.Trim();

        if (string.IsNullOrEmpty(username))
        {
            SetMessage("Il campo username deve essere compilato!");
            LoadingPanel.SetVisible(true);
            yield return new WaitForSeconds(4);
            LoadingPanel.SetVisible(false);
            yield break;
        }

        if (username.Length < 6)
        {
            SetMessage("Il campo username è troppo corto!");
            LoadingPanel.SetVisible(true);
            yield return new WaitForSeconds(4);
            LoadingPanel.SetVisible(false);
            yield break;
        }

        if (string.IsNullOrEmpty(password))
        {
            SetMessage("Il campo password deve essere compilato!");
            LoadingPanel.SetVisible(true);
            yield return new WaitForSeconds(4);
            LoadingPanel.SetVisible(false);
            yield break;
        }

        if (password.Length < 6)
        {
            SetMessage("Il campo password è troppo corto!");
            LoadingPanel.SetVisible(true);
            yield return new WaitForSeconds(4);
            LoadingPanel.SetVisible(false);
            yield break;
        }

        SetMessage("Attendere, sto entrando ... ");
        LoadingPanel.SetVisible(true);


        Debug.Log("Logging ...");
        ServerResponseHolder<LoginResponse> response = new ServerResponseHolder<LoginResponse>();
        // The username is sent in the Email field of a Basic-type request.
        yield return ServerScript.Server.Login(new NewAccountRequest()
                                                    {
            GameVersion = Application.version,
            AccountType = LoginRequest.AccountTypeEnum.Basic,
            Email = username,
            Password = password

        }, response);

        Debug.Log("Handling response ..");
        yield return HandleResponse(response);
    }


    /// <summary>
    /// Common end of the credential and Google logins. A missing Data is treated like an error. On
    /// OK it stores the token and identity and picks the scene the same way LoginWithToken does. On
    /// any other state it shows a message and hides the panel after four seconds, leaving the
    /// stored token as it was.
    /// </summary>
    protected IEnumerator HandleResponse(ServerResponseHolder<LoginResponse> response)
    {
        Debug.Log("Login done!");
        Debug.Log(response);

        if (response.IsError() || response.Data == null)
        {
            if(response.ErrorCode == 426)
            {
                SetMessage("E' necessario effettuare l'aggiornamento per procedere.");
            }
            else
            {
                SetMessage("Si è verificato un errore di connessione.");
            }

            yield return new WaitForSeconds(4);
            LoadingPanel.SetVisible(false);
            yield break;
        }

        if (response.Data.State == LoginResponse.ResponseStateEnum.OK)
        {
            // The welcome text goes into the panel just before the scene loads.
            SetMessage("Benvenuto " + response.Data.Trainer.Name + "!");
            Debug.Log("Login OK! Benvenuto " + response.Data.Trainer.Name);
            ServerScript.Server.SetAuthToken(response.Data.IdToken);

            PlayerPrefs.SetString("login_token", response.Data.IdToken);
            PlayerPrefs.Save();

            ServerScript.Identity = response.Data.Trainer;

            if (response.Data.Trainer.Squad.Count == 0)
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene("Scenes/CreatePlayer");
            }
            else
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene("Scenes/MapScene");
            }
        }
        else
        {
            switch(response.Data.State)
            {
                case LoginResponse.ResponseStateEnum.OK:
                    break;

                case LoginResponse.ResponseStateEnum.NoAccount:
                    SetMessage("I dati inseriti non sono validi.");
                    break;

                case LoginResponse.ResponseStateEnum.NeedData:
                    SetMessage("Il tuo account non ha un profilo valido associato. Effettua il login con un servizio social per crearlo.");
                    break;

                case LoginResponse.ResponseStateEnum.Blocked:
                    SetMessage("Questo account è stato bloccato. Per maggiori informazioni contatta il nostro centro assistenza.");
                    break;

                // Unknow and any state not listed above share the generic message.
                case LoginResponse.ResponseStateEnum.Unknow:
                default:
                    SetMessage("Si è verificato un errore sconosciuto.");
                    break;
            }

            yield return new WaitForSeconds(4);
            LoadingPanel.SetVisible(false);
        }
    }
}
