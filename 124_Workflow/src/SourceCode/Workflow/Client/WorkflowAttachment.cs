/*
 * Holds an attachment's metadata and, optionally, its content, and performs the server calls that
 * add, upload and list attachments. Each call writes the connection version and a call name, then
 * its arguments, into a packet. Every returned record is parsed by Load into a new instance bound
 * to the same connection. GetFile fetches content lazily by id, at most once per instance. Save
 * and Load share one layout, and SaveClient and LoadClient share a shorter one that holds only the
 * file name and optional content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SourceCode.Workflow.Client
{
	/// <summary>
	/// An attachment is a file added to a workflow process or activity instance.
	/// </summary>
	public class WorkflowAttachment : IWorkflowAttachment
	{
		/// <summary>
		/// Returns the id of the attachment.  
		/// </summary>
		public virtual int Id
		{
			get { return _id; }
		}
		
		/// <summary>
		/// Returns the parent id of the attachment.  
		/// </summary>
		public virtual int ParentId 
		{
			get { return _parentId; }
		}

		/// <summary>
		/// Returns the activity/destiantion instance fqn of the attachment.  
		/// </summary>
		public virtual string FQN 
		{ 
			get { return _fqn; }
		}

		/// <summary>
		/// Returns the user that added the attachment.   
		/// </summary>
		public virtual string CreatedBy 
		{
			get { return _createdBy;  }
		}

		/// <summary>
		/// Returns the date that that the attachment was added.   
		/// </summary>
		public virtual DateTime CreatedDate
		{
			get { return _createdDate; }
		}

		/// <summary>
		/// Returns the destination activty id.  
		/// </summary>
		public virtual int ActInstDestId 
		{ 
			get { return _actInstDestId; } 		}

		/// <summary>
		/// Returns the process instance id.  
		/// </summary>
		public virtual int ProcInstId 
		{ 
			get { return _procInstId; }
		}				

		public virtual string FileName
		{
			get { return _fileName; }
		}

		public virtual int FileSize 
		{ 
			get { return _fileSize; } 
		}

		/// <summary>
		/// Content is fetched only when none is held, none has been fetched yet, and the id is
		/// positive. The fetch reads the attachment again with includeFile set to true. _loaded is
		/// then set even if the reply was empty, so a missing file is not requested again.
		/// </summary>
		public virtual Stream GetFile()
		{
			if (_file == null && !_loaded)
			{
				int attachId = _id;
				if (attachId > 0)
				{
					IWorkflowAttachment att = GetAttachment(attachId, true);
					_file = att != null ? att.GetFile() : null;
					_loaded = true;
				}
			}

			return _file;
		}

		// Implementation
		internal WorkflowAttachment(IInternalConnection con, int id)
		{
			_connection = con;
			_id = id;
			_loaded = false;
		}

		internal WorkflowAttachment()
		{ 
		}

		/// <summary>
		/// Holds no connection, so it can only carry a name and content, as SaveClient writes them.
		/// </summary>
		internal WorkflowAttachment(string fileName, Stream content)
		{
			_fileName = fileName;
			_file = content;
		}

		internal WorkflowAttachment(IInternalConnection con)
		{
			_connection = con;
			_loaded = false;
		}

		/// <summary>
		/// Sends this instance's _id with every byte left in the stream. The result is a new
		/// instance parsed from the reply, or null if there is none; this instance is not updated.
		/// </summary>
		internal IWorkflowAttachment UploadContent(Stream content)
		{
			if (content == null)
				throw new ArgumentNullException("content");

			using (Runtime.ArchiveX packet = new Runtime.ArchiveX())
			{
				packet.AddVersion(_connection.Version);
				packet.AddString("UploadAttachmentContent");
				packet.AddInt32(_id);
				packet.AddByteArray(ReadBytesFromStream(content));
				packet.Update();

				WorkflowAttachment attach = null;
				using (Runtime.ArchiveX ar = _connection.CallFunction(packet))
				{
					if (ar != null)
					{
						attach = new WorkflowAttachment(_connection);
						attach.Load(ar);
					}

					return attach;
				}
			}
		}

		internal void Save(Runtime.ArchiveX ar)
		{
			ar.AddInt32(_id);
			ar.AddString(_fqn);
			ar.AddString(_createdBy);
			ar.AddDateTime(_createdDate);
			ar.AddInt32(_procInstId);
			ar.AddInt32(_actInstDestId);
			ar.AddString(_fileName);
			// The size is held as an int but written as an Int64; Load casts it back.
			ar.AddInt64(_fileSize);

			// A loaded flag, then a flag telling whether content bytes follow, as Load reads them.
			if (_file != null)
			{
				ar.AddBool(true);    //loaded
				ar.AddBool(true);
				byte[] content = ReadBytesFromStream(_file);
				ar.AddByteArray(content, 0, content == null ? 0 : content.Length);
			}
			else
			{
				ar.AddBool(false);
			}
		}

		internal void SaveClient(Runtime.ArchiveX ar)
		{
			ar.AddString(_fileName);
			if (_file != null)
			{
				ar.AddBool(true);    //loaded
				byte[] content = ReadBytesFromStream(_file);
				ar.AddByteArray(content, 0, content == null ? 0 : content.Length);
			} 
			else
			{
				ar.AddBool(false);
			}
		}

		internal void Load(Runtime.ArchiveX ar)
		{
			_id = ar.GetInt32();
			_fqn = ar.GetString();
			_createdBy = ar.GetString();
			_createdDate = ar.GetDateTime().ToLocalTime();
			_procInstId = ar.GetInt32();
			_actInstDestId = ar.GetInt32();
			_fileName = ar.GetString();
			_fileSize = (int)ar.GetInt64();

			// The first flag marks the content as loaded and the second marks bytes as present. A
			// null array leaves _file unchanged, while _loaded is still set.
			if (ar.GetBool())
			{    
				_loaded = true;
				if (ar.GetBool())
				{
					byte[] content = ar.GetByteArray();
					if (content != null)
						_file = new MemoryStream(content);
				}
			}
			else
				_loaded = false;
		}

		internal void LoadClient(Runtime.ArchiveX ar)
		{
			_fileName = ar.GetString();

			if (ar.GetBool())
			{
				byte[] content = ar.GetByteArray();
				if (content != null)
					_file = new MemoryStream(content);
			}
		}

		internal IWorkflowAttachment AddAttachment(int procInstId, int actInstDestId, string fileName, Stream content)
		{
			using (Runtime.ArchiveX packet = new Runtime.ArchiveX())
			{
				// The name is checked before anything is written, so an empty name sends nothing.
				if (String.IsNullOrEmpty(fileName))
					throw new ArgumentNullException("fileName");

				packet.AddVersion(_connection.Version);
				packet.AddString("AddAttachment");
				packet.AddInt32(procInstId);
				packet.AddInt32(actInstDestId);
				packet.AddString(fileName);
				packet.AddByteArray(ReadBytesFromStream(content));
				packet.Update();

				WorkflowAttachment att = null;
				using (Runtime.ArchiveX ar = _connection.CallFunction(packet))
				{
					if (ar != null)
					{
						att = new WorkflowAttachment(_connection);
						att.Load(ar);
					}
				}

				return att;
			}
		}

		/// <summary>
		/// GetAttachment passes zeros for the process and destination along with an id, and the
		/// other overloads pass zero for the id.
		/// </summary>
		private List<IWorkflowAttachment> GetAttachments(int procInstId, int actInstDest, int id, bool includeFile)
		{
			using (Runtime.ArchiveX packet = new Runtime.ArchiveX())
			{
				packet.AddVersion(_connection.Version);
				packet.AddString("GetAttachments");
				packet.AddInt32(procInstId);
				packet.AddInt32(actInstDest);
				packet.AddInt32(id);
				packet.AddBool(includeFile);
				packet.Update();

				using (Runtime.ArchiveX ar = _connection.CallFunction(packet))
				{
					WorkflowAttachment attach;
					List<IWorkflowAttachment> attachments = new List<IWorkflowAttachment>();

					if (ar != null)
					{
						// Records are read until the reply is used up, so an empty reply gives an
						// empty list and a null reply gives one too.
						while (ar.Position < ar.Size)
						{
							attach = new WorkflowAttachment(_connection);
							attach.Load(ar);
							attachments.Add(attach);
						}
					}

					return attachments;
				}
			}
		}

		internal List<IWorkflowAttachment> GetAttachments(int procInstId, int actInstDestId, bool includeFile)
		{
			return GetAttachments(procInstId, actInstDestId, 0, includeFile);
		}

		/// <summary>
		/// The item is opened without allocating it, and its activity destination's attachments
		/// are read.
		/// </summary>
		internal IEnumerable<IWorkflowAttachment> GetAttachments(string serialNo, bool includeFile)
		{
			// The serial number is resolved to its process instance id and activity destination id
			// through a full worklist item open.
			WorklistItem item = new Connection((InternalConnection)_connection).OpenWorklistItem(serialNo, string.Empty, false, false, string.Empty);
			return GetAttachments(item.m_ProcInst.m_ID, item.m_ActInstDest.m_ID, includeFile);
		}

		internal IEnumerable<IWorkflowAttachment> GetAttachments(int procInstId, bool includeFile)
		{
			return GetAttachments(procInstId, 0, 0, includeFile);
		}

		internal IWorkflowAttachment GetAttachment(int id, bool includeFile)
		{
			IWorkflowAttachment att = null;
			// The cast holds because the private overload always builds a List.
			IList<IWorkflowAttachment> atts = (IList<IWorkflowAttachment>)GetAttachments(0,0,id, includeFile);
			
			if (atts != null && atts.Count > 0)
				att = atts[0];

			return att;
		}

		/// <summary>
		/// Copies the stream from its current position to its end. For example, Length 10 at
		/// Position 4 gives 6 bytes. The stream must support Length and Position. Disposing the
		/// BinaryReader also closes the stream, so the stream cannot be read again afterwards.
		/// </summary>
		private byte[] ReadBytesFromStream(Stream content)
		{
			byte[] contents = null;

			if (content != null)
			{
				contents = new byte[content.Length - content.Position];
				using (BinaryReader br = new BinaryReader(content))
				{
					for (int i = 0; i < contents.Length; i++)
					{
						contents[i] = br.ReadByte();
					}
				}
			}

			return contents;
		}

		#region members

		private int _id;
		private int _parentId;
		private string _fqn;
		private string _createdBy;
		private DateTime _createdDate;
		private int _procInstId;
		private int _actInstDestId;
		private string _fileName;
		private int _fileSize;
		private IInternalConnection _connection;
		private Stream _file;
		/// <summary>
		/// True once content has been fetched or a reply has marked it loaded, which stops GetFile
		/// from fetching again.
		/// </summary>
		private bool _loaded;

		#endregion

	}
}
