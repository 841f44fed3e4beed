/*
 * Holds a length and an unmanaged pointer, laid out sequentially so native code sees DataLength
 * before Data.
 */
using System;
using System.Runtime.InteropServices;

namespace SourceCode.Install.Common.Classes
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct CryptoApiBlob
	{
		public CryptoApiBlob(int dataLength, IntPtr data)
		{
			this.DataLength = dataLength;
			this.Data = data;
		}

		public int DataLength;
		public IntPtr Data;
	} 
}
