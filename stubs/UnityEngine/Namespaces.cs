// Stand-in for the Unity engine: the namespaces UnityEngine.Serialization and
// UnityEngine.Assertions, which game files name in using directives without using their types.
namespace UnityEngine.Serialization
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class FormerlySerializedAsAttribute : System.Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
