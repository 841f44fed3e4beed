using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Principal;
using System.Security.Permissions;
using System.IO;
using SourceCode.Security.Cryptography;
using SourceCode.Workflow.Runtime;

namespace SourceCode.Workflow.Client
{
	#region Process instance class
	/// <summary>
	/// Represents a process instance of a workflow process.
	/// </summary>
	public class ProcessInstance
	{
		#region Status enumerator

		/// <summary>
		/// Represents the status of the process instance.
		/// </summary>
		public enum Status : int
		{
			/// <summary>
			/// Error occurred running the process instance.
			/// </summary>
			Error		= 0,
			/// <summary>
			/// The process instance is running.
			/// </summary>
			Running,
			/// <summary>
			/// The process instance is active.
			/// </summary>
			Active,
			/// <summary>
			/// The process instance has completed.
			/// </summary>
			Completed,
			/// <summary>
			/// The process instance has stopped.
			/// </summary>
			Stopped,
			/// <summary>
			/// The process instance has been deleted.
			/// </summary>
			Deleted,
			/// <summary>
			/// The process has no status since it has not started.
			/// </summary>
			New
		};

		#endregion

		#region Instance member variables

		internal int m_ProcID;
		internal int m_ID;
		internal int m_Priority;
		internal int m_ExpectedDuration;
		internal DateTime m_StartDate;
		internal Status m_Status;
		internal string m_Name;
		internal string m_Description;
		internal string m_FullName;
		internal string m_Folder;
		internal string m_Folio;
		internal string m_Layer;
		internal string m_MetaData;
		internal User m_Originator;
		internal Guid m_Guid;
		internal IInternalConnection m_Connection;

		internal List<IWorkflowComment> m_NewComments;
		internal List<IWorkflowAttachment> m_NewAttachments;

		#endregion

		#region Member variables

		DataFields m_DataFields;
		XmlFields m_XmlFields;
		string m_ViewFlowUrl;

		#endregion

		#region Static member variables

		static string m_ViewFlowUrlFormat;

		#endregion

		#region Properties

		/// <summary>
		/// Get the process instance ID.
		/// </summary>
		public int ID { get { return m_ID; } }

		/// <summary>
		/// The name of the process instance.
		/// </summary>
		public String Name { get { return m_Name; } }

		/// <summary>
		/// The full name of the process instance, including the folder.
		/// </summary>
		public String FullName { get { return m_FullName; } }

		/// <summary>
		/// The folder of the process instance.
		/// </summary>
		public String Folder { get { return m_Folder; } }

		/// <summary>
		/// The description of the process instance.
		/// </summary>
		public String Description { get { return m_Description; } }

		/// <summary>
		/// The meta-data of the process instance.
		/// </summary>
		public String MetaData { get { return m_MetaData; } }

		/// <summary>
		/// Gets and sets the priority of the process instance.
		/// </summary>
		public int Priority
		{
			get { return m_Priority; }
			set { m_Priority = value; }
		}

		/// <summary>
		/// The expected duration of the process instance.
		/// </summary>
		public int ExpectedDuration
		{
			get { return m_ExpectedDuration; }
			set { m_ExpectedDuration = value; }
		}

		/// <summary>
		/// Get the originator of the process instance if it has been started.
		/// </summary>
		public User Originator  { get { return m_Originator; } }

		/// <summary>
		/// Gets and sets the folio of the process instance.
		/// </summary>
		public string Folio
		{
			get { return m_Folio; }
			set { m_Folio = value; }
		}

		/// <summary>
		/// Gets the GUID of the process instance.
		/// </summary>
		public Guid Guid { get { return m_Guid; } }
		#endregion

		#region Additional Properties
		/// <summary>
		/// Gets the current status of the process instance.
		/// </summary>
		public Status Status1 { get { return m_Status; } }

		/// <summary>
		/// Gets the date when the process instance was started.
		/// </summary>
		public DateTime StartDate { get { return m_StartDate; } }

		#endregion

		#region Indexers
		
		/// <summary>
		/// Gets the data fields collection for the process instance.
		/// </summary>
		public DataFields DataFields
		{
			get
			{
				// The collection is created on first access, so SaveOld, SaveClient and SaveServer
				// write an empty count of 0 while it has never been touched.
				if (m_DataFields == null)
				{
					m_DataFields = new DataFields(this);
				}
				return m_DataFields;
			}
		}
		
		/// <summary>
		/// Gets the XML fields collection for the process instance.
		/// </summary>
		public XmlFields XmlFields
		{
			get
			{
				if (m_XmlFields == null)
				{
					m_XmlFields = new XmlFields(this);
				}
				return m_XmlFields;
			}
		}

		#endregion

		#region View flow

		/// <summary>
		/// Gets the URL used to view the flow of the process instance.
		/// </summary>
		public string ViewFlow
		{
			get
			{
				if (m_ViewFlowUrl != null)
					return m_ViewFlowUrl;

				// The format is fetched from the server once and then reused for every instance in
				// the process, whatever connection they use. It is only fetched when this instance
				// has a connection.
				if (m_ViewFlowUrlFormat == null && m_Connection != null)
				{
					ArchiveX ar = new ArchiveX();
					// This request always uses archive version 23, whatever the connection's
					// version is.
					ar.AddVersion(23);
					// Set the function name
					ar.AddString("LoadViewFlow");
					ar.Update();

					// Call the function at the server
					ar = m_Connection.CallFunction(ar);
					// The reply to LoadViewFlow holds only the format string.
					m_ViewFlowUrlFormat = ar.GetString();
				}

				// The format is shared by every instance and is expected to hold a {0} placeholder
				// for the instance ID. For example, a format ending in "?ProcID={0}" and an ID of
				// 42 gives a link ending in "?ProcID=42". The built link is kept per instance.
				m_ViewFlowUrl = String.Format(m_ViewFlowUrlFormat, m_ID);
				return m_ViewFlowUrl;
			}
		}

