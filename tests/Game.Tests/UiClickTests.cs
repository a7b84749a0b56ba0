/*
 * Opens a confirm popup over the menu and clicks its Okay button. The test then checks that the
 * caller's delegate received true, that the popup is gone and that the menu is on top again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class UiClickTests
{
	public UiClickTests()
	{
		GameWorld.Reset();
	}

	[Fact]
	public void ConfirmPopupOkayButtonRunsTheCallersDelegateAndClosesThePopup()
	{
		GameWorld.StartAtMenu();
		StateBehavior menu = StateBehavior.TopState;
		Engine.RunFrames(30);

		// The value is nullable so the assert can tell a delegate that never ran from one that was
		// passed false.
		bool? confirmed = null;
		GenericConfirmPopupParameters parameters = new GenericConfirmPopupParameters();
		parameters.TitleText = "Daily reward";
		parameters.confirmDelegate = answer => confirmed = answer;
		StateBehavior.RunState("infoPopup", parameters);
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState is GenericConfirmPopup));
		GenericConfirmPopup popup = (GenericConfirmPopup)StateBehavior.TopState;
		Engine.RunFrames(30);

		GameObject okay = popup.transform.Find("OkayButton").gameObject;
		ExecuteEvents.Execute(okay, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

		Assert.True(confirmed);
		// The popup reference compares equal to null once Unity destroys its object.
		Assert.True(GameWorld.RunUntil(() => popup == null, 300));
		Assert.Same(menu, StateBehavior.TopState);
		Assert.Empty(GameWorld.Errors);
	}
}
