/*
 * Internal value type pairing a class Type with a jagged array of return-type arrays.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace NLua
{
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    internal struct LuaClassType
    {
        public Type         klass;
        public Type[][]     returnTypes;
    }
}