		#endregion

		#region Update

		/// <summary>
		/// Sends the changes made to the started process instance to the server.
		/// </summary>
		public void Update()
		{
			// Only a started instance can be updated. A new instance keeps its comments and
			// attachments locally until it is started.
			if (m_Status == Status.New)
				throw new Exception("Process Instance has not been started.");

			using (ArchiveX ar = new ArchiveX())
			{
				ar.AddVersion(m_Connection.Version);
				// Set the function name
				ar.AddString("UpdateProcessInstance");
				// SaveClient writes only the fields a client may change (priority, expected
				// duration, folio, layer, data and XML fields), plus pending comments and
				// attachments from version 27 on.
				SaveClient(ar);
				ar.Update();

				// Call the function at the server
				m_Connection.CallFunction(ar);
			}
		}

		#endregion

		#region Comments

		private List<IWorkflowComment> m_Comments;

		/// <summary>
		/// Gets the comments collection for the process instance.
		/// </summary>
		public IEnumerable<IWorkflowComment> Comments
		{
			get
			{
				// Before the instance starts, only the locally queued comments are returned. After
				// it starts, the server list is fetched on first access and cached, so comments
				// added later through AddComment do not appear in this cached list.
				if (Status1 == Status.New)
					return m_NewComments;

				if (m_Comments == null)
				{
					var workflowComment = new WorkflowComment(this.m_Connection);
					var processInstanceID = this.m_ID;
					this.m_Comments = workflowComment.GetComments(processInstanceID, 0);
				}

				return m_Comments;
			}
		}

		#endregion

		#region Attachments

		private List<IWorkflowAttachment> m_Attachments;

		/// <summary>
		/// Gets the attachments collection for the process instance.
		/// </summary>
		public IEnumerable<IWorkflowAttachment> Attachments
		{
			get
			{
				// Before the instance starts, only the locally queued attachments are returned.
				// After it starts, the server list is fetched once and cached.
				if (Status1 == Status.New)
					return m_NewAttachments;

				if (m_Attachments == null)
				{
					var workflowAttachment = new WorkflowAttachment(this.m_Connection);
					var processInstanceID = this.m_ID;
					this.m_Attachments = workflowAttachment.GetAttachments(processInstanceID, 0, false);
				}

				return m_Attachments;
			}
		}

		/// <summary>
		/// Adds a comment.
		/// </summary>
		/// <param name="message">Comment.</param>
		public IWorkflowComment AddComment(string message)
		{
			// On a new instance the comment is only queued. It reaches the server through
			// SaveClient when the instance is started.
			if (Status1 == Status.New)
			{
				var newComment = new WorkflowComment(message);
				this.m_NewComments.Add(newComment);
				return newComment;
			}

			var workflowComment = new WorkflowComment(this.m_Connection);
			var processInstanceID = this.m_ID;
			return workflowComment.AddComment(processInstanceID, 0, message);
		}

		/// <summary>
		/// Adds a attachment.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="content">The Content of the file.</param>
		public IWorkflowAttachment AddAttachment(string fileName, Stream content)
		{
			// On a new instance the attachment is only queued with its stream. It is sent through
			// SaveClient when the instance is started.
			if(Status1 == Status.New)
			{
				WorkflowAttachment newAttachment = new WorkflowAttachment(fileName, content);
				this.m_NewAttachments.Add(newAttachment);
				return newAttachment;
			}

			var workflowAttachment = new WorkflowAttachment(this.m_Connection);
			var processInstanceID = this.m_ID;
			return workflowAttachment.AddAttachment(processInstanceID, 0, fileName, content);
		}

		#endregion

		#region Constructors
		/// <summary>
		/// Construct a process instance object with default values.
		/// </summary>
		internal ProcessInstance()
		{
			// This constructor sets no connection or originator, so the view link and server calls
			// have nothing to use until those are assigned.
			m_ProcID = 0;
			m_ID = 0;
			m_Priority = 0;
			m_ExpectedDuration = 0;
			m_StartDate = DateTime.MinValue;
			m_Status = Status.New;
			m_Name = String.Empty;
			m_Description = String.Empty;
			m_FullName = String.Empty;
			m_Folder = String.Empty;
			m_Folio = String.Empty;
			m_Layer = String.Empty;
			m_MetaData = String.Empty;
			m_Guid = Guid.Empty;
			m_DataFields = null;
			m_XmlFields = null;
			m_NewComments = new List<IWorkflowComment>();
			m_NewAttachments = new List<IWorkflowAttachment>();
		}

