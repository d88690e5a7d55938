// Stand-in for the Reflection class of the fastJSON library, of which src/fastJSON holds the rest:
// only the GenericGetter delegate that src/fastJSON/Getters.cs names.
namespace fastJSON
{
    public sealed class Reflection
    {
        public delegate object GenericGetter(object obj);
    }
}
