/*
 * Shows or hides the sprite of the entity on Player by setting the animator's Hidden flag, then
 * completes at once without waiting for any animation. Player is not set by the constructor, so it
 * must be assigned before activation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using BattleServer.Remote.Data;

namespace BattleSystem
{
    public class BattleActionSendOut : BattleSystem.BattleAction
    {

		public Transform Player;

		public BattleActionSendOut ()
		{
		}

		public override IEnumerator Activated ()
		{
			
			BattleEntity entity = Player.GetComponent<BattleEntity> ();

			BattleSprite sprite = Player.GetComponentInChildren<BattleSprite>();
			
			var currentAnimStateInfo = sprite.SpriteAnimator.GetCurrentAnimatorStateInfo (0);

			if (string.IsNullOrEmpty (entity.EntityID)) {
				
				sprite.SpriteAnimator.SetBool ("Hidden", true);

			} else {
				
				sprite.SpriteAnimator.SetBool ("Hidden", (entity.SpriteIndex == 0));

			}

			Completed ();
			
			yield break;
			
		}

    }

}
