/*
 * Hides its GameObject when MyPlayerMarker raises OnPlayerReady, listening only while enabled.
 */
using UnityEngine;

public class MapWaiter : MonoBehaviour
{
	private void OnEnable() {
		MyPlayerMarker.OnPlayerReady += OnMyPlayerReady;
	}

	private void OnDisable() {
		MyPlayerMarker.OnPlayerReady -= OnMyPlayerReady;
	}

	private void OnMyPlayerReady() {
		transform.gameObject.SetActive(false);
	}
}
