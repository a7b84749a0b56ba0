/*
 * Draws a jagged lightning bolt through a chain of joint Transforms by rebuilding child
 * LineRenderers. HandleUpdate, run in Update or LateUpdate as chosen, rebuilds when a joint has
 * moved or the frame duration has passed. A rebuild destroys the previous line objects, builds one
 * jittered point list and makes one LineRenderer per renderer-info entry, each styled by that
 * entry. Joint positions are stored after each build so later frames can tell whether they moved.
 */
using UnityEngine;

public class LightningBuilder : UnityEngine.MonoBehaviour
{

	public enum UpdatePhase
	{

		Update,

		LateUpdate
	}

	private const string OBJECT_NAME = "Lightning";

	private const float JOINT_RADIUS = 0.075f;

	[UnityEngine.SerializeField]
	private LightningBuilder.UpdatePhase m_updatePhase;

	[UnityEngine.SerializeField]
	private float m_frameDuration = 0.05f;

	[UnityEngine.RangeAttribute(0f, 1f)]
	[UnityEngine.SerializeField]
	private float m_stutterLikelihood;

	/// <summary>
	/// Per-axis limit of the random offset, so a jittered point moves up to this far along each of
	/// X, Y and Z.
	/// </summary>
	[UnityEngine.SerializeField]
	private float m_maxZig = 0.5f;

	/// <summary>
	/// Range for the segment pick per joint pair; the rounded pick minus one gives the segments
	/// used, with a floor of 2.
	/// </summary>
	[UnityEngine.SerializeField]
	private float m_minZigPerConnection = 3f;

	[UnityEngine.SerializeField]
	private float m_maxZigPerConnection = 3f;

	[UnityEngine.SerializeField]
	private float m_widthMultiplier = 1f;

	[UnityEngine.SerializeField]
	private UnityEngine.Color m_colorMultiplier = UnityEngine.Color.white;

	[UnityEngine.SerializeField]
	private UnityEngine.Transform[] m_joints;

	[UnityEngine.SerializeField]
	private LightningBuilderLineRendererInfo[] m_rendererInfo;

	private UnityEngine.GameObject[] m_lineRendererContainers;

	private UnityEngine.Vector3[] m_previousJointPositions;

	private float m_lastUpdate;

	private void Update()
	{
		if (m_updatePhase == LightningBuilder.UpdatePhase.Update)
		{
			HandleUpdate();
		}
	}

	private void LateUpdate()
	{
		if (m_updatePhase == LightningBuilder.UpdatePhase.LateUpdate)
		{
			HandleUpdate();
		}
	}

