/*
 * Resolves game assets either from four downloaded asset bundles or from the built-in Resources
 * folder, and runs the startup flow that fetches those bundles. Start makes the first instance the
 * persistent singleton, shows a disclaimer until it is accepted, then runs CheckAndLoadAssets.
 * That coroutine reads a remote version table, clears stale caches, downloads the bundles one
 * after another through GetAssetBundle and switches to the login scene. The static Load and
 * LoadAll read the singleton's bundle fields, so bundle assets are found only after those
 * downloads finish. With no singleton or an empty AssetsBundleToUse they load from Resources
 * instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

internal class GameResources : MonoBehaviour
{
	/// <summary>
	/// Refreshes the status text and progress bar once per frame until the request finishes; a
	/// progress of 0.456 shows as 45%. GetAssetBundle stops this coroutine once the request
	/// completes, so the loop does not need to end on its own.
	/// </summary>
	private IEnumerator MonitorWWW(WWW www, string Title, string Message)
	{
		this.UIStatus.text = Title + "\nControllo la versione ...";
		while (!www.isDone)
		{
			this.UIStatus.text = string.Concat(new object[]
			{
				Message,
				"\n",
				(int)(www.progress * 100f),
				"%"
			});
			if (this.assetsLoaderBar != null)
			{
				this.assetsLoaderBar.Value = www.progress;
			}
			yield return new WaitForEndOfFrame();
		}
		yield break;
	}

	private IEnumerator GetAssetBundle(GameResources.BundleDownloaderHandle downloadedBundle)
	{
		// Waits for Unity's cache system, because GetWork downloads through the cache.
		while (!Caching.ready)
		{
			yield return null;
		}
		Debug.Log("Getting " + downloadedBundle.AssetsName + "...");
		WWW www = downloadedBundle.GetWork();
		Coroutine monitor = base.StartCoroutine(this.MonitorWWW(www, downloadedBundle.Title, downloadedBundle.DownloadMessage));
		// The monitor runs alongside while this coroutine waits on the same request.
		yield return www;
		if (monitor != null)
		{
			base.StopCoroutine(monitor);
		}
		if (!string.IsNullOrEmpty(www.error))
		{
			// Clearing the parameter affects only this local copy. The caller's handle keeps a
			// null AssetBundle, which CheckAndLoadAssets treats as fatal.
			downloadedBundle = null;
			this.UIStatus.text = "Si è verificato un errore durante il download.";
			Debug.LogError(www.error);
		}
		else
		{
			downloadedBundle.AssetBundle = www.assetBundle;
			if (this.assetsLoaderBar != null)
			{
				this.assetsLoaderBar.Value = 1f;
			}
			Debug.Log(string.Concat(new object[]
			{
				"Getting ",
				downloadedBundle.AssetsName,
				"... OK! Results = ",
				downloadedBundle.AssetBundle
			}));
			// A download can succeed yet yield no bundle; this branch reports that case, and the
			// null again makes the caller quit.
			if (downloadedBundle.AssetBundle != null)
			{
				Debug.Log("OK Bundle: " + downloadedBundle.AssetBundle.name);
				this.UIStatus.text = downloadedBundle.DownloadMessage + "\nFatto!";
			}
			else
			{
				this.UIStatus.text = downloadedBundle.DownloadMessage + "\nBundle non valido!";
			}
		}
		yield break;
	}

	/// <summary>
	/// The path keeps the .png extension and matches GetItemsIconPath.
	/// </summary>
	public static Sprite GetItemsIcon(string Index)
	{
		return GameResources.Load<Sprite>("Sprites/Icons/Items/" + Index + ".png");
	}

	/// <summary>
	/// Builds the path from the flags: a shiny female species 25 gives
	/// Sprites/HS/ConstSize/Shiny/f/25. If that is missing, it retries once as non-female,
	/// Sprites/HS/ConstSize/Shiny/25, and keeps the shiny folder. Species is appended through its
	/// string form.
	/// </summary>
	public static Sprite GetConstSize(bool IsShiny, bool isFemale, object Species)
	{
		string text = "Sprites/HS/ConstSize/";
		if (IsShiny)
		{
			text += "Shiny/";
		}
		if (isFemale)
		{
			text += "f/";
		}
		text += Species;
		Sprite sprite = GameResources.Load<Sprite>(text);
		if (sprite == null && isFemale)
		{
			return GameResources.GetConstSize(IsShiny, false, Species);
		}
		return sprite;
	}

	public static string GetItemsIconPath(string Index)
	{
		return "Sprites/Icons/Items/" + Index + ".png";
	}

	/// <summary>
	/// Maps a Resources-relative name to the asset path inside a bundle: Sprites\Icons\A.png
	/// becomes assets/resources/sprites/icons/a.png.
	/// </summary>
	private static string GetFilename(string f)
	{
		return ("Assets/Resources/" + f).Replace("\\", "/").ToLower();
	}

	/// <summary>
	/// Searches the bundles in the order Resources, BattleSprites, GameEvents, Scenes and returns
	/// the first hit, or null if all four miss. Any exception during the lookup is logged and
	/// turned into a null result.
	/// </summary>
	public static T Load<T>(string filename) where T : UnityEngine.Object
	{
		if (string.IsNullOrEmpty(filename))
		{
			return null;
		}
		T result;
		try
		{
			if (GameResources.Instance != null && !string.IsNullOrEmpty(GameResources.Instance.AssetsBundleToUse))
			{
				string realfilename = GameResources.GetFilename(filename);
				T fromBundle = GameResources._loadAssetFromBundle<T>(GameResources.Instance.Resources, realfilename);
				if (fromBundle != null)
				{
					result = fromBundle;
				}
				else
				{
					fromBundle = GameResources._loadAssetFromBundle<T>(GameResources.Instance.BattleSprites, realfilename);
					if (fromBundle != null)
					{
						result = fromBundle;
					}
					else
					{
						fromBundle = GameResources._loadAssetFromBundle<T>(GameResources.Instance.GameEvents, realfilename);
						if (fromBundle != null)
						{
							result = fromBundle;
						}
						else
						{
							fromBundle = GameResources._loadAssetFromBundle<T>(GameResources.Instance.Scenes, realfilename);
							if (fromBundle != null)
							{
								result = fromBundle;
							}
							else
							{
								// All four bundles missed, so fromBundle is null here.
								result = fromBundle;
							}
						}
					}
				}
			}
			else
			{
				// Without the singleton or a bundle prefix, the built-in Resources folder is used.
				result = UnityEngine.Resources.Load<T>(Helper.GetFullPathWithoutExtension(filename));
			}
		}
		catch (Exception)
		{
			Debug.LogError(string.Concat(new string[]
			{
				"Cannot found asset (",
				typeof(T).Name,
				")",
				filename,
				" with realname = ",
				GameResources.GetFilename(filename)
			}));
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Tries the exact name first. Because &amp;&amp; binds tighter than ||, Texture and Image
	/// requests probe extensions even after a hit, and a .png or .jpg match then replaces the first
	/// result. Sprite requests probe only on a miss, and .png is preferred over .jpg.
	/// </summary>
	private static T _loadAssetFromBundle<T>(AssetBundle bundle, string realfilename) where T : UnityEngine.Object
	{
		T result = bundle.LoadAsset<T>(realfilename);
		if (result == null && typeof(T) == typeof(Sprite) || (typeof(T) == typeof(Texture) || typeof(T) == typeof(Image)))
		{
			if (bundle.Contains(realfilename + ".png"))
			{
				result = bundle.LoadAsset<T>(realfilename + ".png");
			}
			else if (bundle.Contains(realfilename + ".jpg"))
			{
				result = bundle.LoadAsset<T>(realfilename + ".jpg");
			}
		}
		return result;
	}

	private static T[] _loadAllAssetFromBundle<T>(AssetBundle bundle, string realfilename) where T : UnityEngine.Object
	{
		T[] array = bundle.LoadAssetWithSubAssets<T>(realfilename);
		// LoadAssetWithSubAssets returns an empty array on a miss. As in _loadAssetFromBundle, a
		// Texture or Image request always runs the extension probe; Sprite probes only on a miss.
		if (array.Length == 0 && typeof(T) == typeof(Sprite) || (typeof(T) == typeof(Texture) || typeof(T) == typeof(Image)))
		{
			if (bundle.Contains(realfilename + ".png"))
			{
				array = bundle.LoadAssetWithSubAssets<T>(realfilename + ".png");
			}
			else if (bundle.Contains(realfilename + ".jpg"))
			{
				array = bundle.LoadAssetWithSubAssets<T>(realfilename + ".jpg");
			}
		}
		return array;
	}

	/// <summary>
	/// Uses the same bundle order as Load and returns the first non-empty array. Unlike Load it has
	/// no try block, so lookup exceptions reach the caller. When all four miss, it logs the miss
	/// and returns the empty array from the Scenes lookup.
	/// </summary>
	internal static T[] LoadAll<T>(string filename) where T : UnityEngine.Object
	{
		if (GameResources.Instance != null)
		{
			if (!string.IsNullOrEmpty(GameResources.Instance.AssetsBundleToUse))
			{
				string realfilename = GameResources.GetFilename(filename);
				T[] array = GameResources._loadAllAssetFromBundle<T>(GameResources.Instance.Resources, realfilename);
				if (array.Length > 0)
				{
					return array;
				}
				array = GameResources._loadAllAssetFromBundle<T>(GameResources.Instance.BattleSprites, realfilename);
				if (array.Length > 0)
				{
					return array;
				}
				array = GameResources._loadAllAssetFromBundle<T>(GameResources.Instance.GameEvents, realfilename);
				if (array.Length > 0)
				{
					return array;
				}
				array = GameResources._loadAllAssetFromBundle<T>(GameResources.Instance.Scenes, realfilename);
				if (array.Length > 0)
				{
					return array;
				}
				if (array.Length == 0)
				{
					Debug.LogError(string.Concat(new string[]
					{
						"Cannot found asset (",
						typeof(T).Name,
						")",
						filename,
						" with realname = ",
						realfilename
					}));
				}
				return array;
			}
			else
			{
				return UnityEngine.Resources.LoadAll<T>(Helper.GetFullPathWithoutExtension(filename));
			}
		}
		// Reached when no singleton exists yet, for example before any Start has run.
		return UnityEngine.Resources.LoadAll<T>(Helper.GetFullPathWithoutExtension(filename));
	}

	/// <summary>
	/// The downloads run in sequence, and the bundle fields are assigned only after all four have
	/// finished. A null bundle quits the app before the login scene loads.
	/// </summary>
	private IEnumerator CheckAndLoadAssets()
	{
		Dictionary<string, string> darray = null;
		this.UIStatus.text = "Controllo della versione in corso ... ";
		string realVersion = string.Empty;
		// The version digits are the numeric characters of Application.version, later with leading
		// zeros trimmed: 1.0.5 gives 105 and 0.9.2 gives 92.
		string currentVersion = Application.version;
		for (int ci = 0; ci < currentVersion.Length; ci++)
		{
			char source = currentVersion[ci];
			if (char.IsNumber(source))
			{
				realVersion += source;
			}
		}
		string resolvedGameAssetsDir = string.Empty;
		UnityWebRequest uwr = UnityWebRequest.Get("https://game-assets.example/contents/game_assets/version.php?v=" + realVersion.TrimStart(new char[]
		{
			'0'
		}));
		yield return uwr.SendWebRequest();
		if (uwr.isHttpError || uwr.isNetworkError)
		{
			this.UIStatus.text = "Sei connesso ad internet?";
			yield break;
		}
		try
		{
			// The reply must be a flat JSON object of strings. Bad JSON or a missing dir key
			// throws and is handled by the catch below.
			darray = JsonConvert.DeserializeObject<Dictionary<string, string>>(uwr.downloadHandler.text.Trim());
			resolvedGameAssetsDir = darray["dir"];
			Debug.Log("Cache path: " + Caching.defaultCache.path);
			string nextCacheClear = PlayerPrefs.GetString("__next_cache_clear", string.Empty);
			long nextCacheClearBinary;
			// The whole cache is cleared when no valid timestamp is stored or the stored one has
			// passed. The next clear is then scheduled seven days ahead as a binary DateTime
			// string.
			if (nextCacheClear == string.Empty || !long.TryParse(nextCacheClear, out nextCacheClearBinary) || DateTime.FromBinary(nextCacheClearBinary) <= DateTime.UtcNow)
			{
				Debug.Log("cache full clear");
				Caching.ClearCache();
				PlayerPrefs.SetString("__next_cache_clear", DateTime.UtcNow.AddDays(7.0).ToBinary().ToString());
			}
			foreach (KeyValuePair<string, string> keyValuePair in darray)
			{
				if (!keyValuePair.Key.StartsWith("files_"))
				{
					continue;
				}
				// Each files_X entry maps to a stored key __version_X. If the stored value
				// (default 1) differs from the remote number, that cache entry is cleared, and
				// then the remote number is stored. A non-numeric value throws into the catch.
				string key = "__version_" + keyValuePair.Key.Substring("files_".Length);
				int remoteVersion = int.Parse(keyValuePair.Value);
				if (PlayerPrefs.GetInt(key, 1) != remoteVersion)
				{
					bool cleared = Caching.ClearAllCachedVersions(key);
					Debug.Log("Clearing cached version of " + key + (cleared ? " => OK" : " => FAIL"));
				}
				PlayerPrefs.SetInt(key, remoteVersion);
			}
		}
		catch (Exception)
		{
			this.UIStatus.text = "Si è verificato un errore!\nRiavvia l'applicazione e riprova.";
			yield break;
		}
		yield return new WaitForEndOfFrame();
		// With an empty prefix no bundles are fetched, and Load serves assets from Resources.
		if (this.AssetsBundleToUse != string.Empty)
		{
			// Each bundle name is the prefix plus _scenes, _resources, _battle_sprite or
			// _game_events. Its version number is the matching files_ entry from the reply.
			GameResources.BundleDownloaderHandle scenesHandle = new GameResources.BundleDownloaderHandle(this.AssetsBundleToUse + "_scenes", "Scene di gioco", "Aggiornamento delle scene di gioco", resolvedGameAssetsDir, int.Parse(darray["files_scenes"]));
			GameResources.BundleDownloaderHandle resourcesHandle = new GameResources.BundleDownloaderHandle(this.AssetsBundleToUse + "_resources", "Risorse grafiche #1", "Aggiornamento delle risorse grafiche #1", resolvedGameAssetsDir, int.Parse(darray["files_resources"]));
			GameResources.BundleDownloaderHandle battleSpritesHandle = new GameResources.BundleDownloaderHandle(this.AssetsBundleToUse + "_battle_sprite", "Risorse grafiche #2", "Aggiornamento delle risorse grafiche #2", resolvedGameAssetsDir, int.Parse(darray["files_battle_sprite"]));
			GameResources.BundleDownloaderHandle gameEventsHandle = new GameResources.BundleDownloaderHandle(this.AssetsBundleToUse + "_game_events", "Eventi di gioco", "Aggiornamento degli eventi di gioco", resolvedGameAssetsDir, int.Parse(darray["files_game_events"]));
			yield return this.GetAssetBundle(scenesHandle);
			yield return this.GetAssetBundle(resourcesHandle);
			yield return this.GetAssetBundle(battleSpritesHandle);
			yield return this.GetAssetBundle(gameEventsHandle);
			// GetAssetBundle leaves a handle's AssetBundle null on any failure, so these checks
			// quit the app at the first missing bundle, in the order scenes, resources, battle
			// sprites, events.
			this.Scenes = scenesHandle.AssetBundle;
			if (this.Scenes == null)
			{
				Application.Quit();
				yield break;
			}
			this.Resources = resourcesHandle.AssetBundle;
			if (this.Resources == null)
			{
				Application.Quit();
				yield break;
			}
			this.BattleSprites = battleSpritesHandle.AssetBundle;
			if (this.BattleSprites == null)
			{
				Application.Quit();
				yield break;
			}
			this.GameEvents = gameEventsHandle.AssetBundle;
			if (this.GameEvents == null)
			{
				Application.Quit();
				yield break;
			}
			yield return new WaitForEndOfFrame();
		}
		SceneManager.LoadScene("Scenes/Login");
	}

	/// <summary>
	/// A second instance destroys only this component and returns, which leaves the first one as
	/// the singleton. Loading starts here only once the disclaimer flag is set; otherwise
	/// CloseDisclaimer starts it.
	/// </summary>
	private void Start()
	{
		if (GameResources.Instance != null)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		GameResources.Instance = this;
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		if (PlayerPrefs.GetInt("config_audio", 1) == 1)
		{
			AudioListener.volume = 1f;
		}
		else
		{
			AudioListener.volume = 0f;
		}
		if (PlayerPrefs.GetInt("disclaimer", 0) == 0)
		{
			this.DisclaimerUI.SetActive(true);
			return;
		}
		this.DisclaimerUI.SetActive(false);
		try
		{
			base.StartCoroutine(this.CheckAndLoadAssets());
		}
		catch (Exception)
		{
			this.UIStatus.text = "Si è verificato un errore di connessione!\nRiavvia l'applicazione e riprova.";
		}
	}

	/// <summary>
	/// Saves the acceptance right away, so later launches skip the disclaimer in Start.
	/// </summary>
	public void CloseDisclaimer()
	{
		PlayerPrefs.SetInt("disclaimer", 1);
		PlayerPrefs.Save();
		this.DisclaimerUI.SetActive(false);
		try
		{
			base.StartCoroutine(this.CheckAndLoadAssets());
		}
		catch (Exception)
		{
			this.UIStatus.text = "Si è verificato un errore di connessione!\nRiavvia l'applicazione e riprova.";
		}
	}

	private const string GAME_ASSETS = "https://game-assets.example/contents/game_assets";

	/// <summary>
	/// Prefix for the bundle names; an empty value switches all loading to Resources.
	/// </summary>
	public string AssetsBundleToUse = "pkmn_resources";

	/// <summary>
	/// Set by the first Start and read by the static loaders.
	/// </summary>
	private static GameResources Instance;

	private AssetBundle Resources;

	private AssetBundle Scenes;

	private AssetBundle BattleSprites;

	private AssetBundle GameEvents;

	public Text UIStatus;

	public AssetsLoaderBar assetsLoaderBar;

	public GameObject DisclaimerUI;

	/// <summary>
	/// Carries one bundle's download parameters and receives the loaded bundle from GetAssetBundle.
	/// </summary>
	private class BundleDownloaderHandle
	{
		public BundleDownloaderHandle(string AssetsName, string Title, string DownloadMessage, string RelativePath, int versionInt)
		{
			this.AssetsName = AssetsName;
			this.Title = Title;
			this.DownloadMessage = DownloadMessage;
			this.versionInt = versionInt;
			this.RelativePath = RelativePath;
		}

		public string RelativePath { get; set; }

		public string AssetsName { get; set; }

		public string Title { get; set; }

		public string DownloadMessage { get; set; }

		public AssetBundle AssetBundle { get; set; }

		/// <summary>
		/// LoadFromCacheOrDownload reuses a copy cached under the same URL and version number and
		/// downloads otherwise, so raising the remote files_ number forces a fresh download.
		/// </summary>
		public WWW GetWork()
		{
			string url = this.GetUrl();
			Debug.Log("url: " + url);
			return WWW.LoadFromCacheOrDownload(url, this.versionInt);
		}

		private string GetUrl()
		{
			// The URL is the base address, then the server-provided dir, then the bundle name.
			return "https://game-assets.example/contents/game_assets/" + this.RelativePath + "/" + this.AssetsName;
		}

		private int versionInt;
	}
}
