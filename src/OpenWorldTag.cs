/*
 * Tag receiver that plays UI sounds and opens the open-world attack menu with the id and type read
 * from its tags.
 */
using UnityEngine;

public class OpenWorldTag : GameTagsReceiver
{
	public MenuOpenWorldAttackController UIOpener;
	public void PlayCursor()
	{
		SystemAudio.Instance.PlayCursor();
	}

	public void PlaySuccess()
	{
		SystemAudio.Instance.PlaySuccess();
	}

	public void PlayError()
	{
		SystemAudio.Instance.PlayBuzzer();
	}

	public void Open()
	{
		var EntityId = GetTag("id");
		var type = GetTag("type");
		UIOpener.EntityId = EntityId;
		UIOpener.EntityType = type;
		UIOpener.Open();
	}
}
