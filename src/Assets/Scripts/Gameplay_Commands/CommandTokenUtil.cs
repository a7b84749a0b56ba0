/*
 * Each Create method shifts its payload above the type bits through Pack. Each TryParse method
 * reverses this through TryGetPayload and returns false when the type field names another command.
 * The parsers still fill their out values on a mismatch, so only a true result makes those values
 * meaningful. TryParseCommandToken checks only that the type is one of the ten known values.
 */
using System.Collections.Generic;

/// <summary>
/// Packs battle commands into a ulong: the low 4 bits hold the CommandToken, the payload sits above them.
/// Move: unit id in 20 bits, path length in 4 bits, then up to 9 tiles of 2-bit x and 2-bit y.
/// </summary>
public static class CommandTokenUtil
{
    private const int s_typeBits = 4;
    private const ulong s_typeMask = 0xF;
    private const int s_moveUnitIdBits = 20;
    /// <summary>
    /// The Move path count starts at bit 24 (4 + 20), and the tiles start at bit 28.
    /// </summary>
    private const int s_movePathCountShift = s_typeBits + s_moveUnitIdBits;
    private const int s_movePathShift = s_movePathCountShift + 4;
    /// <summary>
    /// Nine tiles of four bits each run from bit 28 up to bit 64 (28 + 36), filling the ulong
    /// exactly.
    /// </summary>
    private const int s_maxPathLength = 9;

    private static ulong Pack(CommandToken command, ulong payload)
    {
        // Pack shifts the payload left by four, so any payload bits above bit 59 are lost.
        return (payload << s_typeBits) | (ulong)command;
    }

    private static bool TryGetPayload(ulong token, CommandToken command, out ulong payload)
    {
        payload = token >> s_typeBits;
        return (token & s_typeMask) == (ulong)command;
    }

    public static bool TryParseCommandToken(ulong token, out CommandToken command)
    {
        ulong type = token & s_typeMask;
        command = (CommandToken)type;
        // Type values 10 to 15 are rejected, yet command is still set to the cast value.
        return type <= (ulong)CommandToken.Revive;
    }

    public static ulong CreateStartToken()
    {
        return Pack(CommandToken.Start, 0);
    }

    public static ulong CreateReviveToken()
    {
        return Pack(CommandToken.Revive, 0);
    }

    public static ulong CreateTickToken(uint numTicks)
    {
        return Pack(CommandToken.Tick, numTicks);
    }

    public static bool TryParseTickToken(ulong token, out uint numTicks)
    {
        ulong payload;
        bool valid = TryGetPayload(token, CommandToken.Tick, out payload);
        numTicks = (uint)payload;
        return valid;
    }

    public static ulong CreateStepToken(uint numSteps, bool allowAITasks)
    {
        // The step count takes the low 32 payload bits and the AI flag takes payload bit 32, which
        // lands at token bit 36.
        return Pack(CommandToken.Step, numSteps | ((allowAITasks ? 1UL : 0UL) << 32));
    }

    public static bool TryParseStepToken(ulong token, out uint numSteps, out bool allowAITasks)
    {
        ulong payload;
        bool valid = TryGetPayload(token, CommandToken.Step, out payload);
        numSteps = (uint)payload;
        allowAITasks = ((payload >> 32) & 1) != 0;
        return valid;
    }

    public static ulong CreateAttackToken(uint unitId)
    {
        return Pack(CommandToken.Attack, unitId);
    }

    public static bool TryParseAttackToken(ulong token, out uint unitId)
    {
        ulong payload;
        bool valid = TryGetPayload(token, CommandToken.Attack, out payload);
        unitId = (uint)payload;
        return valid;
    }

    public static ulong CreateAbilityToken(uint unitId, uint abilityInstanceId)
    {
        // The unit id keeps its low 28 bits, and the ability instance id fills payload bits 28 to
        // 59. For example, unit 5 with ability 3 gives payload 0x30000005.
        return Pack(CommandToken.Ability, (unitId & 0x0FFFFFFF) | ((ulong)abilityInstanceId << 28));
    }

    public static bool TryParseAbilityToken(ulong token, out uint unitId, out uint abilityInstanceId)
    {
        ulong payload;
        bool valid = TryGetPayload(token, CommandToken.Ability, out payload);
        unitId = (uint)(payload & 0x0FFFFFFF);
        abilityInstanceId = (uint)(payload >> 28);
        return valid;
    }

    public static ulong CreateScoreToken(uint unitId, TimingScore score)
    {
        // The unit id takes the low 32 payload bits, and the score's numeric value sits from
        // payload bit 32 upward.
        return Pack(CommandToken.Score, unitId | ((ulong)score << 32));
    }

    public static bool TryParseScoreToken(ulong token, out uint unitId, out TimingScore score)
    {
        ulong payload;
        bool valid = TryGetPayload(token, CommandToken.Score, out payload);
        unitId = (uint)payload;
        score = (TimingScore)(payload >> 32);
        // A score value above Perfect fails the parse even when the type matches.
        return valid && score <= TimingScore.Perfect;
    }

    public static ulong CreateMeterToken(uint meterPoints)
    {
        return Pack(CommandToken.Meter, meterPoints);
    }

    public static bool TryParseMeterToken(ulong token, out uint meterPoints)
    {
        ulong payload;
        bool valid = TryGetPayload(token, CommandToken.Meter, out payload);
        meterPoints = (uint)payload;
        return valid;
    }

    public static ulong CreateMoveToken(uint unitId, List<Vector2i> path)
    {
        // A path longer than nine tiles is cut down to its first nine.
        int count = path.Count < s_maxPathLength ? path.Count : s_maxPathLength;
        // Only the unit id's low 20 bits are kept, so 0x100005 comes back as 5.
        ulong token = Pack(CommandToken.Move, unitId & ((1u << s_moveUnitIdBits) - 1));
        token |= (ulong)count << s_movePathCountShift;
        for (int i = 0; i < count; i++)
        {
            // Each coordinate keeps only its low two bits, values 0 to 3; tile (2,1) packs as 2 |
            // 1<<2 = 6.
            ulong tile = (uint)(path[i].x & 3) | ((uint)(path[i].y & 3) << 2);
            // Tile i sits at bit 28 + 4i.
            token |= tile << (s_movePathShift + i * 4);
        }
        return token;
    }

    public static bool TryParseMoveToken(ulong token, out uint unitId, out List<Vector2i> path)
    {
        ulong payload;
        bool valid = TryGetPayload(token, CommandToken.Move, out payload);
        unitId = (uint)(payload & ((1u << s_moveUnitIdBits) - 1));
        // The count is read from the token itself at bit 24, the same place CreateMoveToken wrote
        // it.
        int count = (int)((token >> s_movePathCountShift) & 0xF);
        path = new List<Vector2i>(count);
        // A count field above nine fails the parse, and path comes back as the empty list.
        if (!valid || count > s_maxPathLength)
        {
            return false;
        }
        for (int i = 0; i < count; i++)
        {
            // Shifting the whole token and masking with 3 isolates each coordinate of tile i.
            ulong tile = token >> (s_movePathShift + i * 4);
            path.Add(new Vector2i((int)(tile & 3), (int)((tile >> 2) & 3)));
        }
        return true;
    }
}
