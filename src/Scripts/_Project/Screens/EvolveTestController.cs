/*
 * Drives an evolve animation screen. It places the source, result and ingredient unit cards at
 * world points found by casting camera rays through viewport positions onto the z = 0 plane. It
 * also passes animation events on to whichever GameObject and method name the caller registered.
 * Callers register targets with the Set methods before the animation calls ScreenShake,
 * AnimationComplete, HideUI or ShowUI. An event with no registered object only logs a warning. The
 * back key shows the UI and ends the animation.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class EvolveTestController : BaseShellScreen
{
	[SerializeField] private Camera m_camera;
	[SerializeField] private EvolveAnimationUnit m_sourceUnit;
	[SerializeField] private EvolveAnimationUnit m_resultUnit;
	[SerializeField] private List<EvolveAnimationUnit> m_ingredientUnits = new List<EvolveAnimationUnit>();

	/// <summary>
	/// Glow colours are indexed by a unit's UnitType cast to int. A type whose index is past the
	/// end of the array leaves that card's glow colour unchanged.
	/// </summary>
	public Color[] elementColors = new Color[0];

	private GameObject m_screenShakeObject;
	private string m_screenShakeFunction;

	private GameObject m_animationCompleteObject;
	private string m_animationCompleteFunction;

	private GameObject m_hideUIObject;
	private string m_hideUIFunction;

	private GameObject m_showUIObject;
	private string m_showUIFunction;

	public void ScreenShake()
	{
		if (m_screenShakeObject != null)
		{
			// SendMessage calls the named method on every MonoBehaviour attached to the registered
			// object.
			m_screenShakeObject.SendMessage(m_screenShakeFunction);
		}
		else
		{
			Debug.LogWarning("Trying to call ScreenShake on a null object.");
		}
	}

	public void AnimationComplete()
	{
		if (m_animationCompleteObject != null)
		{
			m_animationCompleteObject.SendMessage(m_animationCompleteFunction);
		}
		else
		{
			Debug.LogWarning("Trying to call AnimationComplete on a null object.");
		}
	}

	public void HideUI()
	{
		if (m_hideUIObject != null)
		{
			m_hideUIObject.SendMessage(m_hideUIFunction);
		}
		else
		{
			Debug.LogWarning("Trying to call HideUI on a null object.");
		}
	}

	public void ShowUI()
	{
		if (m_showUIObject != null)
		{
			m_showUIObject.SendMessage(m_showUIFunction);
		}
		else
		{
			Debug.LogWarning("Trying to call ShowUI on a null object.");
		}
	}

	public void SetAnimationComplete(GameObject obj, string function)
	{
		m_animationCompleteObject = obj;
		m_animationCompleteFunction = function;
	}

	public void SetScreenShake(GameObject obj, string function)
	{
		m_screenShakeObject = obj;
		m_screenShakeFunction = function;
	}

	public void SetHideUI(GameObject obj, string function)
	{
		m_hideUIObject = obj;
		m_hideUIFunction = function;
	}

	public void SetShowUI(GameObject obj, string function)
	{
		m_showUIObject = obj;
		m_showUIFunction = function;
	}

	public void SetIngredientCards(List<InventoryUnitDataDB> units, List<Vector3> viewportPositions)
	{
		// Metadata is looked up in the same order as the inputs, so index i of units, of the
		// metadata list and of viewportPositions all refer to the same card.
		List<UnitMetaData> unitMetas = new List<UnitMetaData>(units.Count);
		foreach (InventoryUnitDataDB unit in units)
		{
			unitMetas.Add(DataLibrary.Instance.GetUnitMeta(unit.UnitMetaId));
		}
		UpdateIngredientCards(unitMetas, viewportPositions);
	}

	public void UpdateIngredientCards(List<UnitMetaData> units, List<Vector3> viewportPositions)
	{
		// Walks the fixed pool of ingredient cards. The first units.Count cards are filled and
		// shown, the rest are hidden, and units beyond the pool size are ignored. For example,
		// with a pool of 4 and 2 units, cards 0 and 1 are shown and cards 2 and 3 are hidden.
		// viewportPositions needs an entry for every card that is shown.
		for (int i = 0; i < m_ingredientUnits.Count; i++)
		{
			EvolveAnimationUnit ingredient = m_ingredientUnits[i];
			if (i < units.Count)
			{
				ingredient.gameObject.SetActive(true);
				ingredient.transform.position = ViewportToWorld(viewportPositions[i]);
				ingredient.AsyncTarget = this;
				ingredient.UnitMetaData = units[i];

				int colorIndex = (int)units[i].UnitType;
				if (colorIndex < elementColors.Length)
				{
					ingredient.GlowColor = elementColors[colorIndex];
				}
			}
			else
			{
				ingredient.gameObject.SetActive(false);
			}
		}
	}

	public void SetSourceAndResultUnitCards(UnitMetaData sourceUnit, Vector3 sourceViewportPosition, UnitMetaData resultUnit, Vector3 resultViewportPosition)
	{
		m_sourceUnit.transform.position = ViewportToWorld(sourceViewportPosition);
		m_resultUnit.transform.position = ViewportToWorld(resultViewportPosition);
		UpdateSourceAndResultUnitCards(sourceUnit, resultUnit);
	}

	public void UpdateSourceAndResultUnitCards(UnitMetaData sourceUnit, UnitMetaData resultUnit)
	{
		m_sourceUnit.AsyncTarget = this;
		m_sourceUnit.UnitMetaData = sourceUnit;

		// A null result hides the result card and leaves its previous data untouched.
		m_resultUnit.gameObject.SetActive(resultUnit != null);
		if (resultUnit != null)
		{
			m_resultUnit.AsyncTarget = this;
			m_resultUnit.UnitMetaData = resultUnit;
		}
	}

	private Vector3 ViewportToWorld(Vector3 viewportPosition)
	{
		// Every card position goes through this method, so all cards end up on the world plane z =
		// 0.
		Ray cameraRay = m_camera.ViewportPointToRay(viewportPosition);
		return GameUtil.GetRayIntersectionAtZPlane(cameraRay, 0f);
	}

	public override void ActionKey(string key)
	{
		if (key == "ButtonBack")
		{
			Debug.Log("animation back key");
			// The UI is shown first, and only then does the completion target get its message.
			ShowUI();
			AnimationComplete();
		}
		else
		{
			base.ActionKey(key);
		}
	}
}
