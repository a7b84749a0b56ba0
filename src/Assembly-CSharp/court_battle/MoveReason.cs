/// <summary>
/// Reasons for a unit move: default, forced, force swap or limited.
/// </summary>
public enum MoveReason
{
    Default,
    Forced,
    ForceSwap,
    Limited,
}
