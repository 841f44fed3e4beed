/*
 * Compares the first count bytes of two arrays through the C runtime memcmp, ordering null before
 * non-null and an array shorter than count first.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace SourceCode
{
	[SuppressUnmanagedCodeSecurity()]
	internal class NativeMethods
	{
		[DllImport("msvcrt.dll")]
		private static extern int memcmp(byte[] arr1, byte[] arr2, int cnt);

		public static int Compare(byte[] arr1, byte[] arr2, int count)
		{
			if (arr1 == null && arr2 == null) return 0;

			if (arr1 == null) return -1;
			if (arr2 == null) return 1;

			if (arr1.Length < count) return -1;
			if (arr2.Length < count) return 1;

			return memcmp(arr1, arr2, count);
		}
	}
}
