/*
 * Wraps a System.Type as a distinct value that forwards member and method lookups and compares
 * equal to the wrapped Type or to another wrapper of it.
 */
using System;
using System.Reflection;

namespace NLua
{
	public class ProxyType
	{
		private Type proxy;

		public ProxyType(Type proxy)
		{
			this.proxy = proxy;
		}

		public override string ToString()
		{
			return "ProxyType(" + this.UnderlyingSystemType + ")";
		}

		public Type UnderlyingSystemType { get { return this.proxy; } }

		public override bool Equals(object obj)
		{
			// A ProxyType argument is unwrapped, so two wrappers of one Type are equal, and
			// GetHashCode uses the wrapped Type's hash to match.
			if (obj is Type)
				return this.proxy.Equals((Type)obj);
			else if (obj is ProxyType)
				return this.proxy.Equals(((ProxyType)obj).UnderlyingSystemType);
			else
				return this.proxy.Equals(obj);
		}

		public override int GetHashCode()
		{
			return this.proxy.GetHashCode();
		}

		public MemberInfo[] GetMember(string name, BindingFlags bindingAttr)
		{
			return this.proxy.GetMember(name, bindingAttr);
		}

		public MethodInfo GetMethod(string name, BindingFlags bindingAttr, Type[] signature)
		{
			// No binder or parameter modifiers are passed, so only the given argument types select
			// the overload.
			return this.proxy.GetMethod(name, bindingAttr, null, signature, null);
		}
	}
}
