/*
 * Serializable copy of one workflow process instance: Guid and ID, folder, name, folio, full name,
 * description, priority, status, start date, expected duration and two data field lists. The work
 * list item reads these values by column name, and Overdue derives a three-state lateness value
 * from StartDate and ExpectedDuration. Disposal clears and drops both lists; the owning work list
 * item starts it, and it does nothing on a later call or from the finalizer.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Workflow.TaskList.K2Factory.Serializable
{
    [Serializable()]
    public class SerializableProcessInstance : IDisposable
    {
        #region Member Variables

        /// <summary>
        /// Public field, so it is serialized too; it is the number of hours after the expected end
        /// during which Overdue reports 1.
        /// </summary>
        public int DurationHourVariation = 24;
        private string mMetaData;
        private Guid mGuid;
        private int mExpectedDuration;
        private string mFolder;
        private string mName;
        private string mFolio;
        private string mFullName;
        private string mDescription;
        private int mPriority;
        private DateTime mStartDate;
        private Workflow.Client.ProcessInstance.Status mStatus;
        private List<SerializableDataField> mDataFields;
        private List<SerializableDataField> mXMLDataFields;
        /// <summary>
        /// Guards Dispose(bool) so the lists are cleared only once.
        /// </summary>
        private bool disposed = false;
        private int mID;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Passes false, which Dispose(bool) treats as nothing to do.
        /// </summary>
        ~SerializableProcessInstance()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Used by the XML serializer; it leaves both lists null and skips the empty-folio
        /// substitution.
        /// </summary>
        public SerializableProcessInstance()
        {
        }

        /// <summary>
        /// Both lists are stored by reference, so a later Dispose clears lists the caller may still
        /// hold.
        /// </summary>
        public SerializableProcessInstance(string pMetaData, Guid pGuid, int pExpectedDuration, string pFolder, string pName, string pFolio, string pFullName, string pDescription, int pPriority, DateTime pStartDate, Workflow.Client.ProcessInstance.Status pStatus, int pID, List<SerializableDataField> pDataFields, List<SerializableDataField> pXMLDataFields)
        {
            this.mMetaData = pMetaData;
            this.mGuid = pGuid;
            this.mExpectedDuration = pExpectedDuration;
            this.mFolder = pFolder;
            this.mName = pName;
            // An empty folio is replaced by the resource string under key lblEmptyFolio; a null
            // folio stays null because it is not equal to the empty string.
            this.mFolio = ((pFolio == string.Empty) ? Resources.GetAvailableResources().GetString("lblEmptyFolio") : pFolio);
            this.mFullName = pFullName;
            this.mDescription = pDescription;
            this.mPriority = pPriority;
            this.mStartDate = pStartDate;
            this.mStatus = pStatus;
            this.mID = pID;
            this.mDataFields = pDataFields;
            this.mXMLDataFields = pXMLDataFields;
        }

        #endregion

        #region Properties

        public string MetaData
        {
            get
            {
                return this.mMetaData;
            }
            set
            {
                this.mMetaData = value;
            }
        }

        public Guid Guid
        {
            get
            {
                return this.mGuid;
            }
            set
            {
                this.mGuid = value;
            }
        }

        public int ExpectedDuration
        {
            get
            {
                return this.mExpectedDuration;
            }
            set
            {
                this.mExpectedDuration = value;
            }
        }

        public string Folder
        {
            get
            {
                return this.mFolder;
            }
            set
            {
                this.mFolder = value;
            }
        }

        public string Name
        {
            get
            {
                return this.mName;
            }
            set
            {
                this.mName = value;
            }
        }

        /// <summary>
        /// The setter stores any value as is, so the empty-folio replacement applies only through
        /// the full constructor.
        /// </summary>
        public string Folio
        {
            get
            {
                return this.mFolio;
            }
            set
            {
                this.mFolio = value;
            }
        }

        public string FullName
        {
            get
            {
                return this.mFullName;
            }
            set
            {
                this.mFullName = value;
            }
        }

        public string Description
        {
            get
            {
                return this.mDescription;
            }
            set
            {
                this.mDescription = value;
            }
        }

        public int Priority
        {
            get
            {
                return this.mPriority;
            }
            set
            {
                this.mPriority = value;
            }
        }

        public DateTime StartDate
        {
            get
            {
                return this.mStartDate;
            }
            set
            {
                this.mStartDate = value;
            }
        }

        public Workflow.Client.ProcessInstance.Status Status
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

        public List<SerializableDataField> DataFields
        {
            get
            {
                return this.mDataFields;
            }
            set
            {
                this.mDataFields = value;
            }
        }
        
        public List<SerializableDataField> XMLDataFields
        {
            get
            {
                return this.mXMLDataFields;
            }
            set
            {
                this.mXMLDataFields = value;
            }
        }
        
        /// <summary>
        /// Returns 0 before the expected end, 1 from the end through DurationHourVariation hours
        /// later, and 2 after that.
        /// </summary>
        public int Overdue
        {
            get
            {
				// Expected duration counts seconds here: a start of 08:00 with 7200 ends at 10:00.
				DateTime expireDate = this.mStartDate.AddSeconds(this.mExpectedDuration);
				// Both comparisons match only when now is before the end (result 0) or past the
				// end plus the grace hours (result 2); with a 10:00 end and 24 hours, 09:00 gives
				// 0 and 11:00 the following day gives 2.
				if (DateTime.Now.CompareTo(expireDate.AddHours(this.DurationHourVariation)) == DateTime.Now.CompareTo(expireDate))
					return 1 + DateTime.Now.CompareTo(expireDate);
				// Between those points, boundaries included, the result is 1, as at 18:00 on the
				// same day.
				return 1;
            }
        }

        public int ID
        {
            get
            {
                return this.mID;
            }
            set
            {
                this.mID = value;
            }
        }

        #endregion

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            // Set after cleanup, so a second call leaves the already null lists alone.
            this.disposed = true;
        }

        private void Dispose(bool disposing)
        {
            // Requires disposing to be true, so the finalizer path skips the lists.
            if (!this.disposed && disposing)
            {
                if (this.mDataFields != null)
                {
                    this.mDataFields.Clear();
                    this.mDataFields = null;
                }

                if (this.mXMLDataFields != null)
                {
                    this.mXMLDataFields.Clear();
                    this.mXMLDataFields = null;
                }
            }
        }
    }
}
