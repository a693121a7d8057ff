/*
 * Describes one HTTP call to the game server and runs it as a Unity coroutine. The constructor
 * builds the URI from the ServerIp player preference, "/mc" and the given path. PutRequest,
 * PostRequest and GetRequest send it with JSON Accept and AuthToken headers and write the outcome
 * back into the same descriptor. Callers yield on one of them and then read AnyError,
 * ErrorDescription and Result.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkRequestAsync
{
    public NetworkRequestAsync(string URL, string PostData = "")
    {
        URI = PlayerPrefs.GetString("ServerIp") + "/mc" + URL;
        Data = PostData;
        Result = null;
        AnyError = false;
        // Until a request finishes, Result is null and ErrorDescription holds a placeholder text.
        ErrorDescription = "Not done yet.";
    }

    public string URI { get; set; }
    public string Result { get; private set; }
    public bool AnyError { get; private set; }
    public string ErrorDescription { get; private set; }

    public string Data { get; private set; }

    public static IEnumerator PutRequest(NetworkRequestAsync RequestDescriptor)
    {

        WWWForm form = new WWWForm();
        form.AddField("data", RequestDescriptor.Data);


        // The payload goes in a single form field named data; for PUT the encoded form bytes are
        // sent as the raw body.
        using (UnityWebRequest www = UnityWebRequest.Put(RequestDescriptor.URI, form.data))
        {
            www.SetRequestHeader("Accept", "application/json");
            www.SetRequestHeader("AuthToken", GameConfig.MyUserId());
            yield return www.Send();

            // Network failures keep Unity's error text, and HTTP failures store only the status
            // code as text, such as "404"; Result is set only on success and stays null otherwise.
            RequestDescriptor.AnyError = www.isNetworkError || www.isHttpError;
            if (www.isNetworkError)
            {
                RequestDescriptor.ErrorDescription = www.error;
            }
            else if (www.isHttpError)
            {
                RequestDescriptor.ErrorDescription = "" + www.responseCode;
            }
            else
            {
                RequestDescriptor.Result = www.downloadHandler.text;
            }
        }

    }

    public static IEnumerator PostRequest(NetworkRequestAsync RequestDescriptor)
    {
        WWWForm form = new WWWForm();
        form.AddField("data", RequestDescriptor.Data);


        using (UnityWebRequest www = UnityWebRequest.Post(RequestDescriptor.URI, form))
        {
            www.SetRequestHeader("Accept", "application/json");
            www.SetRequestHeader("AuthToken", GameConfig.MyUserId());
            yield return www.Send();

            RequestDescriptor.AnyError = www.isNetworkError || www.isHttpError;
            if (www.isNetworkError)
            {
                RequestDescriptor.ErrorDescription = www.error;
            }
            else if (www.isHttpError)
            {
                RequestDescriptor.ErrorDescription = "" + www.responseCode;
            }
            else
            {
                RequestDescriptor.Result = www.downloadHandler.text;
            }
        }
    }

    public static IEnumerator GetRequest(NetworkRequestAsync RequestDescriptor)
    {
        // GET appends Data verbatim after "?", so it must already be a URL-encoded query such as
        // "id=5"; with the default empty Data the URL ends in a bare "?".
        using (UnityWebRequest www = UnityWebRequest.Get(RequestDescriptor.URI + "?" + RequestDescriptor.Data))
        {
            www.SetRequestHeader("Accept", "application/json");
            www.SetRequestHeader("AuthToken", GameConfig.MyUserId());
            yield return www.Send();

            if (www.isNetworkError)
            {
                // Of the three request types, only GET logs network errors to the console.
                Debug.Log("Error " + www.error);
            }

            RequestDescriptor.AnyError = www.isNetworkError || www.isHttpError;
            if (www.isNetworkError)
            {
                RequestDescriptor.ErrorDescription = www.error;
            }
            else if (www.isHttpError)
            {
                RequestDescriptor.ErrorDescription = "" + www.responseCode;
            }
            else
            {
                RequestDescriptor.Result = www.downloadHandler.text;
            }
        }
    }
}
