/*
 * Marks the assigned Graphic's vertices dirty every frame, so the UI rebuilds its mesh each frame.
 * Reset fills the field when the component is added in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetDirty : MonoBehaviour {
	public Graphic m_graphic;

	void Reset() {
		m_graphic = GetComponent<Graphic>();
	}

	void Update() {
		m_graphic.SetVerticesDirty();
	}
}
