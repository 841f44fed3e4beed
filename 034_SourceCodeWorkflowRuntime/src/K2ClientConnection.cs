using System;
using SourceCode.Logging;
using System.Net.Sockets;
using System.ComponentModel;

namespace SourceCode.Workflow.Runtime
{
	public class K2ClientConnection : IK2Connection
	{
		internal ClientConnection	m_ClientConnection;
		internal SessionData		m_SessionData;

		public virtual void Send(byte[] SendBuffer, byte Target, int StartPosition, int Length)
		{
			ClientConnection.SocketHeader SendHeader =new ClientConnection.SocketHeader();
			// The header advertises Length bytes; it must equal the slice actually sent or the
			// peer will mis-frame the following packets.
			SendHeader.DataSize = (uint) Length;
			SendHeader.Target = Target;

			//Send back response
			m_ClientConnection.SendPacket((ValueType) SendHeader, SendBuffer, StartPosition, Length);
		}

		public virtual void Send(byte[] SendBuffer, byte Target)
		{
			ValueType SendHeader;

			ClientConnection.SocketHeader h = new ClientConnection.SocketHeader();
			// A null buffer is sent as a header with DataSize 0 and no payload.
			h.DataSize = (uint) (SendBuffer==null?0:SendBuffer.Length);
			h.Target = Target;
			SendHeader = h;

			//Send back response
			m_ClientConnection.SendPacket(SendHeader, SendBuffer, 0, (int)((ClientConnection.SocketHeader) SendHeader).DataSize);
		}

		public virtual SessionData Data
		{
			get
			{
				return this.m_SessionData;
			}
		}

        /// <summary>
        /// This method will retrieve any property related to the 
        /// ClientConnection class's implemenation of the Socket's
        /// Client Connection property's value
        /// </summary>
        /// <param name="propertyName">The Name of the Client Connection Property</param>
        /// <returns>The value for the property</returns>
        public virtual Object GetConnectionProperty(String propertyName)
        {
            //Get the proeprties item from the type
            PropertyDescriptor prop = TypeDescriptor.GetProperties(m_ClientConnection.GetType()).Find(propertyName, false);
            if(prop!=null)
            {//if found, return value
                return prop.GetValue(m_ClientConnection); 
            }
            //not found          
            return null;
        }
        #region Constructor
        internal K2ClientConnection(ClientConnection con)
		{
			m_ClientConnection = con;
			// Each wrapper starts with its own empty SessionData.
			m_SessionData = new SessionData();
		}
		#endregion
	}
}
