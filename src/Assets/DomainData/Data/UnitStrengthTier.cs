public enum UnitStrengthTier
{
    Trivial,
    Minion,
    Normal,
    Elite,
    /// <summary>
    /// A unit of this tier reports a boss death when destroyed, which clears its enemy board.
    /// </summary>
    Boss,
}
