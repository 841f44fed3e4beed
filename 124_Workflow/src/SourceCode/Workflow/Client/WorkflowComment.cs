using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.Workflow.Client
{
	/// <summary>
	/// A comment provides extra detail about a workflow activity.
	/// </summary>
	public class WorkflowComment : IWorkflowComment
	{
		/// <summary>
		/// Returns the id of the comment.
		/// </summary>
		public virtual int Id
		{
			get { return _id; }
		}

		/// <summary>
		/// Returns the parent id of the comment. 
		/// </summary>
		public virtual int ParentId
		{
			get { return _parentId; }
		}

		/// <summary>
		/// Returns the activity/destiantion instance fqn of the comment.  
		/// </summary>
		public virtual string FQN
		{
			get { return _fqn; }
		}
 
		
		/// <summary>
		/// Returns the user that added the comment.  
		/// </summary>
		public virtual string CreatedBy
		{
			get { return _createdBy; }
		}

		/// <summary>
		/// Returns the date that that the comment was added.  
		/// </summary>
		public virtual DateTime CreatedDate
		{
			get { return _createdDate; }
		}


		/// <summary>
		/// Returns the destination activity id. 
		/// </summary>
		public virtual int ActInstDestId
		{
			get { return _actInstDestId; }
		}

		/// <summary>
		/// Returns the process instance id.   
		/// </summary>
		public virtual int ProcInstId
		{
			get { return _procInstId; }
		}

		/// <summary>
		/// Returns the comment message.  
		/// </summary>
		public virtual string Message
		{
			get { return _message; }
		}

		// Implementation
		internal WorkflowComment()
		{
		}

		internal WorkflowComment(string message)
		{
			_message = message;
		}

		internal WorkflowComment(IInternalConnection con)
		{
			_connection = con;
		}

		/// <summary>
		/// The reply is read as a full comment, holding the id and creation details the server
		/// assigned.
		/// </summary>
		internal IWorkflowComment AddComment(int procInstId, int actInstDestId, string message)
		{
			using (Runtime.ArchiveX packet = new Runtime.ArchiveX())
			{
				packet.AddVersion(_connection.Version);
				packet.AddString("AddComment");
				packet.AddInt32(procInstId);
				packet.AddInt32(actInstDestId);
				packet.AddString(message);
				packet.Update();
				using (Runtime.ArchiveX ar = _connection.CallFunction(packet))
				{
					WorkflowComment wc = null;
					if (ar == null)
						return wc;
					wc = new WorkflowComment(_connection);
					wc.Load(ar);
					return wc;
				}
			}
		}

		/// <summary>
		/// The item is opened without allocating it, and the comment goes on its activity
		/// destination.
		/// </summary>
		internal IWorkflowComment AddComment(string serialNo, string message)
		{
			WorklistItem item = new Connection((InternalConnection)_connection).OpenWorklistItem(serialNo, string.Empty, false, false, string.Empty);
			return AddComment(item.m_ProcInst.m_ID, item.m_ActInstDest.m_ID, message);
		}

		internal List<IWorkflowComment> GetComments(int procInstId, int actInstDest)
		{
			using (Runtime.ArchiveX packet = new Runtime.ArchiveX())
			{
				packet.AddVersion(_connection.Version);
				packet.AddString("GetComments");
				packet.AddInt32(procInstId);
				packet.AddInt32(actInstDest);
				packet.Update();
				using (Runtime.ArchiveX ar = _connection.CallFunction(packet))
				{
					WorkflowComment c;
					List<IWorkflowComment> comments = new List<IWorkflowComment>();

					// A null reply gives an empty list.
					if (ar != null)
					{
						// Comments are read until the reply is used up, since no count comes
						// first.
						while (ar.Position < ar.Size)
						{
							c = new WorkflowComment(_connection);
							c.Load(ar);
							comments.Add(c);
						}
					}
					return comments;
				}
			}
		}

		/// <summary>
		/// An activity id of 0 is passed for the process-level request.
		/// </summary>
		internal IEnumerable<IWorkflowComment> GetComments(int procInstId)
		{
			return GetComments(procInstId, 0);
		}

		/// <summary>
		/// The field order must match Load; ParentId is not written.
		/// </summary>
		internal void Save(Runtime.ArchiveX ar)
		{
			ar.AddInt32(_id);
            ar.AddString(_fqn);
            ar.AddString(_createdBy);
			ar.AddDateTime(_createdDate);
            ar.AddInt32(_procInstId);
            ar.AddInt32(_actInstDestId);
            ar.AddString(_message);
        }

		internal void SaveClient(Runtime.ArchiveX ar)
		{
            ar.AddString(_message);
        }

		internal void Load(Runtime.ArchiveX ar)
		{
			_id = ar.GetInt32();
            _fqn = ar.GetString();
            _createdBy = ar.GetString();
			// The date is turned to local time when it is read.
			_createdDate = ar.GetDateTime().ToLocalTime();
            _procInstId = ar.GetInt32();
			_actInstDestId = ar.GetInt32();
            _message = ar.GetString();
        }

		internal void LoadClient(Runtime.ArchiveX ar)
		{
            _message = ar.GetString();
        }

		#region members

		private int _id;
		private int _parentId;
		private string _message;
		private string _fqn;
		private string _createdBy;
		private DateTime _createdDate;
		private int _procInstId;
		private int _actInstDestId;
		private IInternalConnection _connection;

		#endregion
	}
}