		/// <summary>
		/// Construct a process instance object with default values for the given connection.
		/// </summary>
		/// <param name="con">The connection.</param>
		internal ProcessInstance(IInternalConnection con)
		{
			m_ProcID = 0;
			m_ID = 0;
			m_Priority = 0;
			m_ExpectedDuration = 0;
			m_StartDate = DateTime.MinValue;
			m_Status = Status.New;
			m_Name = String.Empty;
			m_Description = String.Empty;
			m_FullName = String.Empty;
			m_Folder = String.Empty;
			m_Folio = String.Empty;
			m_Layer = String.Empty;
			m_MetaData = String.Empty;
			// The originator is bound to the same connection as the instance.
			m_Originator = new User(con);
			m_Guid = Guid.Empty;
			m_Connection = con;
			m_DataFields = null;
			m_XmlFields = null;
			m_NewComments = new List<IWorkflowComment>();
			m_NewAttachments = new List<IWorkflowAttachment>();
		}

		#endregion

		#region Archive functions

		/// <summary>
		/// This method will save all the member variables of the object to a byte array archive object,
		/// using the old and original save procedure.
		/// </summary>
		/// <param name="ar">The archive byte array.</param>
		internal void SaveOld( ArchiveX ar )
		{
			// Add process definition start id
			ar.AddInt32( m_ProcID );
			// Add process instance id
			ar.AddInt32( m_ID );
			// Add the name
			ar.AddString( m_Name );
			// Add the full name
			ar.AddString( m_FullName );
			// Add the folder
			ar.AddString( m_Folder );
			// Add description
			ar.AddString( m_Description );
			// Add meta data
			ar.AddString( m_MetaData );
			// Add priority
			ar.AddInt32( m_Priority );
			// Add expected duration
			ar.AddInt32( m_ExpectedDuration );
			// Add folio
			ar.AddString( m_Folio );
			// Add start date
			ar.AddDateTime( m_StartDate );
			// Add the originator
			if ( ar.Version >= 21 )
				m_Originator.Save( ar );
			else
				ar.AddString( m_Originator.FQN );
			// Save additional pi fields
			if ( ar.Version >= 3 )
			{
				// Add status property
				ar.AddByte( (byte)m_Status );
				// Add the GUID
				ar.AddGuid( m_Guid );
			}
			// 
			// Save the data fields
			if ( m_DataFields != null )
				m_DataFields.SaveOld( ar );
			else
				ar.AddInt32( 0 );
			// 
			// Save the XML Fields
			if ( m_XmlFields != null )
				m_XmlFields.SaveOld( ar );
			else
				ar.AddInt32( 0 );
		}

		/// <summary>
		/// This method will load all the member variables of the object from a byte array archive object,
		/// using the old and original load procedure.
		/// </summary>
		/// <param name="ar">The archive byte array.</param>
		internal void LoadOld( ArchiveX ar )
		{
			// Get process definition start id
			m_ProcID			= ar.GetInt32();
			// Get process instance id
			m_ID				= ar.GetInt32();
			// Get the name
			m_Name				= ar.GetString();
			// Get the full name
			m_FullName			= ar.GetString();
			// Get the folder
			m_Folder			= ar.GetString();
			// Get the description
			m_Description		= ar.GetString();
			// Get the meta data
			m_MetaData			= ar.GetString();
			// Get the priority
			m_Priority			= ar.GetInt32();
			// Get the expected duration
			m_ExpectedDuration	= ar.GetInt32();
			// Get the folio
			m_Folio				= ar.GetString();

			// Get the start date
			m_StartDate			= ar.GetDateTime();
			// Get the originator string
			if ( ar.Version >= 21 )
				m_Originator.Load( ar );
			else
				m_Originator.m_FQN	= ar.GetString();
			// Get additional pi properties
			if ( ar.Version >= 3 )
			{
				// Get status property
				m_Status			= (ProcessInstance.Status)ar.GetByte();
				// Get process instance GUID
				m_Guid				= ar.GetGuid();
			}
			//
			// Set the parent connection
			if ( m_DataFields == null )
				m_DataFields = new DataFields( this );
			// Load the data fields
			m_DataFields.LoadOld( ar );
			//
			if ( m_XmlFields == null )
				m_XmlFields = new XmlFields( this );
			// Load the XML fields
			m_XmlFields.LoadOld( ar );
		}

		/// <summary>
		/// This method will save all the member variables of the object to a byte array archive object,
		/// using the new and correct save procedure.
		/// </summary>
		/// <param name="ar">The archive byte array.</param>
		internal void SaveClient( ArchiveX ar )
		{
			// Add process definition start id
			ar.AddInt32( m_ProcID );
			// Add process instance id
			ar.AddInt32( m_ID );
			// Add priority
			ar.AddInt32( m_Priority );
			// Add expected duration
			ar.AddInt32( m_ExpectedDuration );
			// Add folio
			ar.AddString( m_Folio );
			//
			if ( ar.Version >= 10 )
			{
				// Add layer
				ar.AddString( m_Layer );
			}
			// Save the data fields
			if ( m_DataFields != null )
				m_DataFields.SaveClient( ar );
			else
				ar.AddInt32( 0 );
			// Save the XML Fields
			if ( m_XmlFields != null )
				m_XmlFields.SaveClient( ar );
			else
				ar.AddInt32( 0 );

			// From version 27 on, each list is written as an Int32 count followed by its items,
			// comments first and then attachments. LoadClient reads them back in the same order.
			// Each item must be the concrete WorkflowComment or WorkflowAttachment type, or the
			// cast throws.
			if (ar.Version >= 27)
			{
				if (m_NewComments != null)
				{
					ar.AddInt32(m_NewComments.Count());
					foreach(var newComment in m_NewComments)
					{
						((WorkflowComment)newComment).SaveClient(ar);
					}
				}
				else
					ar.AddInt32(0);

				if (m_NewAttachments != null)
				{
					ar.AddInt32(m_NewAttachments.Count());
					foreach (var newAttachment in m_NewAttachments)
					{
						((WorkflowAttachment)newAttachment).SaveClient(ar);
					}
				}
				else
					ar.AddInt32(0);
			}
		}

