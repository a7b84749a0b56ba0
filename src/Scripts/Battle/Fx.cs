/*
 * Arithmetic on integers scaled by 65536, so results never depend on floating-point hardware.
 * Addition, negation and comparison work on the raw integers directly. Multiplication and division
 * widen to Int128 before rescaling, so intermediate values can't overflow a long. Floats only come
 * in or go out through the conversion methods.
 */
using System;
using System.Globalization;

/// <summary>
/// Deterministic fixed-point number: a 64-bit raw value with 16 fractional bits.
/// Multiplication and division round to nearest (halves away from zero); conversions to int/uint truncate toward zero.
/// </summary>
public struct Fx
{
    private const int s_fractionalBits = 16;
    /// <summary>
    /// Raw value of 1.0 is 65536, so Half is 32768.
    /// </summary>
    private const long s_oneRaw = 1L << s_fractionalBits;

    private long m_raw;

    public Fx(long rawValue)
    {
        m_raw = rawValue;
    }

    public long RawValue { get { return m_raw; } }

    public static readonly Fx Zero = new Fx(0L);
    public static readonly Fx One = new Fx(s_oneRaw);
    public static readonly Fx Half = new Fx(s_oneRaw / 2);

    public static Fx FromInt(int value)
    {
        return new Fx((long)value << s_fractionalBits);
    }

    public static Fx FromUint(uint value)
    {
        return new Fx((long)value << s_fractionalBits);
    }

    public static Fx FromFloat(float value)
    {
        // The float is scaled in double and rounded, e.g. 1.5f becomes raw 98304.
        return new Fx((long)Math.Round((double)value * s_oneRaw, MidpointRounding.AwayFromZero));
    }

    public float ToFloat()
    {
        return (float)((double)m_raw / s_oneRaw);
    }

    public static implicit operator Fx(int value) { return FromInt(value); }
    public static implicit operator Fx(uint value) { return FromUint(value); }
    public static implicit operator Fx(float value) { return FromFloat(value); }
    /// <summary>
    /// Example of the truncation: raw −98304 (−1.5) gives −1, not −2.
    /// </summary>
    public static explicit operator int(Fx value) { return (int)(value.m_raw / s_oneRaw); }
    public static explicit operator uint(Fx value) { return (uint)(value.m_raw / s_oneRaw); }
    public static explicit operator float(Fx value) { return value.ToFloat(); }

    public static Fx operator +(Fx a, Fx b) { return new Fx(a.m_raw + b.m_raw); }
    public static Fx operator -(Fx a, Fx b) { return new Fx(a.m_raw - b.m_raw); }
    public static Fx operator -(Fx a) { return new Fx(-a.m_raw); }

    public static Fx operator *(Fx a, Fx b)
    {
        // The raw product has 32 fractional bits; Int128 keeps it exact before it is shifted back
        // by 16.
        Int128 product = (Int128)a.m_raw * b.m_raw;
        bool negative = product < 0;
        Int128 magnitude = negative ? -product : product;
        // Rounding is applied to the magnitude, so signs round the same way: raw 3 × Half is
        // 98304, and adding 32768 then shifting by 16 gives 2; raw −3 × Half gives −2.
        long result = (long)((magnitude + (s_oneRaw / 2)) >> s_fractionalBits);
        return new Fx(negative ? -result : result);
    }

    public static Fx operator /(Fx a, Fx b)
    {
        // The numerator is shifted up by 16 first, so the quotient comes out in raw units.
        Int128 numerator = (Int128)a.m_raw << s_fractionalBits;
        Int128 denominator = b.m_raw;
        bool negative = (numerator < 0) != (denominator < 0);
        if (numerator < 0) numerator = -numerator;
        if (denominator < 0) denominator = -denominator;
        // Adding half the divisor before dividing the magnitudes rounds to nearest: One / 3 is
        // (4294967296 + 98304) / 196608 = raw 21845. A zero divisor throws DivideByZeroException
        // from the Int128 division.
        long result = (long)((numerator + denominator / 2) / denominator);
        return new Fx(negative ? -result : result);
    }

    public static bool operator ==(Fx a, Fx b) { return a.m_raw == b.m_raw; }
    public static bool operator !=(Fx a, Fx b) { return a.m_raw != b.m_raw; }
    public static bool operator <(Fx a, Fx b) { return a.m_raw < b.m_raw; }
    public static bool operator >(Fx a, Fx b) { return a.m_raw > b.m_raw; }
    public static bool operator <=(Fx a, Fx b) { return a.m_raw <= b.m_raw; }
    public static bool operator >=(Fx a, Fx b) { return a.m_raw >= b.m_raw; }

    public override bool Equals(object obj)
    {
        return obj is Fx && ((Fx)obj).m_raw == m_raw;
    }

    public override int GetHashCode()
    {
        return m_raw.GetHashCode();
    }

    public override string ToString()
    {
        // The value is formatted through double with the invariant culture, e.g. raw 98304 prints
        // 1.5 whatever the device's decimal separator is.
        return ((double)m_raw / s_oneRaw).ToString(CultureInfo.InvariantCulture);
    }
}
