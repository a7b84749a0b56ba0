/*
 * Checks that TransformOverTime, stepped by the engine's frame loop, moves a child object along
 * its own rotated axes rather than along the world's axes.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FrameLoopTests
{
	public FrameLoopTests()
	{
		GameWorld.Reset();
	}

	[Fact]
	public void TransformOverTimeMovesAlongItsOwnAxesEachFrame()
	{
		GameObject parent = new GameObject("Parent");
		parent.transform.position = new Vector3(10f, 0f, 0f);
		GameObject go = new GameObject("Mover");
		go.transform.SetParent(parent.transform, false);
		go.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
		TransformOverTime mover = go.AddComponent<TransformOverTime>();
		mover.translate = new Vector3(3f, 0f, 0f);

		Engine.RunFrames(30);

		// The 90 degree turn about z maps local x onto world y, so the 3-unit move shows up on y
		// while x stays at the parent's 10. The third argument is the decimal precision.
		Assert.Equal(10f, go.transform.position.x, 3);
		Assert.Equal(3f, go.transform.position.y, 3);
	}
}
