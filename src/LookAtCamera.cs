using UnityEngine;
using UnityEngine.UI;

public class LookAtCamera : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
	{
		
	}

	// Update is called once per frame
	void Update()
	{
		if(Camera.main != null)
		{
			this.transform.LookAt(Camera.main.transform);
			// LookAt points the forward axis at the camera; the half turn makes the front face the
			// camera instead.
			this.transform.Rotate(0, 180, 0);
		}
	}
}
