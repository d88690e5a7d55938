/*
 * Wraps a native char pointer and turns it into managed strings: a zero pointer reads as an empty
 * string, ToString reads the bytes as ANSI, and StringFromNativeUtf8 decodes UTF-8 bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace KeraLua {
	/// <summary>
	/// A wrapper for a standard zero terminated UTF 8 string.
	/// </summary>
	public struct CharPtr {
		private IntPtr str;

		public CharPtr(IntPtr ptrString) {
			this.str = ptrString;
		}

		public static implicit operator CharPtr(IntPtr ptr) {
			return new CharPtr(ptr);
		}

		public static string StringFromNativeUtf8(IntPtr nativeUtf8, int len = 0) {
			// A len of zero means the length is unknown, so bytes are counted up to the first zero
			// byte; for example, bytes 'a','b','c',0 give len 3. A nonzero len is copied as given,
			// even if it spans a zero byte.
			if(len == 0) {
				for(len = 0; Marshal.ReadByte(nativeUtf8, len) != 0; ++len) {
					;
				}
			}
			if(len == 0) {
				return string.Empty;
			}
			var buffer = new byte[len];
			Marshal.Copy(nativeUtf8, buffer, 0, buffer.Length);
			return Encoding.UTF8.GetString(buffer, 0, len);
		}

		private static string PointerToString(IntPtr ptr) {
			return Marshal.PtrToStringAnsi(ptr);
		}

		private static string PointerToString(IntPtr ptr, int length) {
			return Marshal.PtrToStringAnsi(ptr, length);
		}

		private static byte[] PointerToBuffer(IntPtr ptr, int length) {
			var result = new byte[length];
			Marshal.Copy(ptr, result, 0, length);
			return result;
		}

		public override string ToString() {
			if(str == IntPtr.Zero) {
				return string.Empty;
			}
			return PointerToString(str);
		}

		public string ToString(int length) {
			if(str == IntPtr.Zero) {
				return string.Empty;
			}
			return PointerToString(str, length);
		}
	}
}
