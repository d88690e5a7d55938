/// <summary>
/// Internal value type holding four public unsigned 32-bit fields, A through D.
/// </summary>
internal struct SwrveABCDStruct
{
    public uint A;
    public uint B;
    public uint C;
    public uint D;
}
