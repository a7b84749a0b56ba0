using UnityEngine;

/// <summary>
/// A special effect that supports moving to a target position
/// </summary>
public class MoveEffect : SpecialEffectBase
{
    [SerializeField]
    private Transform m_targetLocation;

    /// <summary>
    /// Set the target location to move to
    /// </summary>
    /// <param name="worldPosition">World position</param>
    public void SetTargetLocation(Vector3 worldPosition)
    {
        // Sets the target's world position; its parent is left unchanged.
        m_targetLocation.position = worldPosition;
    }
}
