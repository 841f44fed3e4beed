using System;
using System.Collections.Generic;
using System.Threading;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Server.Runtime
{
	internal partial class HostSessionManager
	{
		private Thread m_DisconnectedSessionThread;

		public HostSessionManager(IFramework FrameWorkContext) : base(FrameWorkContext)
		{
			m_SessionList = new Dictionary<string, IHostSession>();
			m_ExpireSessionsEvent = new AutoResetEvent(false);
			m_SecurityManager = m_FrameWorkContext.GetSecurityManagerContext();

			m_DisconnectedSessionThread = new Thread(new ThreadStart(DisconnectedSessionWorker));
			m_DisconnectedSessionThread.IsBackground = true;
			m_DisconnectedSessionThread.Name = "HostServer disconnected sessions";
			m_DisconnectedSessionThread.Start();
		}

		/// <summary>
		/// Public method to start a new session for a client, identified by its address.
		/// </summary>
		/// <param name="sessionIdentifier"></param>
		/// <returns>The cookie of the new session.</returns>
		public virtual string StartSession(string sessionIdentifier)
		{
			string sessionCookie = Guid.NewGuid().ToString();
			lock (m_SessionList)
			{
				m_SessionList.Add(sessionCookie, new HostSessionData(m_SCLogger));
			}
			if (m_SCLogger != null)
			{
				m_SCLogger.LogDebugMessage(this.GetType().ToString() + ".StartSession", "Session " + sessionCookie + " started for " + sessionIdentifier);
			}
			return sessionCookie;
		}

		/// <summary>
		/// Public method to end a session: it leaves the list and releases its hosted servers and
		/// owner.
		/// </summary>
		/// <param name="sessionCookie"></param>
		public virtual void EndSession(string sessionCookie)
		{
			IHostSession session = null;
			if (sessionCookie == null)
				return;
			lock (m_SessionList)
			{
				if (m_SessionList.TryGetValue(sessionCookie, out session))
					m_SessionList.Remove(sessionCookie);
			}
			IDisposable disposable = session as IDisposable;
			if (disposable != null)
				disposable.Dispose();
		}

		/// <summary>
		/// Public method to keep a session for a client that went away; it ends once the
		/// disconnect timeout has passed.
		/// </summary>
		/// <param name="sessionCookie"></param>
		/// <returns>False when the session is not active.</returns>
		public virtual bool DisconnectSession(string sessionCookie)
		{
			lock (m_SessionList)
			{
				IHostSession session;
				if (sessionCookie == null || !m_SessionList.TryGetValue(sessionCookie, out session))
					return false;
				HostSessionData sessionData = (HostSessionData)session;
				sessionData.ExpiryDate = DateTime.Now.AddMinutes(m_FrameWorkContext.GetSessionDisconnectTimeout());
				sessionData.Disconnected = true;
				return true;
			}
		}

		/// <summary>
		/// Public method to take up a disconnected session again. The cookie may be the resumable
		/// cookie name, whose last path segment is the session cookie; the session is then kept
		/// under that name.
		/// </summary>
		/// <param name="sessionCookie"></param>
		public virtual void ResumeSession(string sessionCookie)
		{
			string cookie = sessionCookie;
			Uri cookieUri;
			if (Uri.TryCreate(sessionCookie, UriKind.Absolute, out cookieUri))
				cookie = cookieUri.AbsolutePath.Trim('/');

			lock (m_SessionList)
			{
				IHostSession session;
				if (!m_SessionList.TryGetValue(cookie, out session))
					throw new ArgumentException("Session " + sessionCookie + " is not active.", "sessionCookie");
				((HostSessionData)session).Disconnected = false;
				if (cookie != sessionCookie)
				{
					m_SessionList.Remove(cookie);
					m_SessionList[sessionCookie] = session;
				}
			}
		}

		/// <summary>
		/// Public method to host a hosted server instance on a session; the instance gets the
		/// RSA key pair registered for its type and the session cookie.
		/// </summary>
		/// <param name="sessionCookie"></param>
		/// <param name="hostableTypeInstance"></param>
		public virtual void EnrollSessionHostableTypeInstance(string sessionCookie, IHostableType hostableTypeInstance)
		{
			string typeName = hostableTypeInstance.GetType().FullName;
			lock (m_SessionList)
			{
				((HostSessionData)m_SessionList[sessionCookie]).AddHostedServer(typeName, hostableTypeInstance);
			}

			IHostableServerBase server = hostableTypeInstance as IHostableServerBase;
			if (server != null)
			{
				if (m_SQLCon != null)
					server.RegisterRSAKeyPair(GetTypeRegRSAKeyPair(typeName), 1024);
				server.RegisterSession(sessionCookie);
			}
		}
	}
}
