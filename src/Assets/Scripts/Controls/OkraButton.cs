/*
 * A Button that plays the shared click sound before its usual click or submit handling, and only
 * while it is active and interactable.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OkraButton : Button
{
	public override void OnPointerClick(PointerEventData eventData)
	{
		PlayClickSound();
		base.OnPointerClick(eventData);
	}

	public override void OnSubmit(BaseEventData eventData)
	{
		PlayClickSound();
		base.OnSubmit(eventData);
	}

	private void PlayClickSound()
	{
		if (IsActive() && IsInteractable())
		{
			GameUtil.ButtonClickSfx();
		}
	}
}
