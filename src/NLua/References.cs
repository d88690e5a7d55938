/*
 * Two negative reference sentinels: RefNil is -1 and NoRef is -2.
 */
namespace NLua
{
    public enum References
    {
        RefNil = -1,
        NoRef = -2
    }
}
