/*
 * Shares card renders among callers by reference count. Each render id maps to one slot in a
 * CardRenderGroup, whose RenderTexture and slot rectangle are handed back to the caller. Acquiring
 * an id that is already present only raises its count. A new id gets a render object, either built
 * from the basic prefab with the given texture or loaded from Resources. That object goes into the
 * first group with matching highRes and animated flags that has a free slot, and a new group is
 * created when none does. ReleaseRenderItem lowers the count and frees the slot at zero. ClearAll
 * empties every group but keeps the group objects for reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Dynamically combines various card renders into a single MeshRenderer.
/// </summary>
public class CardRenderFarm : MonoBehaviour
{
	[SerializeField] GameObject m_renderGroupPrefab;
	[SerializeField] GameObject m_basicCardRenderPrefab;
	List<CardRenderGroup> m_renderGroups;
	/// <summary>
	/// Keyed by render id. Each entry records the group that holds that id, so lookups do not
	/// search the groups.
	/// </summary>
	Dictionary<string, RenderEntry> m_unitEntryMap;

	#region Data Structures
	private class RenderEntry
	{
		public string RenderId;
		public CardRenderGroup RenderGroup;
		/// <summary>
		/// Number of outstanding acquisitions. It starts at 1 when the item is added, and the slot
		/// is freed when it drops to 0.
		/// </summary>
		public int RefCount;

		public RenderEntry()
		{
			RenderId = null;
			RenderGroup = null;
			RefCount = 0;
		}

		public RenderEntry(string renderId, CardRenderGroup renderGroup, int refCount)
		{
			RenderId = renderId;
			RenderGroup = renderGroup;
			RefCount = refCount;
		}
	}
	#endregion

	void Awake()
	{
		m_renderGroups = new List<CardRenderGroup>();
		m_unitEntryMap = new Dictionary<string, RenderEntry>();

		// Move this object far away from the viewing area to avoid it rendering to the viewport.
		this.transform.localPosition = new Vector3(0f, -2000f, 0f);
	}

	public bool AcquireOrAddCardRender(string renderId, Texture simpleTexture, string prefabPath, bool highRes, bool animated, out Texture outTexture, out Rect outTextureArea)
	{
		if (renderId != null)
		{
			// For an id that is already present, the highRes and animated arguments are ignored;
			// the caller gets whichever group the id was first placed in.
			if (m_unitEntryMap.ContainsKey(renderId))
			{
				RenderEntry existingRenderEntry = m_unitEntryMap[renderId];
				CardRenderGroup renderGroup = existingRenderEntry.RenderGroup;

				outTexture = renderGroup.RenderTexture;
				if (renderGroup.TryGetRenderItem(renderId, out outTextureArea))
				{
					existingRenderEntry.RefCount += 1;
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				GameObject renderObj = null;

				// A given texture takes precedence, so prefabPath is only loaded when
				// simpleTexture is null.
				if (simpleTexture != null)
				{
					renderObj = GameUtil.InstantiateScale(m_basicCardRenderPrefab);
					renderObj.GetComponent<MeshRenderer>().material.mainTexture = simpleTexture;
				}
				else
				{
					GameObject renderObjPrefab = Resources.Load<GameObject>(prefabPath);
					if (renderObjPrefab != null)
					{
						renderObj = GameUtil.InstantiateScale(renderObjPrefab);
					}
				}

				if (renderObj != null)
				{
					return AddRenderItem(renderId, renderObj, highRes, animated, out outTexture, out outTextureArea);
				}
				else
				{
					Debug.LogWarning("Could not load prefab at '" + prefabPath + "'");
				}
			}
		}

		outTexture = null;
		outTextureArea = new Rect();
		return false;
	}

	public bool TryAcquireRenderItem(string renderId, bool highRes, out Texture outTexture, out Rect outTextureArea)
	{
		if (renderId != null && m_unitEntryMap.ContainsKey(renderId))
		{
			RenderEntry existingRenderEntry = m_unitEntryMap[renderId];
			CardRenderGroup renderGroup = existingRenderEntry.RenderGroup;

			outTexture = renderGroup.RenderTexture;
			if (renderGroup.TryGetRenderItem(renderId, out outTextureArea))
			{
				existingRenderEntry.RefCount += 1;
				return true;
			}
			else
			{
				return false;
			}
		}

		outTexture = null;
		outTextureArea = new Rect();
		return false;
	}

	public bool AddRenderItem(string renderId, GameObject obj, bool highRes, bool animated, out Texture outTexture, out Rect outTextureArea)
	{
		outTexture = null;
		outTextureArea = new Rect();

		// Does not raise an existing count. A duplicate id is rejected with a warning, so callers
		// that may share ids should go through the acquire methods.
		if (renderId == null)
		{
			return false;
		}

		if (m_unitEntryMap.ContainsKey(renderId))
		{
			Debug.LogWarning("Already added unit " + renderId);
			return false;
		}

		Rect newRenderItemTextureArea = new Rect();

		// Groups are tried in creation order, so earlier groups fill before later ones. A group
		// whose slots are all taken returns false, and the search moves on.
		for (int i = 0; i < m_renderGroups.Count; ++i)
		{
			CardRenderGroup renderGroup = m_renderGroups[i];
			if (renderGroup.HighRes == highRes &&
			    renderGroup.Animated == animated &&
			    renderGroup.AddRenderItem(renderId, obj, out newRenderItemTextureArea))
			{
				outTexture = renderGroup.RenderTexture;
				outTextureArea = newRenderItemTextureArea;
				m_unitEntryMap.Add(renderId, new RenderEntry(renderId, renderGroup, 1));
				return true;
			}
		}

		GameObject newGroupObj = GameUtil.InstantiateScale(m_renderGroupPrefab);
		CardRenderGroup newRenderGroup = newGroupObj.GetComponent<CardRenderGroup>();
		newRenderGroup.Init(highRes, animated);
		newGroupObj.transform.SetParent(this.transform, false);
		// Each new group is offset by 40.96 times its index, read before the group is added to the
		// list. For example, the third group (index 2) lands at x = 81.92 under this object.
		newGroupObj.transform.localPosition = new Vector3(40.96f * m_renderGroups.Count, 0f, 0f);
		m_renderGroups.Add(newRenderGroup);

		if (newRenderGroup.AddRenderItem(renderId, obj, out newRenderItemTextureArea))
		{
			outTexture = newRenderGroup.RenderTexture;
			outTextureArea = newRenderItemTextureArea;
			m_unitEntryMap.Add(renderId, new RenderEntry(renderId, newRenderGroup, 1));
			return true;
		}

		return false;
	}

	public bool ReleaseRenderItem(string renderId)
	{
		if (renderId != null)
		{
			RenderEntry existingRenderEntry;
			if (m_unitEntryMap.TryGetValue(renderId, out existingRenderEntry))
			{
				// Returns true for any known id, even when other references keep the slot alive.
				// Null or unknown ids return false.
				--existingRenderEntry.RefCount;

				if (existingRenderEntry.RefCount <= 0)
				{
					// Last reference released, clear the item.
					existingRenderEntry.RenderGroup.RemoveRenderItem(renderId);
					m_unitEntryMap.Remove(renderId);
				}

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Drops every entry whatever its count. Ids acquired earlier become unknown, and later
	/// releases of them return false.
	/// </summary>
	public void ClearAll()
	{
		for (int i = 0; i < m_renderGroups.Count; ++i)
		{
			m_renderGroups[i].ClearAll();
		}
		m_unitEntryMap.Clear();
	}
}
