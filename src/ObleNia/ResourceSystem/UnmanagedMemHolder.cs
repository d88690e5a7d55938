/*
 * Wraps a block of unmanaged memory as a pointer plus a byte size. The memory is either allocated
 * here with Marshal.AllocHGlobal through Alloc, or taken from an existing pointer through
 * CreateFromExternal. Free releases only memory this class allocated itself. Equality compares
 * pointer and size, not the allocation flags.
 */
using System;
using System.Runtime.InteropServices;
using Object = UnityEngine.Object;

namespace ObleNia.ResourceSystem
{
    public class UnmanagedMemHolder : IEquatable<UnmanagedMemHolder>
    {
        public IntPtr Handle  { get; private set; }
        public Int32  Size    { get; private set; }
        /// <summary>
        /// Only the allocating constructor sets this, and only when the pointer is non-zero;
        /// external holders keep it false, so Free never passes their pointer to FreeHGlobal.
        /// </summary>
        public bool   IsAllocated { get; private set; }
        public bool   IsExternalAllocated { get; private set; }

        private UnmanagedMemHolder(IntPtr handle, int size)
        {
            this.Handle = handle;
            this.Size = size;
            this.IsAllocated = handle != IntPtr.Zero;
        }

        private UnmanagedMemHolder(IntPtr handle, int size, bool externalAllocate)
        {
            this.Handle = handle;
            this.Size = size;
            this.IsExternalAllocated = externalAllocate;
        }

        public static UnmanagedMemHolder Alloc(int size)
        {
            // A zero size yields null instead of a holder, so callers must check the result.
            if (size == 0)
            {
                return null;
            }

            var handle = Marshal.AllocHGlobal(size);
            return new UnmanagedMemHolder(handle, size);
        }

        public static UnmanagedMemHolder CreateFromExternal(IntPtr handle, int size)
        {
            return new UnmanagedMemHolder(handle, size, true);
        }

        public void Free()
        {
            if (this.IsAllocated)
            {
                Marshal.FreeHGlobal(this.Handle);
            }

            // Clearing the flag turns a second Free into a no-op instead of a second FreeHGlobal
            // on the same pointer.
            this.IsAllocated = false;
        }

        public bool Equals(UnmanagedMemHolder other)
        {
            if (ReferenceEquals(null, other))
                return false;
            
            if (ReferenceEquals(this, other))
                return true;
            
            // Two distinct holders over the same pointer and size compare equal, even if one is
            // external or already freed.
            return this.Handle.Equals(other.Handle) && this.Size == other.Size;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            
            return Equals((UnmanagedMemHolder) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 spreads the pointer hash before Size is mixed in, and
                // unchecked lets the product wrap instead of throwing in a checked build.
                return (this.Handle.GetHashCode() * 397) ^ this.Size;
            }
        }

        
        public static bool operator ==(UnmanagedMemHolder left, UnmanagedMemHolder right)
        {
            // object.Equals handles null on either side before calling the overridden Equals, so
            // two nulls compare equal.
            return object.Equals(left, right);
        }

        public static bool operator !=(UnmanagedMemHolder left, UnmanagedMemHolder right)
        {
            return !object.Equals(left, right);
        }
    }
}