		/// <summary>
		/// This method will load all the member variables of the object from a byte array archive object,
		/// using the new and correct load procedure for the client connection.
		/// </summary>
		/// <param name="ar">The archive byte array.</param>
		internal void LoadClient( ArchiveX ar )
		{
			// Get process definition start id
			m_ProcID		= ar.GetInt32();
			// Get process instance id
			m_ID			= ar.GetInt32();
			// Get priority value
			m_Priority		= ar.GetInt32();
			// Get expected duration value
			m_ExpectedDuration = ar.GetInt32();
			// Get the folio
			m_Folio			= ar.GetString();
			//
			if ( ar.Version >= 10 )
			{
				// Get layer
				m_Layer		= ar.GetString();
			}
			//
			// Set the parent connection
			if ( m_DataFields == null )
				m_DataFields = new DataFields( this );
			// Load the data fields
			m_DataFields.LoadClient( ar );
			//
			// Set the parent connection
			if ( m_XmlFields == null )
				m_XmlFields = new XmlFields( this );
			// Load the XML fields
			m_XmlFields.LoadClient( ar );

			if (ar.Version >= 27)
			{
				var commentCount = ar.GetInt32();
				// A count of zero or less reads no items and leaves the existing list as it is.
				if (commentCount > 0)
				{
					m_NewComments = new List<IWorkflowComment>();
					for (int i = 0; i < commentCount; i++)
					{
						WorkflowComment workflowComment = new WorkflowComment();
						workflowComment.LoadClient(ar);
						m_NewComments.Add(workflowComment);
					}
				}

				var attachmentCount = ar.GetInt32();
				if (attachmentCount > 0)
				{
					// A positive count replaces the pending list rather than appending to it.
					m_NewAttachments = new List<IWorkflowAttachment>();
					for (int i = 0; i < attachmentCount; i++)
					{
						WorkflowAttachment workflowAttachment = new WorkflowAttachment();
						workflowAttachment.LoadClient(ar);
						m_NewAttachments.Add(workflowAttachment);
					}
				}
			}
		}

		/// <summary>
		/// This method will save all the member variables of the object to a byte array archive object,
		/// using the new and correct save procedure.
		/// </summary>
		/// <param name="ar">The archive byte array.</param>
		internal void SaveServer( ArchiveX ar )
		{
			// Add process definition start id
			ar.AddInt32( m_ProcID );
			// Add process instance id
			ar.AddInt32( m_ID );
			// Add the name
			ar.AddString( m_Name );
			// Add the full name
			ar.AddString( m_FullName );
			// Add the folder
			ar.AddString( m_Folder );
			// Add description
			ar.AddString( m_Description );
			// Add meta data
			ar.AddString( m_MetaData );
			// Add priority
			ar.AddInt32( m_Priority );
			// Add expected duration
			ar.AddInt32( m_ExpectedDuration );
			// Add folio
			ar.AddString( m_Folio );
			// Add start date
			ar.AddDateTime( m_StartDate );
			// Add the originator
			if ( ar.Version >= 21 )
				m_Originator.Save( ar );
			else
				ar.AddString( m_Originator.FQN );
			// Add status property
			ar.AddByte( (byte)m_Status );
			// Add the GUID
			ar.AddGuid( m_Guid );
			//
			if ( ar.Version >= 10 )
			{
				// Add layer
				ar.AddString( m_Layer );
			}
			//
			// Save the data fields
			if ( m_DataFields != null )
				m_DataFields.SaveServer( ar );
			else
				ar.AddInt32( 0 );
			//
			// Save the XML Fields
			if ( m_XmlFields != null )
				m_XmlFields.SaveServer( ar );
			else
				ar.AddInt32( 0 );
		}

		/// <summary>
		/// This method will load all the member variables of the object from a byte array archive object,
		/// using the new and correct load procedure for the server connection.
		/// </summary>
		/// <param name="ar">The archive byte array.</param>
		internal void LoadServer( ArchiveX ar )
		{
			// Get process definition start id
			m_ProcID			= ar.GetInt32();
			// Get process instance id
			m_ID				= ar.GetInt32();
			// Get the name
			m_Name				= ar.GetString();
			// Get the full name
			m_FullName			= ar.GetString();
			// Get the folder
			m_Folder			= ar.GetString();
			// Get the description
			m_Description		= ar.GetString();
			// Get the meta data
			m_MetaData			= ar.GetString();
			// Get the priority
			m_Priority			= ar.GetInt32();
			// Get the expected duration
			m_ExpectedDuration	= ar.GetInt32();
			// Get the folio
			m_Folio				= ar.GetString();
			// Get the start date
			m_StartDate			= ar.GetDateTime();
			// Get the originator string
			if ( ar.Version >= 21 )
				m_Originator.Load( ar );
			else
				m_Originator.m_FQN	= ar.GetString();
			// Get status property
			m_Status			= (ProcessInstance.Status)ar.GetByte();
			// Get process instance GUID
			m_Guid				= ar.GetGuid();
			//
			if ( ar.Version >= 10 )
			{
				// Get layer
				m_Layer			= ar.GetString();
			}
			//
			// Set the parent connection
			if ( m_DataFields == null )
				m_DataFields	= new DataFields( this );
			// Load the data fields
			m_DataFields.LoadServer( ar );
			//
			if ( m_XmlFields == null )
				m_XmlFields = new XmlFields( this );
			// Load the XML fields
			m_XmlFields.LoadServer( ar );
		}

