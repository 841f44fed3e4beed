/*
 * Sends data to a client over a runtime connection and tracks that client's sign-in state and
 * native security handles, and also writes server errors to a numbered per-day text file. A
 * payload goes out as a raw buffer, as the used part of an archive, or as an error string, each
 * tagged with a send-type byte. The security handles are freed once, on the first Dispose, guarded
 * by the m_Disposing and m_Disposed flags. K2ErrorFile.Init must run before Add, because it sets
 * both the file path and the lock object.
 */
using System;
using SourceCode.Logging;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;

using System.Xml.Serialization;

using SourceCode.Workflow;
using SourceCode.Data;
using SourceCode.KO;

using SourceCode.Workflow.Client;
using User = SourceCode.KO.User;

#region iClientConnection
internal class ClientConnection:IWorkflowClientConnection, IDisposable
{

	private SourceCode.Workflow.Runtime.IK2Connection m_connection;
	public virtual SourceCode.Workflow.Runtime.IK2Connection m_Connection
	{
		get
		{
			return m_connection;
		}
		set
		{
			m_connection = value;
		}
	}

	public byte[] m_RecvBuf;
	public byte m_Target;

	private sbyte m_version;

	public bool m_Impersonating;
	public AuthState m_AuthState;
	private User m_user;


	public User m_RealUser;

	public string m_Label;
	public unsafe _SecHandle* m_pContext;
	public unsafe _SecHandle* m_pCreds;
	public object m_Sync;

	public bool m_Disposing;
	public bool m_Disposed;

	public void Send(byte[] buf, sbyte type)
	{
		m_Connection.Send(buf, (byte)type);
	}

	/// <summary>
	/// A null archive sends an empty Message, whatever type is passed; otherwise only the first
	/// ar.Size bytes of the archive buffer are sent.
	/// </summary>
	public void Send(SourceCode.Workflow.Runtime.ArchiveX ar, sbyte type)
	{
		if (ar == null)
			m_Connection.Send(null, (byte)SocketSendType.Message);
		else
			m_Connection.Send(ar.Buffer, (byte)type, 0, ar.Size);
	}

	public virtual void Send(SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		this.Send(ar, (sbyte)SocketSendType.Message);
	}

	/// <summary>
	/// Drops the sign-in of the connection, so the client has to authenticate again.
	/// </summary>
	public void Reset()
	{
		// Only the sign-in fields are cleared here; m_pContext and m_pCreds stay allocated until
		// ReleaseSecurityHandles runs.
		m_AuthState = AuthState.none;
		m_Impersonating = false;
		m_User = null;
		m_RealUser = null;
		m_Label = null;
	}

	public void Send()
	{
		m_Connection.Send(null, (byte)SocketSendType.Message);
	}

	public virtual void SendError(string err)
	{
		// Encoding.Unicode is UTF-16 little-endian, so each character takes two bytes, e.g. "abc"
		// becomes 6 bytes.
		byte[] buf = System.Text.Encoding.Unicode.GetBytes(err);
		m_Connection.Send(buf, (byte)SocketSendType.Error);
	}

	public virtual sbyte m_Version
	{
		get
		{
			return m_version;
		}
		set
		{
			m_version = value;
		}
	}

	public virtual User m_User
	{
		get
		{
			return m_user;
		}
		set
		{
			m_user = value;
		}
	}

	[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			ReleaseSecurityHandles();
		}
		else
		{
			DisposeIfNotDisposed();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	private unsafe void ReleaseSecurityHandles()
	{
		// Setting this flag first makes DisposeIfNotDisposed skip any call made while the release
		// is under way.
		this.m_Disposing = true;
		if (!this.m_Disposed)
		{
			// The context and credentials are deleted through the security manager only once
			// authentication has left the none state; the memory behind the pointers is freed
			// below in either case.
			if (this.m_AuthState != AuthState.none)
			{
				SourceCode.KO.Security.SecurityManager.DeleteSecurityContext(m_pContext);
				SourceCode.KO.Security.SecurityManager.FreeCredentialsHandle(m_pCreds);
			}
			unsafe
			{
				if (m_pContext != null)
				{
					SourceCode.KO.Security.SecurityManager.delete(m_pContext, 16);
					// Each pointer is nulled after it is freed, so a later pass cannot free it
					// twice.
					m_pContext = null;
				}
				if (m_pCreds != null)
				{
					SourceCode.KO.Security.SecurityManager.delete(m_pCreds, 16);
					m_pCreds = null;
				}
			}
			this.m_Disposed = true;
		}

		GC.SuppressFinalize(this);
	}

	private void DisposeIfNotDisposed()
	{
		if (!this.m_Disposed && !this.m_Disposing)
		{
			((IDisposable)this).Dispose();
		}
	}
}

internal partial class K2ErrorFile
{
	public static string m_File = null;
	public static object m_Sync = null;

	public static void Init()
	{
		int i = 1;
		while (true)
		{
			// Builds K2Error, then the current date as ddMMyyyy, then an underscore, a counter and
			// .txt; the counter starts at 1 and the first name with no existing file is kept.
			m_File = K2Server.m_Folder + "\\" + "K2Error" + DateTime.Now.ToString("ddMMyyyy_") + Convert.ToString(i++) + ".txt";
			if (!File.Exists(m_File))
				break;
		}

		// The lock object is created only here, so calling Add before Init locks on null and
		// throws.
		m_Sync = new Object();
	}

	/// <summary>
	/// Appends the time, the location and the text to today's error file.
	/// </summary>
	public static void Add(string location, string message)
	{
		lock (m_Sync)
			File.AppendAllText(m_File, DateTime.Now.ToString("s") + " " + location + Environment.NewLine + message + Environment.NewLine);
	}

	public static void Add(string location, Exception e)
	{
		// An exception with no TargetSite is logged with an empty method name, followed by the
		// newline and the message.
		Add(location, (e.TargetSite != null ? e.TargetSite.Name : string.Empty) + "\n" + e.Message);
	}

}
#endregion
