using System;
using System.Collections.Generic;
using UnityEngine;

namespace System
{
    /// <summary>
    /// Tuple type that contains the value of basic types as well as other tuples inside and is also immutable
    /// </summary>
    /// <typeparam name="T1">First item Type</typeparam>
    /// <typeparam name="T2">Second item Type</typeparam>
    public sealed class Tuple<T1, T2> : IEquatable<Tuple<T1, T2>>
    {
        readonly T1 item1;
        readonly T2 item2;

        /// <summary>
        /// Constructor to create a two-item Tuple
        /// </summary>
        /// <param name="item1">First Item</param>
        /// <param name="item2">Second Item</param>
        public Tuple(T1 item1, T2 item2)
        {
            this.item1 = item1;
            this.item2 = item2;
        }

        public T1 Item1 { get { return item1; } }
        public T2 Item2 { get { return item2; } }

        public override string ToString()
        {
            return string.Format("Tuple({0}, {1})", Item1, Item2);
        }

        public override bool Equals(object obj)
        {            
            // The 'as' cast gives null for any other type, so the result is false.
            return Equals(obj as Tuple<T1, T2>);
        }

        public bool Equals(Tuple<T1, T2> other)
        {
            // ReferenceEquals is used so that the overloaded == operator is not called from inside
            // Equals.
            if (ReferenceEquals(null, other)) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            return EqualityComparer<T1>.Default.Equals(item1, other.item1) && EqualityComparer<T2>.Default.Equals(item2, other.item2);
        }

        public override int GetHashCode()
        {
            // Multiplication binds before XOR, so the first hash is scaled and swapped items hash
            // differently. With item hashes 1 and 2 the result is 397 ^ 2 = 399, and with the
            // items swapped it is 794 ^ 1 = 795.
            return EqualityComparer<T1>.Default.GetHashCode(item1) * 397 ^ EqualityComparer<T2>.Default.GetHashCode(item2);            
        }

        public static bool operator ==(Tuple<T1, T2> left, Tuple<T1, T2> right)
        {
            // This is the static object.Equals, so two nulls compare equal and a single null
            // compares unequal.
            return Equals(left, right);
        }

        public static bool operator !=(Tuple<T1, T2> left, Tuple<T1, T2> right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Support for more readable way of tuple unpackage. Call tuple.Unpack((t1, t2) => {});
        /// </summary>
        /// <param name="unpackerDelegate">Delegate function that will receive deserialized items</param>
        public void Unpack(Action<T1,T2> unpackerDelegate)
        {
            // A null delegate throws here.
            unpackerDelegate(Item1, Item2);
        }

    }
}
