/*
 * Serializable copy of one work list entry: serial number, data, a server string, status, original
 * destination, the available actions, and copies of its process, activity and event instances.
 * TextForGivenColumn turns a column key such as ProcessInstance.Name into display text and formats
 * dates according to an optional configuration; the work list comparer uses the same lookup for
 * sorting. The nested SerializableAction keeps each action's name, metadata and batchable flag.
 * Dispose disposes the process and activity copies, drops the event copy and clears the action
 * list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using SourceCode.Workflow.Client;
using SourceCode.Workflow.TaskList.Configuration;

namespace SourceCode.Workflow.TaskList.K2Factory.Serializable
{
	[Serializable()]
	public class SerializableWorkListItem : IDisposable
	{
		private bool disposed = false;

		#region Constructors

		/// <summary>
		/// Dispose(false) does nothing here, because cleanup requires disposing to be true.
		/// </summary>
		~SerializableWorkListItem()
		{
			Dispose(false);
		}

		public SerializableWorkListItem()
		{
		}

		/// <summary>
		/// The actions list and the three instance copies are stored by reference, so a later
		/// Dispose clears that list and disposes the process and activity copies the caller passed
		/// in.
		/// </summary>
		public SerializableWorkListItem(string pSerialNumber, string pData, string pK2Server, WorklistStatus pStatus, List<SerializableAction> pActions, SerializableProcessInstance pProcessInstance, SerializableActivityInstance pActivityInstance, SerializableEventInstance pEventInstance, string pOriginalDestination)
		{
			this.mSerialNumber = pSerialNumber;
			this.mData = pData;
			this.mStatus = pStatus;
			this.mActions = pActions;
			this.mProcessInstance = pProcessInstance;
			this.mActivityInstance = pActivityInstance;
			this.mEventInstance = pEventInstance;
			this.mK2Server = pK2Server;
			this.mOriginalDestination = pOriginalDestination;
		}

		/// <summary>
		/// Builds a fresh action list from the client Actions collection, copying the Name,
		/// MetaData and Batchable of each action; an empty collection yields an empty list, not
		/// null.
		/// </summary>
		public SerializableWorkListItem(string pSerialNumber, string pData, string pK2Server, WorklistStatus pStatus, Actions pActions, SerializableProcessInstance pProcessInstance, SerializableActivityInstance pActivityInstance, SerializableEventInstance pEventInstance, string pOriginalDestination)
		{
			this.mSerialNumber = pSerialNumber;
			this.mData = pData;
			this.mStatus = pStatus;
			this.mActions = new List<SerializableAction>();
			foreach (Workflow.Client.Action anAction in pActions)
			{
				this.mActions.Add(new SerializableAction(anAction.Name, anAction.MetaData, anAction.Batchable));
			}
			this.mProcessInstance = pProcessInstance;
			this.mActivityInstance = pActivityInstance;
			this.mEventInstance = pEventInstance;
			this.mK2Server = pK2Server;
			this.mOriginalDestination = pOriginalDestination;
		}

		#endregion

		#region Properties

		private string mSerialNumber;
		public string SerialNumber
		{
			get
			{
				return this.mSerialNumber;
			}
			set
			{
				this.mSerialNumber = value;
			}
		}

		private string mData;
		public string Data
		{
			get
			{
				return this.mData;
			}
			set
			{
				this.mData = value;
			}
		}

		private string mOriginalDestination;
		public string OriginalDestination
		{
			get
			{
				return this.mOriginalDestination;
			}
			set
			{
				this.mOriginalDestination = value;
			}
		}

		private WorklistStatus mStatus;
		public WorklistStatus Status
		{
			get
			{
				return this.mStatus;
			}
			set
			{
				this.mStatus = value;
			}
		}

		private List<SerializableAction> mActions;
		/// <summary>
		/// Each action is written as a SerializableAction element directly inside the item, with no
		/// wrapper element.
		/// </summary>
		[XmlElement("SerializableAction", typeof(SerializableWorkListItem.SerializableAction))]
		public List<SerializableAction> Actions
		{
			get
			{
				return this.mActions;
			}
			set
			{
				this.mActions = value;
			}
		}

		/// <summary>
		/// Joins action names with commas and no spaces: with actions Approve and Reject it returns
		/// "Approve,Reject", and with no actions it returns the empty string.
		/// </summary>
		public string ActionsAsStringList
		{
			get
			{
				string returnString = string.Empty;
				foreach (SerializableAction anAction in this.mActions)
				{
					// The separator depends on whether the text built so far is empty, so an
					// action with an empty name adds nothing and the next name gets no comma:
					// names "" and "Approve" give "Approve".
					if (returnString.Equals(string.Empty))
					{
						returnString = anAction.Name;
					}
					else
					{
						returnString = returnString + "," + anAction.Name;
					}
				}
				return	returnString;
			}
		}

		private SerializableProcessInstance mProcessInstance;
		public SerializableProcessInstance ProcessInstance
		{
			get
			{
				return this.mProcessInstance;
			}
			set
			{
				this.mProcessInstance = value;
			}
		}

		private SerializableActivityInstance mActivityInstance;
		public SerializableActivityInstance ActivityInstance
		{
			get
			{
				return this.mActivityInstance;
			}
			set
			{
				this.mActivityInstance = value;
			}
		}
		
		private SerializableEventInstance mEventInstance;
		public SerializableEventInstance EventInstance
		{
			get
			{
				return this.mEventInstance;
			}
			set
			{
				this.mEventInstance = value;
			}
		}

		private string mK2Server;

		public string K2Server
		{
			get
			{
				return this.mK2Server;
			}
			set
			{
				this.mK2Server = value;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Maps a case-sensitive column key to this item's display text; unknown keys throw
		/// ArgumentException naming the column. Numbers and Overdue come from ToString, so Overdue
		/// reads "0", "1" or "2". Start dates go through CalculateDate with the given
		/// configuration, which may be null.
		/// </summary>
		public string TextForGivenColumn(string pColumn, TaskListConfigurationProperties pConfiguration)
		{
			switch (pColumn)
			{
				case "ProcessInstance.Description":
					return this.mProcessInstance.Description;
				case "ProcessInstance.ExpectedDuration":
					return this.mProcessInstance.ExpectedDuration.ToString();
				case "ProcessInstance.Overdue":
					return this.mProcessInstance.Overdue.ToString();
				case "ProcessInstance.Folder":
					return this.mProcessInstance.Folder;
				case "ProcessInstance.Folio":
					return this.mProcessInstance.Folio;
				case "ProcessInstance.FullName":
					return this.mProcessInstance.FullName;
				case "ProcessInstance.Guid":
					return this.mProcessInstance.Guid.ToString();
				case "ProcessInstance.MetaData":
					return this.mProcessInstance.MetaData;
				case "ProcessInstance.Name":
					return this.mProcessInstance.Name;
				case "ProcessInstance.Priority":
					return this.mProcessInstance.Priority.ToString();
				case "ProcessInstance.StartDate":
					return this.CalculateDate(pConfiguration, this.mProcessInstance.StartDate);
				case "ProcessInstance.Status":
					return this.mProcessInstance.Status.ToString();
				case "ActivityInstance.Description":
					return this.mActivityInstance.Description;
				case "ActivityInstance.ExpectedDuration":
					return this.mActivityInstance.ExpectedDuration.ToString();
				case "ActivityInstance.Overdue":
					return this.mActivityInstance.Overdue.ToString();
				case "ActivityInstance.MetaData":
					return this.mActivityInstance.MetaData;
				case "ActivityInstance.Name":
					return this.mActivityInstance.Name;
				case "ActivityInstance.DisplayName":
					return this.mActivityInstance.DisplayName;
				case "ActivityInstance.Priority":
					return this.mActivityInstance.Priority.ToString();
				case "ActivityInstance.StartDate":
					return this.CalculateDate(pConfiguration, this.mActivityInstance.StartDate);
				case "EventInstance.Description":
					return this.mEventInstance.Description;
				case "EventInstance.ExpectedDuration":
					return this.mEventInstance.ExpectedDuration.ToString();
				case "EventInstance.Overdue":
					return this.mEventInstance.Overdue.ToString();
				case "EventInstance.MetaData":
					return this.mEventInstance.MetaData;
				case "EventInstance.Name":
					return this.mEventInstance.Name;
				case "EventInstance.Priority":
					return this.mEventInstance.Priority.ToString();
				case "EventInstance.StartDate":
					return this.CalculateDate(pConfiguration, this.mEventInstance.StartDate);
				case "OriginalDestination":
					return this.mOriginalDestination;
				case "Actions":
					return this.ActionsAsStringList;
				case "Data":
					return this.mData;
				case "SerialNumber":
					return this.mSerialNumber;
				case "Status":
					return this.mStatus.ToString();
				// A checkbox column has no text of its own, so it yields the empty string and
				// every item compares equal on it.
				case "Checkbox":
					return string.Empty;
			}
			throw new System.ArgumentException("The column '" + pColumn + "' does not correspond to any known mappings.");
		}
		#endregion
		
		#region Actions
		/// <summary>
		/// Public fields and a parameterless constructor let the XML serializer write and read each
		/// action.
		/// </summary>
		[Serializable()]
		public class SerializableAction
		{
			
			public string Name;
			
			public string MetaData;
			
			public bool Batchable;

			public SerializableAction()
			{
			}
			
			public SerializableAction(string pName, string pMetaData, bool pBatchable)
			{
				this.Name = pName;
				this.MetaData = pMetaData;
				this.Batchable = pBatchable;
			}
		}
		#endregion
	
        public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			this.disposed = true;
		}

        #region Private Functions

        /// <summary>
        /// A null configuration or the Default setting gives DateTime.ToString(), and every branch
        /// uses the current culture. Short joins the short date and short time with a space, Long
        /// does the same with the long forms, and Custom passes DateFormattingString to ToString;
        /// any other setting falls back to ToString().
        /// </summary>
        private string CalculateDate(TaskListConfigurationProperties pConfiguration, DateTime pDate)
        {
            if (pConfiguration == null || pConfiguration.DateFormat == TaskListConfigurationProperties.DateFormatSetup.Default)
            {
                return pDate.ToString();
            }
            switch (pConfiguration.DateFormat)
            {
                case Configuration.TaskListConfigurationProperties.DateFormatSetup.Short:
                    return pDate.ToShortDateString() + " " + pDate.ToShortTimeString();
                case Configuration.TaskListConfigurationProperties.DateFormatSetup.Long:
                    return pDate.ToLongDateString() + " " + pDate.ToLongTimeString();
                case Configuration.TaskListConfigurationProperties.DateFormatSetup.DateOnly:
                    return pDate.ToShortDateString();
                case Configuration.TaskListConfigurationProperties.DateFormatSetup.TimeOnly:
                    return pDate.ToShortTimeString();
                case Configuration.TaskListConfigurationProperties.DateFormatSetup.Custom:
                    return pDate.ToString(pConfiguration.DateFormattingString);
                default:
                    return pDate.ToString();
            }
        }

        private void Dispose(bool disposing)
		{
			// Runs only once, and only from Dispose, never from the finalizer.
			if (!this.disposed && disposing)
			{
				if (this.mProcessInstance != null)
				{
					this.mProcessInstance.Dispose();
					this.mProcessInstance = null;
				}

				// The event copy has no Dispose method, so its reference is only dropped.
				if (this.mEventInstance != null)
				{
					this.mEventInstance = null;
				}

				if (this.mActivityInstance != null)
				{
					this.mActivityInstance.Dispose();
					this.mActivityInstance = null;
				}
				
				// This may be the caller's own list when the first constructor was used, so
				// clearing it empties it for them too.
				if (this.mActions != null)
				{
					this.mActions.Clear();
					this.mActions = null;
				}
			}
		}

        #endregion
        
    }
}
