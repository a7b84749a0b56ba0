/*
 * Team menu screen that adds nothing to the generic menu screen's setup and initialization.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Events;

public class TeamMenuScreen : GenericMenuScreen
{	
	protected override void Awake()
	{
		base.Awake();
	}

	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);
	}
}
