/*
 * Static helpers for uint, int, float and Fx values, plus Vector3 and Rect helpers and Vector3
 * extension methods.
 */
using System;
using UnityEngine;

public static class MathUtil
{
    public static uint Min(uint a, uint b)
    {
        return a < b ? a : b;
    }

    public static Fx Min(Fx a, Fx b)
    {
        return a < b ? a : b;
    }

    public static uint Max(uint a, uint b)
    {
        return a > b ? a : b;
    }

    public static Fx Max(Fx a, Fx b)
    {
        return a > b ? a : b;
    }

    public static Fx Abs(Fx value)
    {
        return value < Fx.Zero ? -value : value;
    }

    public static int Sign(int value)
    {
        return Math.Sign(value);
    }

    public static int Sign(float value)
    {
        return Math.Sign(value);
    }

    public static int Sign(Fx value)
    {
        return Math.Sign(value.RawValue);
    }

    public static Fx Sqrt(Fx value)
    {
        // Zero and negative inputs both return zero.
        if (value <= Fx.Zero)
        {
            return Fx.Zero;
        }

        // Takes the integer square root, bit by bit, of the raw value shifted left by 16 bits, and
        // uses that root as the new raw value.
        UInt128 remainder = (UInt128)(ulong)value.RawValue << 16;
        UInt128 root = 0;
        // Starts at the highest even bit and drops down to the largest power of four that is not
        // above the remainder.
        UInt128 bit = (UInt128)1 << 126;
        while (bit > remainder)
        {
            bit >>= 2;
        }
        while (bit != 0)
        {
            // Each pass settles one bit of the result. For example, a remainder of 16 starts at
            // bit 16 and takes the root to 16, then 8, then 4, which is the answer.
            if (remainder >= root + bit)
            {
                remainder -= root + bit;
                root = (root >> 1) + bit;
            }
            else
            {
                root >>= 1;
            }
            bit >>= 2;
        }
        return new Fx((long)root);
    }

    public static Fx Clamp(Fx value, Fx min, Fx max)
    {
        if (value < min) return min;
        if (value > max) return max;
        return value;
    }

    public static Fx Lerp(Fx from, Fx to, Fx t)
    {
        // t is clamped to 0..1, so the result always lies between from and to.
        return from + (to - from) * Clamp(t, Fx.Zero, Fx.One);
    }

    public static float MoveTowards(float current, float target, float maxDelta)
    {
        // Steps maxDelta toward target and lands exactly on target when it is within reach. For
        // example, (1, 5, 3) gives 4.
        if (Math.Abs(target - current) <= maxDelta)
        {
            return target;
        }
        return current + Math.Sign(target - current) * maxDelta;
    }

    public static uint MoveTowards(uint current, uint target, uint maxDelta)
    {
        // The values are compared before subtracting, so the unsigned difference never wraps. For
        // example, (10, 3, 4) gives 6.
        if (current > target)
        {
            return current - target <= maxDelta ? target : current - maxDelta;
        }
        return target - current <= maxDelta ? target : current + maxDelta;
    }

    public static Fx MoveTowards(Fx current, Fx target, Fx maxDelta)
    {
        if (Abs(target - current) <= maxDelta)
        {
            return target;
        }
        return current < target ? current + maxDelta : current - maxDelta;
    }

    /// <summary>
    /// Copies the top set bit of value - 1 into every lower bit, then adds one. For example, 5
    /// gives 8 and 8 stays 8, while 0 gives 0.
    /// </summary>
    public static int NextHighestPowerOf2(int value)
    {
        value--;
        value |= value >> 1;
        value |= value >> 2;
        value |= value >> 4;
        value |= value >> 8;
        value |= value >> 16;
        return value + 1;
    }

    /// <summary>
    /// t is not clamped, so values outside 0..1 extrapolate beyond from or to.
    /// </summary>
    public static Vector3 LerpVectorNoClamp(Vector3 from, Vector3 to, float t)
    {
        return from + (to - from) * t;
    }

    public static Vector3 Multiply3(Vector3 a, Vector3 b)
    {
        return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    public static Rect GetSubRectWithAspect(Rect rect, float aspect)
    {
        // Returns the largest centred rect of the given width/height ratio that fits inside rect.
        // A rect that is too wide is trimmed in width, otherwise it is trimmed in height. For
        // example, 200x100 at aspect 1 gives 100x100, offset 50 to the right.
        if (rect.width / rect.height > aspect)
        {
            float width = rect.height * aspect;
            return new Rect(rect.x + (rect.width - width) * 0.5f, rect.y, width, rect.height);
        }
        float height = rect.width / aspect;
        return new Rect(rect.x, rect.y + (rect.height - height) * 0.5f, rect.width, height);
    }

    public static Vector3 ChangeX(this Vector3 v, float x)
    {
        return new Vector3(x, v.y, v.z);
    }

    public static Vector3 ChangeY(this Vector3 v, float y)
    {
        return new Vector3(v.x, y, v.z);
    }

    public static Vector3 ChangeZ(this Vector3 v, float z)
    {
        return new Vector3(v.x, v.y, z);
    }
}
