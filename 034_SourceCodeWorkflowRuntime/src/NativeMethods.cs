/*
 * Declares the Winsock and I/O completion port calls the runtime makes through raw pointers and
 * 64-bit socket handles, with the constants those calls take.
 */
using System.Runtime.InteropServices;

namespace SourceCode.Workflow.Runtime
{
	internal static unsafe class NativeMethods
	{
		internal const int AF_INET = 2;
		internal const int SOCK_STREAM = 1;
		internal const uint WSA_FLAG_OVERLAPPED = 1;
		/// <summary>
		/// WSASocketW returns this all-ones value when socket creation fails, and CreateNewSocket
		/// compares its result against it.
		/// </summary>
		internal const ulong INVALID_SOCKET = ulong.MaxValue;

		[DllImport("ws2_32.dll")]
		internal static extern int closesocket(ulong s);

		[DllImport("ws2_32.dll")]
		internal static extern int WSACleanup();

		[DllImport("ws2_32.dll", CharSet = CharSet.Unicode)]
		internal static extern ulong WSASocketW(int af, int type, int protocol, void* lpProtocolInfo, uint g, uint dwFlags);

		[DllImport("ws2_32.dll")]
		internal static extern int WSAGetLastError();

		/// <summary>
		/// K2ThreadPool passes (void*)-1 as fileHandle with no existing port, which creates a new
		/// port not tied to any handle.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern void* CreateIoCompletionPort(void* fileHandle, void* existingCompletionPort, ulong completionKey, uint numberOfConcurrentThreads);

		/// <summary>
		/// K2ThreadPool posts key 0 to announce each queued item, and key 1 once per worker thread
		/// when Stop runs.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern int PostQueuedCompletionStatus(void* completionPort, uint numberOfBytesTransferred, ulong completionKey, void* overlapped);

		[DllImport("kernel32.dll")]
		internal static extern int CloseHandle(void* handle);

		/// <summary>
		/// Waits for the next completion posted to the port; a timeout of uint.MaxValue waits
		/// without end.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern int GetQueuedCompletionStatus(void* completionPort, out uint numberOfBytesTransferred, out ulong completionKey, out void* overlapped, uint milliseconds);
	}
}
