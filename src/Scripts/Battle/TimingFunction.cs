/// <summary>
/// Selects how an attack's timing is resolved: Instant or Critical.
/// </summary>
public enum TimingFunction
{
    Instant,
    Critical,
}