		#endregion
	}
	#endregion

	#region Data field class

	/// <summary>
	/// Object used to define a field containing some sort of data. A name identifies the
	/// field in a collection. See the DataFields object.
	/// </summary>
	public class DataField
	{
		#region Instance member variables

		internal int	m_ID;
		internal int	m_ActID;
		internal string m_Name;
		internal DataType m_Type;
		internal object	m_Value;
		internal string m_MetaData;
		internal string m_Category;
		internal bool m_Hidden;
		internal bool	m_OnDemand;
		internal bool	m_Loaded;
		internal bool	m_Modified;
		internal ProcessInstance m_ProcInst;

		#endregion

		#region Member variables
		#endregion

		#region Static member variables
		#endregion

		#region Properties

		/// <summary>
		/// The name of the data field.
		/// </summary>
		public String Name { get { return m_Name; } }

		/// <summary>
		/// The value of the data field. This will default to a NULL class.
		/// </summary>
		public Object Value
		{
			get
			{
				// On-demand fields fetch their value from the server on first read. Later reads
				// use the cached value.
				if ( !m_Loaded )
				{
					// Load the on demand data field
					LoadValue();
					// Set as loaded
					m_Loaded = true;
				}
				return m_Value;
			}
			set
			{
				// The value is converted to the field's declared type, so archive writes can cast
				// it directly. A value that cannot be converted throws here, and the field stays
				// unchanged.
				switch ( m_Type )
				{
				case DataType.TypeBoolean:		m_Value = Convert.ToBoolean( value );	break;
				case DataType.TypeDate:		m_Value = Convert.ToDateTime( value );	break;
				case DataType.TypeDecimal:		m_Value = Convert.ToDecimal( value );	break;
				case DataType.TypeDouble:		m_Value = Convert.ToDouble( value );	break;
				case DataType.TypeInteger:			m_Value = Convert.ToInt32( value );		break;
				case DataType.TypeLong:		m_Value = Convert.ToInt64( value );		break;
				case DataType.TypeString:		m_Value = Convert.ToString( value );	break;
				case DataType.TypeBinary:
					// Null or an empty string stores an empty byte array. Any other value must
					// already be a byte array, or the cast throws.
					if ( value != null && value != (object)"" )
						m_Value = (byte[])value;
					else
						m_Value = new byte[] {};
					break;
				default:
					// For an unknown type the value is ignored, and the field is marked neither
					// loaded nor modified.
					return;
				}

				//
				// Set as loaded
				m_Loaded = true;
				//
				// Set as modified
				m_Modified = true;
			}
		}

		/// <summary>
		/// The meta-data of the data field.
		/// </summary>
		public String MetaData
		{
			get
			{
				// Metadata comes back with the value from the same on-demand call, so reading it
				// also triggers the load.
				if ( !m_Loaded )
				{
					// Load the on demand data field
					LoadValue();
					// Set as loaded
					m_Loaded = true;
				}
				return m_MetaData;
			}
		}

		/// <summary>
		/// Gets the value type of the data field.
		/// </summary>
		public DataType ValueType { get { return m_Type; } }

		/// <summary>
		/// The category of the data field.
		/// </summary>
		public String Category
		{
			get { return m_Category; }
		}

		/// <summary>
		/// Indicates wether the data field should be "hidden" in lists. It should still be accessible by the API
		/// </summary>
		public bool Hidden
		{
			get { return m_Hidden; }
		}
		#endregion

		#region Additional Properties
		#endregion

		#region Indexers
		#endregion

		#region Events
		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor that initialized the variables.
		/// </summary>
		internal DataField( ProcessInstance pi )
		{
			m_ID			= 0;
			m_ActID			= 0;
			m_Name			= null;
			m_Type			= DataType.TypeString;
			m_Value			= null;
			m_MetaData		= String.Empty;
			m_Category		= String.Empty;
			m_Hidden		= false;
			m_OnDemand		= false;
			m_Loaded		= false;
			m_Modified		= false;
			m_ProcInst		= pi;
		}
		#endregion

		#region Archive functions

		/// <summary>
		/// This method will save all the member variables of the object to a byte array archive object,
		/// using the old and original save procedure.
		/// </summary>
		/// <param name="ar">The archive byte array.</param>
		internal void SaveOld( ArchiveX ar )
		{
			// Add the DF ID
			ar.AddInt32( m_ID );
			// Add the name
			ar.AddString( m_Name );
			// Add the data type
			ar.AddByte( (byte)m_Type );
			//
			if ( ar.Version >= 1 )
			{
				Boolean bValue;

				// The value is written inline unless the field is on demand and still unloaded.
				// The flag written to the archive is the inverse, meaning the value is absent.
				if ( !m_OnDemand || m_Loaded )
					bValue = true;
				else
					bValue = false;

				// Add the on demand property value
				ar.AddBool( !bValue );

				// Check if we are saving the value in line with the data field
				if ( bValue )
					this.SaveValueToArchive( ar );
			}
			else
				// Save the data field value to the archive
				this.SaveValueToArchive( ar );
			// Add the meta data
			ar.AddString( m_MetaData );
			// Add the status
			ar.AddBool( true );
		}

