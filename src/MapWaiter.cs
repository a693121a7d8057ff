using UnityEngine;

public class MapWaiter : MonoBehaviour
{
	private void OnMyPlayerReady() {
		transform.gameObject.SetActive(false);
	}
}