	private void HandleUpdate()
	{
		bool flag = false;
		// A rebuild is forced when joints were never recorded, their count changed, or any
		// non-null joint moved since the last build.
		if (m_joints == null || m_previousJointPositions == null || m_joints.Length != m_previousJointPositions.Length)
		{
			flag = true;
		}
		else
		{
			for (int i = 0; i < m_joints.Length; i++)
			{
				if (m_joints[i] != null && m_joints[i].position != m_previousJointPositions[i])
				{
					flag = true;
					break;
				}
			}
		}
		// Without movement, the bolt still regenerates every m_frameDuration seconds, giving fresh
		// jitter while the joints stand still.
		if (flag || UnityEngine.Time.time - m_lastUpdate > m_frameDuration)
		{
			if (m_lineRendererContainers != null)
			{
				for (int j = m_lineRendererContainers.Length - 1; j >= 0; j--)
				{
					// Destroyed at once rather than at frame end, so old and new bolts never show
					// together.
					UnityEngine.Object.DestroyImmediate(m_lineRendererContainers[j]);
				}
			}
			// A stutter leaves no bolt and keeps the old joint record, so if joints moved, a
			// rebuild is tried again the next frame.
			if (m_joints != null && m_joints.Length > 1 && m_rendererInfo != null && m_rendererInfo.Length > 0 && UnityEngine.Random.value >= m_stutterLikelihood)
			{
				m_lineRendererContainers = new UnityEngine.GameObject[m_rendererInfo.Length];
				// E.g. a pick of 3 gives 2 segments per connection; with 4 joints the list holds 3
				// × 2 + 1 = 7 points.
				int num = UnityEngine.Mathf.RoundToInt(UnityEngine.Random.Range(m_minZigPerConnection, m_maxZigPerConnection)) - 1;
				if (num < 2)
				{
					num = 2;
				}
				UnityEngine.Vector3[] array = new UnityEngine.Vector3[(m_joints.Length - 1) * num + 1];
				for (int k = 0; k < m_joints.Length - 1; k++)
				{
					if (m_joints[k] != null && m_joints[k + 1] != null)
					{
						if (k == 0)
						{
							// The first point sits exactly on the first joint and the last on the
							// last joint; every other joint point and each in-between point gets a
							// random offset.
							array[k * num] = m_joints[k].position;
						}
						else
						{
							array[k * num] = m_joints[k].position + this.GetRandomVector3(m_maxZig);
						}
						for (int l = 1; l < num; l++)
						{
							// In-between points start evenly spaced at l/num along the joint pair
							// before the offset is added.
							array[k * num + l] = UnityEngine.Vector3.Lerp(m_joints[k].position, m_joints[k + 1].position, 1f / (float)num * (float)l) + this.GetRandomVector3(m_maxZig);
						}
					}
				}
				array[array.Length - 1] = m_joints[m_joints.Length - 1].position;
				for (int m = 0; m < m_rendererInfo.Length; m++)
				{
					if (m_rendererInfo[m] != null)
					{
						// Every info entry gets its own child holding the same points, so the
						// layered lines share one shape and differ only in style.
						m_lineRendererContainers[m] = new UnityEngine.GameObject();
						m_lineRendererContainers[m].name = "Lightning";
						// The points are world positions, which LineRenderer uses by default.
						m_lineRendererContainers[m].transform.SetParent(base.transform, false);
						UnityEngine.LineRenderer lineRenderer = m_lineRendererContainers[m].AddComponent<UnityEngine.LineRenderer>();
						lineRenderer.SetVertexCount(array.Length);
						for (int n = 0; n < array.Length; n++)
						{
							lineRenderer.SetPosition(n, array[n]);
						}
						m_rendererInfo[m].ApplyToLineRenderer(lineRenderer, m_widthMultiplier, m_colorMultiplier);
					}
				}
				m_previousJointPositions = new UnityEngine.Vector3[m_joints.Length];
				for (int num2 = 0; num2 < m_joints.Length; num2++)
				{
					if (m_joints[num2] != null)
					{
						m_previousJointPositions[num2] = m_joints[num2].position;
					}
				}
			}
			m_lastUpdate = UnityEngine.Time.time;
		}
	}

	private UnityEngine.Vector3 GetRandomVector3(float maxValue)
	{
		// Each axis is uniform in [-maxValue, maxValue]: Random.value 0 gives -maxValue and 1
		// gives +maxValue.
		return new UnityEngine.Vector3(-maxValue + maxValue * 2f * UnityEngine.Random.value, -maxValue + maxValue * 2f * UnityEngine.Random.value, -maxValue + maxValue * 2f * UnityEngine.Random.value);
	}

	private void OnDrawGizmos()
	{
		if (m_joints != null && m_joints.Length > 1)
		{
			UnityEngine.Gizmos.color = UnityEngine.Color.cyan;
			for (int i = 0; i < m_joints.Length - 1; i++)
			{
				if (m_joints[i] != null && m_joints[i + 1] != null)
				{
					UnityEngine.Gizmos.DrawSphere(m_joints[i].position, 0.075f);
					UnityEngine.Gizmos.DrawLine(m_joints[i].position, m_joints[i + 1].position);
				}
			}
			if (m_joints[m_joints.Length - 1] != null)
			{
				UnityEngine.Gizmos.DrawSphere(m_joints[m_joints.Length - 1].position, 0.075f);
			}
		}
	}
}
