/*
 * Declares the client contracts: attachments and comments share a metadata base of id, creator and
 * parent, internal interfaces cover the message transport and the archive-based function call with
 * its version, and the scope interfaces expose a process instance id and, for activities, a
 * destination id.
 */
using System;
using System.Collections.Specialized;
using System.IO;

namespace SourceCode.Workflow.Client
{
	public interface IMetaData
	{
		int Id { get; }
		string FQN { get; }
		string CreatedBy { get; }
		DateTime CreatedDate { get; }
		int ParentId { get; }
	}

	public interface IAttachment : IMetaData
	{
		string FileName { get; }
		int FileSize { get; }
		Stream GetFile();
	}

	public interface IComment : IMetaData
	{
		string Message { get; }
	}

	internal interface IClientCommunication
	{
		void Connect(StringDictionary Data);
		void Send(ClientMessage Msg, int Start, int Length);
		ClientMessage Receive();
		void Close();
	}

	internal interface IInternalConnection
	{
		SourceCode.Workflow.Runtime.ArchiveX CallFunction(SourceCode.Workflow.Runtime.ArchiveX ar);
		sbyte Version { get; }
	}

	public interface ISupportProcessScope
	{
		int ProcInstId { get; }
	}

	public interface ISupportActivityScope : ISupportProcessScope
	{
		int ActInstDestId { get; }
	}
}
