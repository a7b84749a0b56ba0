/// <summary>
/// Four values, Overwrite, Multiple, Independent and Custom, numbered 0 to 3.
/// </summary>
public enum AbilityStackingRule
{
    Overwrite,
    Multiple,
    Independent,
    Custom,
}
