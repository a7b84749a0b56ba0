/*
 * Renders up to one card (highRes) or sixteen cards side by side into a single square
 * RenderTexture, using its own orthographic camera. Init builds a fixed grid of slots, each with a
 * local position in front of the camera and the matching rectangle of the texture in UV space.
 * AddRenderItem parents an object into the first free slot and turns the camera on. For
 * non-animated groups, LateUpdate switches the camera off again after a short countdown, so static
 * cards are drawn once and kept in the texture. Init has to run before the other methods, since
 * they index the slot array it creates.
 */
using System;
using UnityEngine;

/// <summary>
/// Primarily used for unit card renders.
/// Holds objects to be rendered to a shared RenderTexture.
/// </summary>
public class CardRenderGroup : MonoBehaviour
{
	private const int NumCaptureFrames = 1;	// This is a constant. Do NOT change it.

	[SerializeField] Camera m_camera;
	[SerializeField] Transform m_holder;

	RenderTexture m_renderTexture;
	RenderItem[] m_renderItems;
	int m_rows;
	int m_cols;
	int m_numActiveItems;
	/// <summary>
	/// Set to NumCaptureFrames + 1 = 2 on each add. If the add happens during Update, that frame's
	/// LateUpdate brings it to 1 before the camera renders. The next LateUpdate brings it to 0 and
	/// turns the camera off, so exactly one frame is captured.
	/// </summary>
	int m_remainingCaptureFrames;
	bool m_highRes;
	bool m_animated;

	#region Data Structures
	private class RenderItem
	{
		public string RenderId;
		public GameObject RenderObject;
		public Vector3 Position;
		public Rect TextureArea;
	}
	#endregion // Data Structures

	public RenderTexture RenderTexture { get { return m_renderTexture; } }
	public bool HighRes { get { return m_highRes; } }
	public bool Animated { get { return m_animated; } }

	public void Init(bool highRes, bool animated)
	{
		m_highRes = highRes;
		m_animated = animated;

		Vector2 cardSize = new Vector2(5.12f, 5.12f);

		int maxScreenSize = Mathf.Max(Screen.width, Screen.height);
		// The texture side is the power of two derived from the larger screen dimension, capped at
		// 2048.
		int textureSize = Mathf.Min(MathUtil.NextHighestPowerOf2(maxScreenSize), 2048);
		if (highRes)
		{
			m_rows = 1;
			m_cols = 1;
		}
		else
		{
			m_rows = 4;
			m_cols = 4;
		}
		m_renderTexture = new RenderTexture(textureSize, textureSize, 16, RenderTextureFormat.ARGB32);
		m_renderItems = new RenderItem[m_rows * m_cols];
		// For the 4x4 grid, aspect is (4*5.12)/(4*5.12) = 1 and orthographicSize is 4*5.12*0.5 =
		// 10.24. That is half the grid height, so the grid exactly fills the view.
		m_camera.aspect = (m_cols * cardSize.x) / (m_rows * cardSize.y);
		m_camera.targetTexture = m_renderTexture;
		m_camera.orthographicSize = m_rows * cardSize.y * 0.5f;
		m_camera.transparencySortMode = TransparencySortMode.Orthographic;

		m_numActiveItems = 0;
		m_remainingCaptureFrames = 0;
		m_camera.enabled = false;

		Vector2 totalSize = new Vector2(m_cols * cardSize.x, m_rows * cardSize.y);
		float colWidth = totalSize.x / m_cols;
		float rowHeight = totalSize.y / m_rows;

		for (int rowIndex = 0; rowIndex < m_rows; ++rowIndex)
		{
			for (int colIndex = 0; colIndex < m_cols; ++colIndex)
			{
				RenderItem renderItem = m_renderItems[rowIndex * m_cols + colIndex] = new RenderItem();
				renderItem.RenderId = null;
				renderItem.RenderObject = null;
				// Slot centres run row-major from the top-left. Row 0, column 0 of the 4x4 grid
				// sits at (-10.24 + 2.56, 10.24 - 2.56) = (-7.68, 7.68).
				renderItem.Position = new Vector3(
					-totalSize.x * 0.5f + colWidth * (colIndex + 0.5f),
					totalSize.y * 0.5f - rowHeight * (rowIndex + 0.5f),
					0f);
				// The UV origin is bottom-left, so row 0 maps to the top strip. With 4 rows, its
				// rectangle starts at y = 1 - 1/4 = 0.75 and has height 0.25.
				renderItem.TextureArea = new Rect(
					(float)colIndex / m_cols,
					1f - (float)(rowIndex + 1) / m_rows,
					1f / m_cols,
					1f / m_rows);
			}
		}
	}

