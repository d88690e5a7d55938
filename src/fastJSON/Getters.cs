/*
 * Internal record that pairs Name and lcName strings with a Reflection.GenericGetter.
 */
using System.Reflection.Emit;

namespace fastJSON
{
    internal struct Getters
    {
        public string Name;
        public string lcName;
        public Reflection.GenericGetter Getter;
    }
}
