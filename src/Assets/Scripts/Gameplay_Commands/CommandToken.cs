/// <summary>
/// Command kinds numbered 0 to 9, which fit a token's four-bit type field.
/// </summary>
public enum CommandToken
{
    Nop,
    Start,
    Tick,
    Step,
    Move,
    Attack,
    Ability,
    Meter,
    Score,
    Revive,
}
