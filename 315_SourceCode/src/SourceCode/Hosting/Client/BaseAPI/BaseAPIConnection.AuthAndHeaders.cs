using System;
using System.Runtime.InteropServices;

namespace SourceCode.Hosting.Client.BaseAPI
{
	public abstract partial class BaseAPIConnection
	{
		/// <summary>
		/// Authenticates the open connection with the given connection string. Integrated
		/// connections send the current thread's identity; the others send the connection string,
		/// password encrypted with the server's key, to the security label it names, or as a
		/// Windows logon when it names none.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool Authenticate(string connectionString)
		{
			SCConnectionStringBuilder connectionStringBuilder = new SCConnectionStringBuilder(connectionString);

			if (connectionStringBuilder.Integrated)
				return IIdentityAuthentication(connectionStringBuilder);

			return ProviderAuthentication(connectionStringBuilder, string.IsNullOrEmpty(connectionStringBuilder.SecurityLabelName) ?
				MarshalMessageType.AuthenticationWindows : MarshalMessageType.Authentication);
		}

		/// <summary>
		/// Sends the 16-byte header, then dataSize bytes of the archive's buffer.
		/// </summary>
		private void SendData(MarshalMessageType messageType, MarshalMessageFlags messageFlags, uint dataSize, SourceCode.Serialization.ArchiveX archive)
		{
			ValidateConnection();

			DataHeader header = new DataHeader();
			header.HeaderSignature = DataHeader.Signature;
			header.HeaderVersion = 1;
			header.MessageType = messageType;
			header.MessageFlags = messageFlags;
			header.DataSize = dataSize;

			try
			{
				byte[] headerBytes = StructureToByteArray(header);
				OnSendBuffer(headerBytes, headerBytes.Length);
				OnSendBuffer(archive.Buffer, (int)dataSize);
			}
			catch (Exception e)
			{
				Close();
				throw new SourceCode.Hosting.Exceptions.APICommunicationException("SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection.SendBuffer", "Error Sending Buffer:" + e.Message, e);
			}
		}

		internal static object ReadDataHeader(byte[] buffer)
		{
			DataHeader header = new DataHeader();
			header.HeaderSignature = BitConverter.ToUInt32(buffer, 0);
			header.HeaderVersion = BitConverter.ToUInt16(buffer, 4);
			header.MessageType = (MarshalMessageType)BitConverter.ToUInt16(buffer, 6);
			header.MessageFlags = (MarshalMessageFlags)BitConverter.ToUInt32(buffer, 8);
			header.DataSize = BitConverter.ToUInt32(buffer, 12);
			return header;
		}

		private void ReleaseManagedResources()
		{
			if (IsConnected)
				Close();
		}
	}
}
