/*
 * Pairs a unit transform with an optional ghost and start and end markers. Init fixes the start
 * and end positions, the lerp methods move the unit or ghost between given points, and Reset
 * returns both to the start. Every move keeps the transform's own Z, and a missing unit or ghost
 * turns its moves into no-ops and makes its position read as zero.
 */
using UnityEngine;

[System.Serializable]
public class MoveTestUnit
{
    public Transform unit;
    public Transform ghost;
    public Transform initialPosition;
    public Transform targetPosition;

    [HideInInspector]
    public Vector3 startPosition;
    [HideInInspector]
    public Vector3 endPosition;

    public void Init()
    {
        // Without a marker, the unit's current position is used, so a unit with no markers gets
        // equal start and end positions.
        startPosition = initialPosition != null ? initialPosition.position : unitPosition;
        endPosition = targetPosition != null ? targetPosition.position : unitPosition;
        unitPosition = startPosition;
        ghostPosition = startPosition;
    }

    public void Reset()
    {
        unitPosition = startPosition;
        ghostPosition = startPosition;
        if (ghost != null)
        {
            ghost.gameObject.SetActive(false);
        }
    }

    public void ResetGhost()
    {
        if (ghost != null)
        {
            ghost.gameObject.SetActive(false);
        }
    }

    public bool isEmpty
    {
        get
        {
            return unit == null;
        }
    }

    public void LerpUnitPos(Vector3 a, Vector3 b, float t)
    {
        unitPosition = Vector3.Lerp(a, b, t);
    }

    /// <summary>
    /// Showing the ghost here makes it appear on the first preview step; Reset and ResetGhost hide
    /// it again.
    /// </summary>
    public void LerpGhostPos(Vector3 a, Vector3 b, float t)
    {
        if (ghost != null)
        {
            ghost.gameObject.SetActive(true);
        }
        ghostPosition = Vector3.Lerp(a, b, t);
    }

    public Vector3 unitPosition
    {
        get
        {
            return unit != null ? unit.position : Vector3.zero;
        }
        set
        {
            if (unit != null)
            {
                // Only X and Y are taken from the value, keeping the transform's current Z.
                unit.position = new Vector3(value.x, value.y, unit.position.z);
            }
        }
    }

    public Vector3 ghostPosition
    {
        get
        {
            return ghost != null ? ghost.position : Vector3.zero;
        }
        set
        {
            if (ghost != null)
            {
                ghost.position = new Vector3(value.x, value.y, ghost.position.z);
            }
        }
    }
}
