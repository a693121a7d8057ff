/*
 * Shows an image in a RawImage from either a web URL or a game resource path, with a placeholder
 * while it loads or when nothing usable arrives. SetImage starts a named coroutine that checks a
 * local cache, downloads the image when needed and stores the downloaded bytes back in that cache.
 * SetImage, the coroutine and Clear share the last shown URL and a downloading flag. Clear stops
 * the coroutine, releases downloaded textures and resets both. Disabling the component always
 * clears it, so the image must be set again after the component is re-enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static ServerScript;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class UIRemoteImage : MonoBehaviour
{
    public UnityEngine.UI.RawImage Destination;
    public Texture PlaceholderImage;
    /// <summary>
    /// When set, DefaultURL is loaded at Start.
    /// </summary>
    [SerializeField]
    public string DefaultURL;
    /// <summary>
    /// The last URL shown. SetImage and the coroutine skip a request for this same URL; the error
    /// path and Clear reset it so the URL can be loaded again.
    /// </summary>
    private string _lastUrl = String.Empty;
    /// <summary>
    /// True while a load runs. A coroutine started in the meantime exits at once, so its request is
    /// dropped rather than queued.
    /// </summary>
    private bool IsDownloading;
    public string URL { get; set; }
    void Start()
    {
        // Falls back to a RawImage on the same object when none was assigned.
        if (Destination == null)
            Destination = GetComponent<RawImage>();

        if (!String.IsNullOrEmpty(DefaultURL))
        {
            SetImage(DefaultURL);
        }
    }

    public void ShowPlaceholder()
    {
        Destination.texture = PlaceholderImage;
    }
    /// <summary>
    /// An empty URL shows the placeholder straight away. A new URL shows the placeholder and starts
    /// loading. A URL equal to the last one shown changes nothing.
    /// </summary>
    public void SetImage(string URL)
    {
        if (String.IsNullOrEmpty(URL))
        { //revert to placeholder
            if (PlaceholderImage != null)
            {
                Destination.texture = PlaceholderImage;
            }
            Destination.enabled = true;

            UpdateAspectRatio();
        }
        else if (URL != _lastUrl)
        { //there is access to some kind of image, placehold it for now
            if (PlaceholderImage != null)
            {
                Destination.texture = PlaceholderImage;
            }
            UpdateAspectRatio();

            Destination.enabled = true;
            try
            {
                // Started by name so Clear can stop it with StopCoroutine and the same name.
                StartCoroutine("SetImageCoroutine", URL);
            }
            catch (System.Exception e)
            { }
        }
    }

    IEnumerator SetImageCoroutine(string URL)
    {
        while (!Caching.ready) yield return null;

        // These checks repeat SetImage's because the state may have changed while waiting for the
        // cache.
        if (String.IsNullOrEmpty(URL))
            yield break;
        if (IsDownloading)
            yield break;

        if (URL == _lastUrl)
            yield break;

        if (PlaceholderImage != null)
        {
            Destination.texture = PlaceholderImage;
        }
        UpdateAspectRatio();

        // Only http and https URLs go through the cache and the download; any other string is
        // loaded as a game resource.
        if (URL.StartsWith("http://") || URL.StartsWith("https://"))
        {
            string serverhost = Server.GetContentAddress();
            Texture cached = LocalCache.GetTextureFromCache(URL);
            if (cached != null)
            {
                // An image 8 pixels or smaller on either side is treated as no image and the
                // placeholder is shown, but the URL still counts as shown.
                if (cached.width <= 8 || cached.height <= 8)
                {
                    if (PlaceholderImage != null)
                    {
                        Destination.texture = PlaceholderImage;
                    }
                    UpdateAspectRatio();
                }
                else
                {
                    cached.wrapMode = TextureWrapMode.Clamp;
                    cached.filterMode = FilterMode.Bilinear;
                    Destination.texture = cached;
                    UpdateAspectRatio();
                }
                _lastUrl = URL;
                yield break;
            }

            IsDownloading = true;

            // URLs containing the "@server" token are switched to https, and the token is replaced
            // with the content server address; spaces become %20 in every URL.
            string u = URL;
            bool isContentServer = URL.Contains("@server");
            if (isContentServer)
            {
                u = u.Replace("http://", "https://");
            }
            u = u.Replace(" ", "%20");
            u = u.Replace("@server", serverhost);
            // A URL that already names the content server host over https is treated the same as
            // one written with the token.
            if (!isContentServer && !String.IsNullOrEmpty(serverhost))
            {
                isContentServer = u.StartsWith("https://" + serverhost + "/", StringComparison.OrdinalIgnoreCase);
            }

            UnityEngine.Debug.Log("Getting remote image: " + u);
            using (var www = UnityWebRequestTexture.GetTexture(u))
            {
                www.SetRequestHeader("Accept-Encoding", "gzip");
                // The AuthToken header is sent only to the content server over https.
                if (isContentServer && u.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    www.SetRequestHeader("AuthToken", Server.AuthToken);
                }

                yield return www.SendWebRequest();

                // On failure the URL is forgotten so a later call retries it. The coroutine then
                // waits 15 seconds with IsDownloading still true, so other loads on this component
                // are dropped during that time.
                if (www.isNetworkError || www.isHttpError)
                {
                    if (PlaceholderImage != null)
                    {
                        Destination.texture = PlaceholderImage;
                    }
                    UpdateAspectRatio();
                    _lastUrl = null;

                    yield return new WaitForSeconds(15);
                }
                else
                {
                    UnityEngine.Debug.Log("SetImage " + URL);

                    Texture2D tex = DownloadHandlerTexture.GetContent(www);

                    if (tex.width <= 8 || tex.height <= 8)
                    {
                        Destroy(tex);
                        ShowPlaceholder();
                    }
                    else
                    {
                        // The texture is named after its URL. Clear destroys only textures whose
                        // name starts with "http", which covers these downloads and leaves
                        // resource-loaded textures alone.
                        tex.name = URL;

                        tex.wrapMode = TextureWrapMode.Clamp;
                        tex.filterMode = FilterMode.Point;
                        Destination.texture = tex;
                    }

                    _lastUrl = URL;

                    // The raw bytes are cached even when the image was too small to show, so a
                    // later cache hit shows the placeholder again.
                    LocalCache.Set(URL, www.downloadHandler.data);
                }
            }
        }
        else
        {
            IsDownloading = true;
            // Resources load synchronously, so the flag is set and cleared around this single
            // call.
            Texture tex = GameResources.Load<Texture>(URL);
            IsDownloading = false;
            // A missing resource shows the placeholder; if there is no placeholder either, the
            // texture becomes null.
            if (tex == null)
            {
                Destination.texture = PlaceholderImage;
                if (PlaceholderImage != null)
                {
                    Destination.texture.name = "placeholder";
                }
            }
            else
            {
                Destination.texture = tex;
                Destination.texture.name = URL;
            }
            _lastUrl = URL;
        }

        IsDownloading = false;
        UpdateAspectRatio();
    }

    private void UpdateAspectRatio()
    {
        if (Destination != null)
        {
            if (Destination.texture != null)
            {
                AspectRatioFitter aff = GetComponent<AspectRatioFitter>();
                // The fitter's ratio is width over height of the current texture; for example, 300
                // by 200 gives 1.5.
                if (aff != null) aff.aspectRatio = (float)Destination.texture.width / (float)Destination.texture.height;
            }
        }
    }

    /// <summary>
    /// Stops any load, destroys a downloaded texture and resets the state, so the next SetImage
    /// loads again even with the same URL.
    /// </summary>
    internal void Clear()
    {
        StopCoroutine("SetImageCoroutine");
        if (!String.IsNullOrEmpty(_lastUrl) && Destination.texture != null && !string.IsNullOrEmpty(Destination.texture.name) && Destination.texture.name.StartsWith("http"))
        {
            Destroy(Destination.texture);
        }
        IsDownloading = false;
        _lastUrl = null;
        ShowPlaceholder();
    }

    void OnEnable()
    {
        if (Destination != null)
            Destination.enabled = true;
    }

    /// <summary>
    /// Runs on every disable, so a hidden image releases its downloaded texture and shows the
    /// placeholder once it is enabled again.
    /// </summary>
    void OnDisable()
    {
        Clear();
        if (Destination != null)
            Destination.enabled = false;
    }
}
