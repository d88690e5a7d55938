/*
 * Wraps a getter and setter pair, so reading or writing Value goes straight to whatever storage
 * the two delegates reach.
 */
using System;

namespace ObleNia
{
    public sealed class Ref<T>
    {
        private readonly Func<T> _getter;
        private readonly Action<T> _setter;

        public Ref(Func<T> getter, Action<T> setter)
        {
            _getter = getter;
            _setter = setter;
        }

        public T Value
        {
            get { return _getter(); }
            set { _setter(value); }
        }
    }
}
