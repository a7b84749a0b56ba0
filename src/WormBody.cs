/*
 * Makes a chain of segment transforms trail along the path this object has travelled. On each
 * active frame, in the phase chosen by m_phase, the current position is pushed to the front of a
 * position history. The history is then trimmed to roughly m_length of path, and each segment is
 * placed at an even distance along that path. An inactive frame clears m_wasActive, so the next
 * active frame starts a fresh history. A change in the rounded value of m_doReset snaps all
 * segments to this object.
 */
using UnityEngine;
using System.Collections.Generic;

public class WormBody : MonoBehaviour
{
    [SerializeField]
    private UpdatePhase m_phase;
    [SerializeField]
    private bool m_active;
    [SerializeField]
    [HideInInspector]
    private float m_doReset;

    [SerializeField]
    private Transform[] m_segments = new Transform[0];

    [SerializeField]
    private float m_length = 1f;

    /// <summary>
    /// The newest position is at index 0 and the oldest at the end.
    /// </summary>
    private List<Vector3> m_positions;

    private bool m_wasActive;
    private float m_wasDoReset;

    public enum UpdatePhase
    {
        Update,
        LateUpdate
    }

    public void ResetSegmentPositions()
    {
        for (int i = 0; i < m_segments.Length; i++)
        {
            m_segments[i].position = transform.position;
        }
    }

    private void Update()
    {
        if (m_phase == UpdatePhase.Update)
        {
            if (m_active)
            {
                HandleUpdate();
            }
            else
            {
                m_wasActive = false;
            }
        }
    }

    private void LateUpdate()
    {
        if (m_phase == UpdatePhase.LateUpdate)
        {
            if (m_active)
            {
                HandleUpdate();
            }
            else
            {
                m_wasActive = false;
            }
        }
    }

    private void HandleUpdate()
    {
        if (Mathf.RoundToInt(m_doReset) != Mathf.RoundToInt(m_wasDoReset))
        {
            m_wasDoReset = m_doReset;
            ResetSegmentPositions();
        }

        if (!m_wasActive || m_positions == null)
        {
            m_positions = new List<Vector3>();
            m_positions.Add(transform.position);
            m_wasActive = true;
        }
        else
        {
            m_positions.Insert(0, transform.position);
        }

        float distanceUsed = 0;
        int positionIndex = 0;
        // Finds the first history index where the summed path length reaches m_length; if it is
        // never reached, positionIndex ends equal to Count and nothing is trimmed.
        if (m_positions.Count > 1)
        {
            positionIndex = 1;
            for (; positionIndex < m_positions.Count; positionIndex++)
            {
                distanceUsed += Vector3.Distance(m_positions[positionIndex - 1], m_positions[positionIndex]);
                if (distanceUsed >= m_length)
                {
                    break;
                }
            }
        }

        // Keeps enough points to cover m_length, and at least one more than the segment count;
        // reaching the length at index 5 with 3 segments keeps max(6, 4) = 6 points.
        int keepCount = Mathf.Max(positionIndex + 1, m_segments.Length + 1);
        if (m_positions.Count > keepCount)
        {
            m_positions.RemoveRange(keepCount, m_positions.Count - keepCount);
        }

        // Segments move only when there are at least two of them and the history holds more points
        // than segments.
        if (m_segments.Length > 1 && m_positions.Count > m_segments.Length)
        {
            // Segment i sits at arc distance i * m_length / count from the head; with length 1 and
            // 4 segments that is 0, 0.25, 0.5 and 0.75, so segment 0 stays on this object.
            float totalStep = m_length / m_segments.Length;
            for (int i = 0; i < m_segments.Length; i++)
            {
                Transform t = m_segments[i];
                float step = totalStep * i;
                bool translated = false;

                float oldDistance = 0f;
                float newDistance = 0f;
                for (int j = 1; j < m_positions.Count; j++)
                {
                    newDistance += Vector3.Distance(m_positions[j - 1], m_positions[j]);
                    if (newDistance >= step)
                    {
                        Vector3 endPosition = m_positions[j];
                        Vector3 startPosition = m_positions[j - 1];
                        // A zero-length step, from a frame where the object did not move, gives a
                        // factor of 0 instead of a division by zero.
                        float lerpValue = newDistance > oldDistance ? (step - oldDistance) / (newDistance - oldDistance) : 0f;
                        t.position = Vector3.Lerp(startPosition, endPosition, lerpValue);
                        translated = true;
                        break;
                    }
                    oldDistance = newDistance;
                }

                // If the recorded path is shorter than the needed distance, the segment waits at
                // the oldest recorded position.
                if (!translated)
                {
                    t.position = m_positions[m_positions.Count - 1];
                }
            }
        }
    }

    private void OnDrawGizmos()
    {
        // Draws a faint line of length m_length from this object toward the first segment, then a
        // brighter chain through the segments that skips links with a missing segment.
        if (m_segments.Length > 0)
        {
            Vector3 worldPosition = transform.position;
            Vector3 segmentWorldPosition = m_segments[0].position;
            Vector3 delta = segmentWorldPosition - worldPosition;
            Vector3 startPosition = delta.normalized * m_length;
            Gizmos.color = new Color(1f, 0f, 1f, 0.25f);
            Gizmos.DrawLine(worldPosition, worldPosition + startPosition);
        }

        for (int i = 0; i < m_segments.Length; i++)
        {
            Gizmos.color = new Color(1f, 0f, 1f, 0.5f);
            if (i == 0)
            {
                if (m_segments[i] != null)
                {
                    Gizmos.DrawLine(transform.position, m_segments[i].position);
                }
            }
            else
            {
                if (m_segments[i] != null && m_segments[i - 1] != null)
                {
                    Gizmos.DrawLine(m_segments[i - 1].position, m_segments[i].position);
                }
            }
        }
    }
}