		/// <summary>
		/// This method will load all the member variables of the object from a byte array archive object,
		/// using the old and original load procedure.
		/// </summary>
		/// <param name="ar">The archive byte array.</param>
		internal void LoadOld( ArchiveX ar )
		{
			// Get the DF ID
			m_ID	= ar.GetInt32();
			// Get the name
			m_Name	= ar.GetString();
			// Get the data type
			m_Type	= (DataType)ar.GetByte();
			// Version 0 archives have no on-demand flag. The field then keeps its current setting,
			// which is false from the constructor, and the value is read inline.
			if ( ar.Version >= 1 )
			// Get the on demand property
				m_OnDemand = ar.GetBool();
			// Check if the data field value is on demand
			if ( !m_OnDemand )
				// Load the data field value from the archive
				LoadValueFromArchive( ar );
			else
				m_Modified = false;
			// Get the meta data
			m_MetaData	= ar.GetString();
			// Get the value status
			ar.GetBool();
		}

		/// <summary>
		/// This method will save all the member variables of the object to a byte array archive object,
		/// using the new and correct save procedure for the client connection.
		/// </summary>
		/// <param name="ar">The archive byte array.</param>
		internal void SaveClient( ArchiveX ar )
		{
			// Add the DF ID
			ar.AddInt32( m_ID );
			// Add the name
			ar.AddString( m_Name );
			// Add the data type
			ar.AddByte( (byte)m_Type );
			// Category and hidden status go out only from version 10 on, as LoadClient reads them
			if (ar.Version >= 10)
			{
				ar.AddString( m_Category );
				ar.AddBool( m_Hidden );
			}
			// Save the data field value to the archive
			this.SaveValueToArchive( ar );
		}

		/// <summary>
		/// This method will load all the member variables of the object from a byte array archive object,
		/// using the new and correct load procedure for the client connection.
		/// </summary>
		/// <param name="ar">The archive byte array.</param>
		internal void LoadClient( ArchiveX ar )
		{
			// Get the DF ID
			m_ID		= ar.GetInt32();
			// Get the name
			m_Name		= ar.GetString();
			// Get the data type
			m_Type		= (DataType)ar.GetByte();
			// Category and hidden flag exist only from version 10 on. Older archives keep the
			// defaults of an empty category and not hidden.
			if (ar.Version >= 10)
			{
				m_Category = ar.GetString();
				m_Hidden = ar.GetBool();
			}
			// Load the data field value from the archive
			LoadValueFromArchive( ar );
		}

		/// <summary>
		/// This method will save all the member variables of the object to a byte array archive object,
		/// using the new and correct save procedure.
		/// </summary>
		/// <param name="ar">The archive byte array.</param>
		internal void SaveServer( ArchiveX ar )
		{
			// Add the DF ID
			ar.AddInt32( m_ID );
			// Add the name
			ar.AddString( m_Name );
			// Add the data type
			ar.AddByte( (byte)m_Type );
			//
			if (ar.Version >= 10)
			{
				// Add the category
				ar.AddString( m_Category );
				// Add the hidden status
				ar.AddBool( m_Hidden );
			}
			// Add the on demand property value
			ar.AddBool( m_OnDemand );
			//
			// Check if we are saving the value in line with the data field
			if ( !m_OnDemand )
			{
				// On-demand fields carry neither value nor metadata. LoadServer must read the same
				// layout.
				SaveValueToArchive( ar );
				// Add the meta data
				ar.AddString( m_MetaData );
			}
		}

		/// <summary>
		/// This method will load all the member variables of the object from a byte array archive object,
		/// using the new and correct load procedure for the server connection.
		/// </summary>
		/// <param name="ar">The archive byte array.</param>
		internal void LoadServer( ArchiveX ar )
		{
			// Get the DF ID
			m_ID		= ar.GetInt32();
			// Get the name
			m_Name		= ar.GetString();
			// Get the data type
			m_Type		= (DataType)ar.GetByte();
			if (ar.Version >= 10)
			{
				// Get the category
				m_Category = ar.GetString();
				m_Hidden = ar.GetBool();
			}
			// Get the on demand property
			bool bValue	= ar.GetBool();
			// An on-demand field is left unloaded, so its first read goes to the server.
			m_OnDemand	= bValue;
			// Check if the data field value is on demand
			if ( !bValue )
			{
				// Load the data field value from the archive
				LoadValueFromArchive( ar );
				// Get the meta data
				m_MetaData	= ar.GetString();
			}
			else
				m_Modified = false;
		}
		/// <summary>
		/// This method will load all the member variables of the object from a byte array archive object,
		/// using the new and correct load procedure for the server connection.
		/// </summary>
		/// <param name="ar">The archive byte array.</param>
		internal void LoadDB( ArchiveX ar )
		{
			// Get the DF ID
			m_ID		= ar.GetInt32();
			// Get the name
			m_Name		= ar.GetString();
			// Get the data type
			m_Type		= (DataType)ar.GetByte();
			// This layout matches LoadOld, except that metadata and the status flag are only
			// present up to version 4.
			if ( ar.Version >= 1 )
			// Get the on demand property
				m_OnDemand = ar.GetBool();
			// Check if the data field value is on demand
			if ( !m_OnDemand )
			{
				// Load the data field value from the archive
				LoadValueFromArchive( ar );
			}
			else
				m_Modified = false;
			// Archives from version 5 on carry no metadata here, so m_MetaData keeps its existing
			// value.
			if ( ar.Version <= 4 )
			{
				// Get the meta data
				m_MetaData	= ar.GetString();
				// Dispose to avoid the status
				ar.GetBool();
			}
		}

