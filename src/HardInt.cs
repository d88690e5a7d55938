/*
 * Holds an int without keeping its plain value in any field: each write stores the number
 * XOR-masked with random per-instance keys in a randomly chosen slot of a 64-entry buffer, plus a
 * second copy masked with different keys. Get decodes the slot and compares it with the second
 * copy, returning 0 when they disagree. Arithmetic operators always build a new instance, so every
 * result gets fresh keys, and comparisons work on the decoded values.
 */
using System;

public class HardInt
{
    private const int BufferSize = 64;

    private readonly Random _rnd = new Random();

    /// <summary>
    /// Only one slot holds the live value; the others hold leftovers from earlier writes or zeros.
    /// </summary>
    private readonly int[] _values = new int[HardInt.BufferSize];
    private readonly int _xValue1;
    private readonly int _xValue2;
    private readonly int _xValue3;
    private int _value;
    private int _curIndex;

    public HardInt(int initValue = 0)
    {
        // The three keys stay fixed for the life of the instance; with Int32.MaxValue as the
        // exclusive upper bound, Next never returns that value itself.
        _xValue1 = _rnd.Next(Int32.MinValue, Int32.MaxValue);
        _xValue2 = _rnd.Next(Int32.MinValue, Int32.MaxValue);
        _xValue3 = _rnd.Next(Int32.MinValue, Int32.MaxValue);

        // _curIndex holds the slot XORed with _xValue1, not the slot itself, and XORing again
        // recovers 0..63. Example: slot 5 with key K is stored as 5^K, and (5^K)^K gives 5.
        _curIndex = _rnd.Next(0, HardInt.BufferSize) ^ _xValue1;

        Set(initValue);
    }

    public void Set(int value)
    {
        // Overwrites the previously used slot before moving on, so the old encoded value does not
        // stay in the buffer.
        _values[_curIndex ^ _xValue1] = _curIndex ^ _xValue2;

        _curIndex = _rnd.Next(0, HardInt.BufferSize) ^ _xValue1;

        // The slot copy is masked with keys 1 and 2 and the check copy with keys 2 and 3, so the
        // two stored forms differ from each other and from the plain value.
        _values[_curIndex ^ _xValue1] = value ^ _xValue1 ^ _xValue2;
        _value = value ^ _xValue2 ^ _xValue3;
    }

    public int Get()
    {
        var value = _values[_curIndex ^ _xValue1] ^ _xValue1 ^ _xValue2;

        // If either the slot or _value was changed outside Set, the decoded copies differ and 0 is
        // returned instead of either one.
        return value != (_value ^ _xValue2 ^ _xValue3) ? 0 : value;
    }

    #region Operators

    /// <summary>
    /// Increment and decrement return a new HardInt, so a++ rebinds the variable to a fresh
    /// instance with new keys rather than changing the old one.
    /// </summary>
    public static HardInt operator ++(HardInt a) { return new HardInt(a.Get() + 1); }

    public static HardInt operator --(HardInt a) { return new HardInt(a.Get() - 1); }

    public static HardInt operator +(HardInt a, HardInt b) { return new HardInt(a.Get() + b.Get()); }

    public static HardInt operator +(int a, HardInt b) { return new HardInt(a + b.Get()); }

    public static HardInt operator +(HardInt a, int b) { return new HardInt(a.Get() + b); }

    public static HardInt operator -(HardInt a, HardInt b) { return new HardInt(a.Get() - b.Get()); }

    public static HardInt operator -(int a, HardInt b) { return new HardInt(a - b.Get()); }

    public static HardInt operator -(HardInt a, int b) { return new HardInt(a.Get() - b); }

    public static bool operator >(HardInt a, HardInt b) { return a.Get() > b.Get(); }

    public static bool operator >(HardInt a, int b) { return a.Get() > b; }

    public static bool operator >(int a, HardInt b) { return a > b.Get(); }

    public static bool operator <(HardInt a, HardInt b) { return a.Get() < b.Get(); }

    public static bool operator <(HardInt a, int b) { return a.Get() < b; }

    public static bool operator <(int a, HardInt b) { return a < b.Get(); }

    public static bool operator >=(HardInt a, HardInt b) { return a.Get() >= b.Get(); }

    public static bool operator >=(HardInt a, int b) { return a.Get() >= b; }

    public static bool operator >=(int a, HardInt b) { return a >= b.Get(); }

    public static bool operator <=(HardInt a, HardInt b) { return a.Get() <= b.Get(); }

    public static bool operator <=(HardInt a, int b) { return a.Get() <= b; }

    public static bool operator <=(int a, HardInt b) { return a <= b.Get(); }

    /// <summary>
    /// Compares decoded values, so two instances with different keys but the same number are equal.
    /// </summary>
    public static bool operator ==(HardInt a, HardInt b) { return a.Get() == b.Get(); }

    public static bool operator ==(HardInt a, int b) { return a.Get() == b; }

    public static bool operator ==(int a, HardInt b) { return a == b.Get(); }

    public static bool operator !=(HardInt a, HardInt b) { return !(a.Get() == b.Get()); }

    public static bool operator !=(HardInt a, int b) { return !(a.Get() == b); }

    public static bool operator !=(int a, HardInt b) { return !(a == b.Get()); }    

    #endregion Operators

    #region Override members

    public override string ToString() { return Get().ToString(); }

    public override bool Equals(object obj)
    {
        // Only an exact HardInt type counts; subclasses and boxed ints return false.
        if (obj == null || (obj.GetType() != typeof(HardInt)))
        {
            return false;
        }

        return this == ((HardInt)obj);
    }

    public override int GetHashCode()
    {
        // The hash is the decoded value, which keeps it consistent with Equals.
        return this.Get();
    }

    #endregion Override members
}
