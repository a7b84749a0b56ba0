/*
 * Serializable style settings for one lightning line, applied by ApplyToLineRenderer each time a
 * line is built. Start and end width and color are each picked at random between a min and a max,
 * then scaled by the caller's multipliers, so each rebuild can look slightly different.
 */
using UnityEngine;
using System;

[System.Serializable]
public class LightningBuilderLineRendererInfo
{

	/// <summary>
	/// Floor for each width after scaling, so a zero or negative multiplier still leaves a thin
	/// line.
	/// </summary>
	private const float MIN_WIDTH = 0.0001f;

	[UnityEngine.SerializeField]
	private UnityEngine.Material m_material;

	[UnityEngine.SerializeField]
	private int m_sortingOrder;

	[UnityEngine.SerializeField]
	private float m_minStartWidth = 0.1f;

	[UnityEngine.SerializeField]
	private float m_maxStartWidth = 0.1f;

	[UnityEngine.SerializeField]
	private float m_minEndWidth = 0.1f;

	[UnityEngine.SerializeField]
	private float m_maxEndWidth = 0.1f;

	[UnityEngine.SerializeField]
	private UnityEngine.Color m_minStartColor = UnityEngine.Color.magenta;

	[UnityEngine.SerializeField]
	private UnityEngine.Color m_maxStartColor = UnityEngine.Color.magenta;

	[UnityEngine.SerializeField]
	private UnityEngine.Color m_minEndColor = UnityEngine.Color.magenta;

	[UnityEngine.SerializeField]
	private UnityEngine.Color m_maxEndColor = UnityEngine.Color.magenta;

	public void ApplyToLineRenderer(UnityEngine.LineRenderer lineRenderer, float widthMultiplier, UnityEngine.Color colorMultiplier)
	{
		if (m_material != null)
		{
			lineRenderer.material = m_material;
		}
		// Start and end widths are drawn independently; e.g. a 0.1 pick times multiplier 0 clamps
		// to 0.0001.
		lineRenderer.SetWidth(UnityEngine.Mathf.Clamp(UnityEngine.Random.Range(this.m_minStartWidth, this.m_maxStartWidth) * widthMultiplier, 0.0001f, float.PositiveInfinity), UnityEngine.Mathf.Clamp(UnityEngine.Random.Range(this.m_minEndWidth, this.m_maxEndWidth) * widthMultiplier, 0.0001f, float.PositiveInfinity));
		// Each color is a random blend between its min and max, then tinted by the multiplier.
		lineRenderer.SetColors(this.MultiplyColors(UnityEngine.Color.Lerp(this.m_minStartColor, this.m_maxStartColor, UnityEngine.Random.value), colorMultiplier), this.MultiplyColors(UnityEngine.Color.Lerp(this.m_minEndColor, this.m_maxEndColor, UnityEngine.Random.value), colorMultiplier));
		// The sorting order goes to a SortingController added to each new line object.
		SortingController sortingController = lineRenderer.gameObject.AddComponent<SortingController>();
		sortingController.sortingOrder = m_sortingOrder;
	}

	private UnityEngine.Color MultiplyColors(UnityEngine.Color a, UnityEngine.Color b)
	{
		// Channel-wise product: a white multiplier leaves the color unchanged, and alpha is scaled
		// the same way as RGB.
		return new UnityEngine.Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
	}
}
