/*
 * When the marker leaves the map, it disables its collider, raises the leave event, plays the
 * "Leaving" animation if the animator is active, and destroys itself 3 seconds later.
 */
using UnityEngine;

public class MonsterEntityMarker : SpriteEntityMarker {

	public ParticleSystem AppearParticles;

	public Animator Animator;

	public override void LeaveMap() {
		var col = GetComponent<Collider>();
		if (col != null) {
			col.enabled = false;
		}
		RaiseOnLeaveMap();
		if (Animator.isActiveAndEnabled) {
			Animator.SetTrigger("Leaving");
		}
		// The delay leaves time for the leaving animation before the object goes.
		Destroy(this.gameObject, 3f);
	}

}