		#endregion	

		#region Internal methods

		/// <summary>
		/// This method will ensure that the load value method has been called on a loaded field.
		/// </summary>
		internal void CheckLoaded()
		{
			// This is the same lazy load as the Value getter, for callers that need m_Value
			// directly.
			if ( !m_Loaded )
			{
				// Load the on demand data field
				LoadValue();
				// Set as loaded
				m_Loaded = true;
			}
		}

		/// <summary>
		/// This method will load the data field value from the server.
		/// </summary>
		internal void LoadValue()
		{
			ArchiveX arOut = null;
			ArchiveX arIn = null;
			try
			{
				arOut = new ArchiveX();
				// The request uses the connection's own archive version.
				arOut.AddVersion(m_ProcInst.m_Connection.Version);
				// Set the function name
				arOut.AddString("LoadDataFieldOnDemand");
				// Add the DF ID
				arOut.AddInt32(m_ID);
				// Add the process instance ID
				arOut.AddInt32(m_ProcInst.m_ID);
				// Add the process ID
				arOut.AddInt32(m_ProcInst.m_ProcID);
				// Add the activity process instance ID
				arOut.AddInt32(m_ActID);
				// Add the name
				arOut.AddString(m_Name);
				// Add the data type of this data field
				bool IsBinary = (m_Type != DataType.TypeString);
				// Every type other than string is requested as bytes. The reply is then decoded by
				// LoadValueFromBytes, while strings are read directly.
				arOut.AddBool(IsBinary);
				arOut.Update();

				// Call the function at the server
				arIn = m_ProcInst.m_Connection.CallFunction(arOut);

				// Check the type of data field
				if (IsBinary)
				{
					byte[] Str = arIn.GetByteArray();
					// Load the data field from the bytes
					LoadValueFromBytes(Str);
				}
				else
				{
					// Get the value from the archive
					m_Value = arIn.GetString();
					// Set as not modified since we have just loaded the data field
					m_Modified = false;
				}

				// Get the archive meta data
				m_MetaData = arIn.GetString();
			}
			finally
			{
				// Both archives are disposed even if the server call or the decoding throws.
				if (arOut != null)
					((IDisposable)arOut).Dispose();
				if (arIn != null)
					((IDisposable)arIn).Dispose();
			}
		}

		/// <summary>
		/// This method will load the data field value from the bytes the server stores for it: the
		/// value's little-endian form for its type, a DateTime as its binary form, and a binary
		/// field as is. No bytes give a null value.
		/// </summary>
		/// <param name="bytes">The stored bytes.</param>
		internal void LoadValueFromBytes( byte[] bytes )
		{
			if ( bytes == null || bytes.Length == 0 )
				m_Value = ( m_Type == DataType.TypeBinary ) ? bytes : null;
			else
			{
				switch ( m_Type )
				{
				case DataType.TypeBoolean:	m_Value = BitConverter.ToBoolean( bytes, 0 );	break;
				case DataType.TypeDate:		m_Value = DateTime.FromBinary( BitConverter.ToInt64( bytes, 0 ) );	break;
				case DataType.TypeDecimal:
					int[] bits = new int[4];
					for ( int i = 0; i < 4; i++ )
						bits[i] = BitConverter.ToInt32( bytes, i * 4 );
					m_Value = new Decimal( bits );
					break;
				case DataType.TypeDouble:	m_Value = BitConverter.ToDouble( bytes, 0 );	break;
				case DataType.TypeInteger:	m_Value = BitConverter.ToInt32( bytes, 0 );	break;
				case DataType.TypeLong:		m_Value = BitConverter.ToInt64( bytes, 0 );	break;
				case DataType.TypeBinary:	m_Value = bytes;	break;
				default:
					return;
				}
			}
			// Set as not modified since we have just loaded the data field
			m_Modified = false;
		}

		/// <summary>
		/// This method will save the data field value to the archive byte array.
		/// </summary>
		/// <param name="ar">The archive byte array.</param>
		internal void SaveValueToArchive( ArchiveX ar )
		{
			switch ( m_Type )
			{
			// These casts require m_Value to already hold the declared type, which the Value
			// setter and the loaders ensure. A null value on a non-binary, non-string field throws
			// here.
			case DataType.TypeBoolean:	ar.AddBool( (Boolean)m_Value );	break;
			case DataType.TypeDate:	ar.AddDateTime( (DateTime)m_Value );	break;
			case DataType.TypeDecimal:	ar.AddDecimal( (Decimal)m_Value );	break;
			case DataType.TypeDouble:	ar.AddDouble( (Double)m_Value );	break;
			case DataType.TypeInteger:		ar.AddInt32( (Int32)m_Value );	break;
			case DataType.TypeLong:	ar.AddInt64( (Int64)m_Value );	break;
			case DataType.TypeString:	ar.AddString( (String)m_Value );	break;

			case DataType.TypeBinary:	
				byte[] pBytes;

				pBytes = (Byte[]) m_Value;
				// A null byte array is written as zero length. It therefore loads back as an empty
				// array rather than null.
				if ( pBytes == null )
					ar.AddByteArray( pBytes, 0, 0 );
				else
					ar.AddByteArray( pBytes, 0, pBytes.Length );
				break;
			}
		}

