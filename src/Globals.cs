/*
 * Static state for moving between the map and a battle. StartBattle records the battle id, saves
 * session values to PlayerPrefs, loads the battle scene additively and hides the map root.
 * LeaveBattle unloads that scene and shows the map again once unused assets have been released.
 */
using BattleLib.Core;
using BattleLib.Protocol;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Globals
{
	/// <summary>
	/// Holds the current battle id while a battle scene is loaded. It is reset to null only when
	/// the asset unload after the battle completes.
	/// </summary>
	public static string IsInBattleScene;

	 private static string PendingBattleId { get; set; } = null;

    public static void SetBattleId(string battleId)
    {
        PendingBattleId = battleId;
    }

    public static bool HasPendingBattle(out string battleId)
    { 
        battleId = PendingBattleId; 
        // An empty id counts as no pending battle, but the out value still returns it.
        return !string.IsNullOrEmpty(PendingBattleId); 
    }

    public static void StartBattle(string battleId)
    {
        IsInBattleScene = battleId;
        PendingBattleId = battleId;
        PlayerPrefs.SetString("TokenId", ServerScript.Server.AuthToken);
        PlayerPrefs.SetString("BattleId", battleId);
        PlayerPrefs.SetString("MyEmail", ServerScript.Identity.Id);
		PlayerPrefs.SetString("ServerIp", ServerScript.Server.GetServerAddress());

		// Found before the map is deactivated, since GameObject.Find only returns active objects,
		// and kept so the unload callback can reactivate it.
		rootMap = GameObject.Find("RootMapScene");

		SceneManager.LoadScene("Scenes/PlaygroundPortrait", LoadSceneMode.Additive);
		rootMap.SetActive(false);
    }

    public static void LeaveBattle()
    {
        PendingBattleId = null;
        SceneManager.UnloadScene("Scenes/PlaygroundPortrait");
        // The map returns only after the unload of unused assets completes, in
        // OnUnloadUnusedAssetsAfterBattle.
        Resources.UnloadUnusedAssets().completed += OnUnloadUnusedAssetsAfterBattle;
    }

    private static GameObject rootMap = null;

    static void OnUnloadUnusedAssetsAfterBattle(AsyncOperation obj)
    {
        IsInBattleScene = null;
        rootMap.SetActive(true);
    }
}
