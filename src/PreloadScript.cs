/*
 * Boot scene script that shows a waiting message, lets two frames finish rendering, then shows a
 * done message and loads the map scene asynchronously.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PreloadScript : MonoBehaviour
{
    public Text StateText;


    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine("LoadAssets");
    }

    IEnumerator LoadAssets()
    {
        StateText.text = "Attendere, ci vorrà solo un secondo!";
        yield return new WaitForEndOfFrame();


        yield return new WaitForEndOfFrame();


        StateText.text = "Fatto!";
        AsyncOperation mainScene = SceneManager.LoadSceneAsync("Scenes/MapScene");
        yield return mainScene;
    }
}