		/// <summary>
		/// This method will load the data field value from the archive byte array.
		/// </summary>
		/// <param name="ar">The archive byte array.</param>
		internal void LoadValueFromArchive( ArchiveX ar )
		{
			switch ( m_Type )
			{
			case DataType.TypeBoolean:	m_Value = ar.GetBool();	break;
			case DataType.TypeDate:	m_Value = ar.GetDateTime();	break;
			case DataType.TypeDecimal:	m_Value = ar.GetDecimal();	break;
			case DataType.TypeDouble:	m_Value = ar.GetDouble();	break;
			case DataType.TypeInteger:		m_Value = ar.GetInt32();	break;
			case DataType.TypeLong:	m_Value = ar.GetInt64();	break;
			case DataType.TypeString:	m_Value = ar.GetString();	break;

			case DataType.TypeBinary:	
				m_Value = ar.GetByteArray();
				break;

			// For an unknown type nothing is read, so any bytes for this value stay in the
			// archive. The field is not marked loaded.
			default:
				return;
			}
			// Set loaded
			m_Loaded = true;
			// Set as not modified since we have just loaded the data field
			m_Modified = false;
		}

		/// <summary>
		/// Convert a given field value to a string, no matter what is the actual type.
		/// </summary>
		/// <returns>Value converted to string.</returns>
		internal String GetValueAsString()
		{
			Object value = m_Value;

			// A null value gives an empty string for every type.
			if ( value == null )
				return String.Empty;

			// Binary values are returned as Base64 text. For example, the bytes 1, 2, 3 give
			// "AQID".
			if ( m_Type == DataType.TypeBinary )
				return Convert.ToBase64String( (Byte[]) value );

			return Convert.ToString( value );
		}

		/// <summary>
		/// Compare the value of this data field with a given one and return less than zero for being
		/// smaller, zero for equal and more than zero for being more.
		/// </summary>
		/// <param name="val">Value to compare to.</param>
		/// <returns>Less than zero for smaller, zero for equal and more than zero for more.</returns>
		internal int Compare( Object val )
		{
			switch ( m_Type )
			{
			case DataType.TypeBoolean:
				return Convert.ToBoolean( this.m_Value ).CompareTo( Convert.ToBoolean( val ) );

			case DataType.TypeDate:
				DateTime DateTime = Convert.ToDateTime( val );
				return DateTime.Compare( Convert.ToDateTime( m_Value ), DateTime );

			case DataType.TypeDecimal:
				Decimal decNew = Convert.ToDecimal( val );
				Decimal decOld = Convert.ToDecimal( this.m_Value );
				// The result is exactly 1, 0 or -1.
				if ( decOld > decNew )
					return 1;
				else
					if ( decOld == decNew )
						return 0;
					else
						return -1;

			case DataType.TypeDouble:
				Double dblNew = Convert.ToDouble( val );
				Double dblOld = Convert.ToDouble( this.m_Value );
				// If either value is NaN, both tests are false, so the result is -1.
				if ( dblOld > dblNew )
					return 1;
				else
					if ( dblOld == dblNew )
						return 0;
					else
						return -1;

			case DataType.TypeInteger:
				return Convert.ToInt32( this.m_Value ).CompareTo( Convert.ToInt32( val ) );

			case DataType.TypeLong:
				return Convert.ToInt64( this.m_Value ).CompareTo( Convert.ToInt64( val ) );

			case DataType.TypeString:
				// The string comparison ignores case, so "abc" compares equal to "ABC".
				return String.Compare( Convert.ToString( this.m_Value ), Convert.ToString( val ), true );

			case DataType.TypeBinary:
				return K2Bytes.Compare( this.m_Value as Byte[], val as Byte[] );

			default:
				// An unknown type always compares as equal.
				return 0;
			}
		}
		#endregion
	}

	#endregion

	#region Workflow Field Object Enumerator

	/// <summary>
	/// This enumerator yields the dictionary's values, the fields themselves, not key/value
	/// entries.
	/// </summary>
	internal class FieldEnumerator : System.Collections.IEnumerator
	{
		#region Member variables

		private System.Collections.IDictionaryEnumerator m_Enumerator;

		#endregion

		#region Constructor

		public FieldEnumerator( System.Collections.IDictionaryEnumerator enu )
		{
			m_Enumerator = enu;
		}
		#endregion

		#region IEnumerator Implementation
		public virtual object Current
		{
			get { return m_Enumerator.Value; }
		}

		public virtual bool MoveNext()
		{
			return m_Enumerator.MoveNext();
		}

		public virtual void Reset()
		{
			m_Enumerator.Reset();
		}

		#endregion	
	}
	#endregion
}