	public bool TryGetRenderItem(string renderId, out Rect textureArea)
	{
		for (int i = 0; i < m_renderItems.Length; i++)
		{
			// A null id would match a free slot, so callers pass non-null ids; the farm checks
			// this before calling.
			if (m_renderItems[i].RenderId == renderId)
			{
				textureArea = m_renderItems[i].TextureArea;
				return true;
			}
		}

		textureArea = new Rect();
		return false;
	}

	public bool AddRenderItem(string renderId, GameObject obj, out Rect textureArea)
	{
		RenderItem newRenderItem = null;
		for (int i = 0; i < m_renderItems.Length; i++)
		{
			// Does not check whether the id is already present, since the farm's map keeps ids
			// unique. Returns false when every slot is taken, which makes the farm try another
			// group.
			if (m_renderItems[i].RenderId == null)
			{
				newRenderItem = m_renderItems[i];
				break;
			}
		}

		if (newRenderItem != null)
		{
			newRenderItem.RenderId = renderId;
			newRenderItem.RenderObject = obj;
			newRenderItem.RenderObject.transform.SetParent(m_holder, false);
			newRenderItem.RenderObject.transform.localPosition = newRenderItem.Position;
			textureArea = newRenderItem.TextureArea;
			m_numActiveItems++;
			if (m_camera != null)
			{
			 	m_camera.enabled = true;
				m_remainingCaptureFrames = NumCaptureFrames + 1;
			}

			m_camera.aspect = 1f;

			return true;
		}

		textureArea = new Rect();
		return false;
	}

	public bool RemoveRenderItem(string renderId)
	{
		RenderItem itemToRemove = null;
		for (int i = 0; i < m_renderItems.Length; i++)
		{
			if (m_renderItems[i].RenderId == renderId)
			{
				itemToRemove = m_renderItems[i];
				break;
			}
		}

		if (itemToRemove != null)
		{
			itemToRemove.RenderId = null;
			if (itemToRemove.RenderObject != null)
			{
				UnityEngine.Object.DestroyObject(itemToRemove.RenderObject.gameObject);
			}
			m_numActiveItems--;
			if (m_camera != null)
			{
				// The camera stays on only while items remain and either the group is animated or
				// a capture is still pending.
				m_camera.enabled = (m_numActiveItems > 0) && (m_animated || m_remainingCaptureFrames > 0);
			}
		
			return true;
		}

		return false;
	}

	public void ClearAll()
	{
		for (int i = 0; i < m_renderItems.Length; ++i)
		{
			if (m_renderItems[i].RenderId != null)
			{
				this.RemoveRenderItem(m_renderItems[i].RenderId);
			}
		}
	}

	void LateUpdate()
	{
		if (m_animated)
		{
			// We can freely render each frame.
		}
		else
		{
			if (m_remainingCaptureFrames > 0)
			{
				// Ensures that the camera renders explicitly for NumCaptureFrames. NumCaptureFrames == 1 means 1 explicit frame is captured.
				--m_remainingCaptureFrames;
				if (m_remainingCaptureFrames <= 0 && m_camera != null)
				{
					m_camera.enabled = false;
				}
			}	
		}
	}
}
