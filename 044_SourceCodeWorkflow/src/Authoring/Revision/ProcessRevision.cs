#region Using Directives

using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Security.Cryptography;
using SourceCode.Framework;

#endregion Using Directives

namespace SourceCode.Workflow.Authoring.Revision
{
    /// <summary>
    /// This class is used to represent the revision information for a Process
    /// </summary>
    public class ProcessRevision : IRevision, IDisposable
    {
        #region Public constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="process"></param>
        /// <param name="processServerGuid"></param>
        public ProcessRevision(Process process, Guid processServerGuid)
        {
            // Load recreates these three collections, so the instances built here are replaced
            // before the constructor returns.
            m_DataFields = new DataFieldRevisionCollection(this);
            m_XmlFields = new XmlFieldRevisionCollection(this);
            m_Escalations = new EscalationRevisionCollection(this);

            _processServerGuid = processServerGuid;

            // Load reads the lazily created rule properties, so the server guid and collections
            // must be set before it runs.
            Load(process);
        }

        #endregion Public constructors

        #region Public Properties

        /// <summary>
        /// This is the finish rule for the Process
        /// </summary>
        public ExecutableItemRevision FinishRule
        {
            get
            {
                // Created on first read, so this getter never returns null while the instance is
                // alive; after Dispose clears the field, the next read creates a new empty
                // revision.
                if (m_FinishRule == null)
                    m_FinishRule = new ExecutableItemRevision(this, ExecutableItemType.FinishRule);
                return m_FinishRule;
            }
        }

        /// <summary>
        /// See <see cref="IRevision.Parent"/>.
        /// </summary>
        IRevision IRevision.Parent { get { return null; } }

        /// <summary>
        /// This is the start rule
        /// </summary>
        public ExecutableItemRevision StartRule
        {
            get
            {
                if (m_StartRule == null)
                    m_StartRule = new ExecutableItemRevision(this, ExecutableItemType.StartRule);
                return m_StartRule;
            }
        }

        /// <summary>
        /// This is the Exception for the Process
        /// </summary>
        public ExecutableItemRevision ExceptionRule
        {
            get
            {
                if (m_ExceptionRule == null)
                    m_ExceptionRule = new ExecutableItemRevision(this, ExecutableItemType.ExceptionRule);
                return m_ExceptionRule;
            }
        }

        #endregion Public Properties

        #region Public Members

        /// <summary>
        /// This evaluates two process Revisions and returns a collection of ProcessRevisionaspects that are not identical.
        /// </summary>
        /// <param name="destinationProcess"></param>
        /// <returns></returns>
        public RevisionResult CompareTo(ProcessRevision destinationProcess)
        {
            try
            {
                RevisionResult results = new RevisionResult();

                // The result carries the server guid of the source revision, not the destination.
                results.m_ProcessGuid = _processServerGuid;

                Compare(results, destinationProcess);

                return results;
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this line, so callers see
                // this method as the origin of the failure.
                throw ex;
            }
        }

        #endregion Public Members

        #region Private Properties

        /// <summary>
        /// Fills a rule revision only when the item has an extender with at least one code file;
        /// otherwise the revision keeps its default name and its hashes stay unset.
        /// </summary>
        void SetExecutableItem(ExecutableItemRevision viewEI, ExecutableItem execItem)
        {
            if (execItem != null && execItem.Extender != null)
            {
                if (execItem.Extender.CodeFiles.Count > 0)
                {
                    // The name becomes the extender guid in the 32-digit "N" form with no hyphens,
                    // so matching by name pairs rules across revisions by extender guid.
                    viewEI.m_Name = execItem.Extender.Guid.ToString("N");

                    #region hash config data

                    using (MemoryStream configStream = new MemoryStream())
                {
                        // Disposing this writer also closes the memory stream, so the hash must be
                        // taken inside this block.
                        using (StreamWriter sw = new StreamWriter(configStream, Encoding.UTF8))
                    {
                            // Write the extender configuration data
                        foreach (KeyValuePair<String, K2Field> kvPair in execItem.Extender.Configuration)
                        {
                            // Null configuration values are skipped, so a null entry and a missing
                            // entry hash the same.
                            if (kvPair.Value != null)
                                sw.Write(kvPair.Value.OnGetGetRuntimeData());
                        }

                        // Flush pushes the buffered text into the stream, and the rewind makes
                        // ComputeHash read from the start; without either the hash covers missing
                        // or no data.
                        sw.Flush();
                        configStream.Seek(0, SeekOrigin.Begin);

                        // The hash covers the values concatenated in enumeration order with no
                        // separators, so "ab"+"c" and "a"+"bc" give the same hash.
                        viewEI.m_SettingsHash = md5Hash.ComputeHash(configStream);

                        sw.Close();
                    }
                }

                    #endregion

                    #region hash code files content

                    using (MemoryStream codeFilesStream = new MemoryStream())
                {
                        // Code files are concatenated in collection order, so reordering the same
                        // files changes the hash.
                        using (StreamWriter sw = new StreamWriter(codeFilesStream, Encoding.UTF8))
                    {
                            #region add code file content to stream
                        foreach (CodeFile file in execItem.Extender.CodeFiles)
                        {
                            sw.Write(file.Content);
                        }
                            #endregion

                            #region hash files

                        sw.Flush();
                        codeFilesStream.Seek(0, SeekOrigin.Begin);

                        viewEI.m_CodeFilesHash = md5Hash.ComputeHash(codeFilesStream);

                        sw.Close();
                            #endregion
                    }
                }

                    #endregion
                }
                }

        }

        /// <summary>
        /// This reads the Process DataGUID Streams and populates the Process Object
        /// </summary>
        void Load(Process process)
        {
            // Create the collections
            m_Activities = new ActivityRevisionCollection(this);
            // These collections are replaced here, so each Load builds a fresh tree rather than
            // appending to earlier contents.
            m_Lines = new LineRevisionCollection(this);
            m_DataFields = new DataFieldRevisionCollection(this);
            m_XmlFields = new XmlFieldRevisionCollection(this);
            m_Escalations = new EscalationRevisionCollection(this);

            // Get the process name and GUID.
            _processDesignGuid = process.Guid;
            // Joined with a backslash, so a folder path of "Sales" and a name of "Order" give
            // "Sales\Order".
            _processFullName = process.ServerFolderPath + @"\" + process.Name;

            m_Name = process.Name;

            SetExecutableItem(FinishRule, process.FinishRule);
            SetExecutableItem(ExceptionRule, process.Exception);
            SetExecutableItem(StartRule, process.StartRule);

            // Set up Process DataFields
            foreach (DataField design in process.DataFields)
            {
                DataFieldRevision viewData = new DataFieldRevision(this);

                viewData.m_Name = design.Name;
                viewData.m_Type = design.Type;
                // Process-level fields are always recorded as not shared; only activity fields can
                // be shared.
                viewData.m_Shared = false;

                DataFields.Add(viewData);
            }

            // Set up Process XmlFields
            foreach (XmlField design in process.XmlFields)
            {
                XmlFieldRevision viewXml = new XmlFieldRevision(this);

                viewXml.m_Name = design.Name;
                viewXml.m_Shared = false;

                XmlFields.Add(viewXml);
            }

            // Set up Process Escalations
            foreach (Escalation design in process.Escalations)
            {
                EscalationRevision viewEsc = new EscalationRevision(this);

                viewEsc.m_Name = design.Name;

                SetExecutableItem(viewEsc.EscalationRule, design.Rule);
                SetExecutableItem(viewEsc.EscalationAction, design.Action);

                Escalations.Add(viewEsc);
            }

            // Set up Activities
            foreach (Activity design in process.Activities)
            {
                ActivityRevision viewAct = new ActivityRevision(this);

                viewAct.m_Name = design.Name;
                // Only an activity whose design object is a StartActivity is flagged as the start.
                viewAct.m_bStart = (design is StartActivity);

                SetExecutableItem(viewAct.PrecedingRule, design.PrecedingRule);
                SetExecutableItem(viewAct.StartRule, design.StartRule);
                SetExecutableItem(viewAct.DestinationRule, design.DestinationRule);
                SetExecutableItem(viewAct.SucceedingRule, design.SucceedingRule);
                SetExecutableItem(viewAct.ExceptionRule, design.Exception);

                foreach (DataField design2 in design.DataFields)
                {
                    DataFieldRevision viewData = new DataFieldRevision(this);

                    viewData.m_Name = design2.Name;
                    viewData.m_Type = design2.Type;
                    // An activity field counts as shared when its scope is Activity.
                    viewData.m_Shared = (design2.Scope == FieldScope.Activity);

                    viewAct.DataFields.Add(viewData);
                }

                foreach (XmlField design2 in design.XmlFields)
                {
                    XmlFieldRevision viewXml = new XmlFieldRevision(this);

                    viewXml.m_Name = design2.Name;
                    viewXml.m_Shared = (design2.Scope == FieldScope.Activity);

                    viewAct.XmlFields.Add(viewXml);
                }

                foreach (Escalation design2 in design.Escalations)
                {
                    EscalationRevision viewEsc = new EscalationRevision(this);

                    viewEsc.m_Name = design2.Name;

                    SetExecutableItem(viewEsc.EscalationRule, design2.Rule);
                    SetExecutableItem(viewEsc.EscalationAction, design2.Action);

                    viewAct.Escalations.Add(viewEsc);
                }

                foreach (Event design2 in design.Events)
                {
                    EventRevision viewEvent = new EventRevision(this);

                    viewEvent.m_Name = design2.Name;
                    viewEvent.m_Type = design2.Type;
                    SetExecutableItem(viewEvent.EventItem, design2.EventItem);
                    SetExecutableItem(viewEvent.SucceedingRule, design2.SucceedingRule);
                    SetExecutableItem(viewEvent.ExceptionRule, design2.Exception);

                    foreach (EventAction design3 in design2.Actions)
                    {
                        ActionRevision viewAction = new ActionRevision(this);

                        viewAction.m_Name = design3.Name;
                        SetExecutableItem(viewAction.ActionItem, design3.ActionItem);
                        // This repeats the previous call on the same target, so the result is the
                        // same as a single call.
                        SetExecutableItem(viewAction.ActionItem, design3.ActionItem);
                        viewEvent.m_Actions.Add(viewAction);
                    }

                    foreach (Escalation design3 in design2.Escalations)
                    {
                        EscalationRevision viewEsc = new EscalationRevision(this);

                        viewEsc.m_Name = design3.Name;

                        SetExecutableItem(viewEsc.EscalationRule, design3.Rule);
                        SetExecutableItem(viewEsc.EscalationAction, design3.Action);

                        viewEvent.Escalations.Add(viewEsc);
                    }

                    viewAct.m_Events.Add(viewEvent);
                }

                m_Activities.Add(viewAct);
            }

            // Set up Lines
            foreach (Line design in process.Lines)
            {
                LineRevision viewLine = new LineRevision(this);

                viewLine.m_Name = design.Name;
                // Lines are loaded after activities so the end points can be looked up by name in
                // the finished activity collection.
                viewLine.m_StartActivity = m_Activities.Find(design.StartActivity.Name);
                viewLine.m_FinishActivity = m_Activities.Find(design.FinishActivity.Name);

                SetExecutableItem(viewLine.LineRule, design.LineRule);
                SetExecutableItem(viewLine.ExceptionRule, design.Exception);

                m_Lines.Add(viewLine);
            }
        }

        #endregion Private Properties

        #region Public Methods

        #region Public Properties

        /// <summary>
        /// This property represents the collection of activities for this CALRELIO Process revision.
        /// </summary>
        public ActivityRevisionCollection Activities
        {
            get { return m_Activities; }
        }

        /// <summary>
        /// This property represents the collection of lines for this CALRELIO process revision.
        /// </summary>
        public LineRevisionCollection Lines
        {
            get { return m_Lines; }
        }

        /// <summary>
        /// This represents the collection of Xml Fields for this CALRELIO process revision.
        /// </summary>
        public XmlFieldRevisionCollection XmlFields
        {
            get { return m_XmlFields; }
        }

        /// <summary>
        /// This represents the collection of Escalation for this CALRELIO process revision.
        /// </summary>
        public EscalationRevisionCollection Escalations
        {
            get { return m_Escalations; }
        }

        /// <summary>
        /// This represents the collection of DataFieldRevisions for this CALRELIO process revision.
        /// </summary>
        public DataFieldRevisionCollection DataFields
        {
            get { return m_DataFields; }
        }

        /// <summary>
        /// This property represents the name of the CALRELIO Process revision. This will always match the 
        /// Process Version String.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Gets the full name of the process.
        /// </summary>
        /// <value>The full name of the process.</value>
        public string ProcessFullName
        {
            get { return _processFullName; }
        }

        /// <summary>
        /// This property represents the Design Guid of the CALRELIO Process Revision.  In this case this will always be
        /// Process GUID1.
        /// </summary>
        public Guid ProcessDesignGuid
        {
            get { return _processDesignGuid; }
        }

        /// <summary>
        /// This property represents the Server Guid of the CALRELIO Process Revision.
        /// </summary>
        public Guid ProcessServerGuid
        {
            get { return _processServerGuid; }
        }

        #endregion Public Properties

        #region IDisposable Members

        /// <summary>
        /// Destructor used to ensure safe disposal
        /// </summary>
        ~ProcessRevision()
        {
            Dispose(false);
            this._isDisposed = true;
        }

        /// <summary>
        /// See <see cref="IDisposable.Dispose()"/>
        /// </summary>
        public void Dispose()
        {
            // Repeat calls return here, so the clean-up runs at most once through this path.
            if (this._isDisposed) return;

            Dispose(true);

            // Suppressing finalization stops the finalizer from running Dispose(false) a second
            // time after an explicit dispose.
            GC.SuppressFinalize(this);
            this._isDisposed = true;
        }

        /// <summary>
        /// Release any managed or unmanaged resources
        /// </summary>
        /// <param name="disposing"></param>
        /// <remarks>You can switch the parameter to determine if managed resources should be disposed or not</remarks>
        protected virtual void Dispose(bool disposing)
        {
            // References are cleared whether disposing or finalizing, so properties such as
            // Activities return null after disposal.
            this._processFullName = null;
            this.m_Name = null;
            this.m_Activities = null;
            this.m_Lines = null;
            this.m_DataFields = null;
            this.m_XmlFields = null;
            this.m_Escalations = null;
            this.m_ExceptionRule = null;
            this.m_StartRule = null;
            this.m_FinishRule = null;
            // The hash object is dropped without being disposed.
            this.md5Hash = null;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has been disposed.
        /// </summary>
        public bool IsDisposed { get { return this._isDisposed; } }

        #endregion IDisposable Members

        #endregion Public Methods

        private Guid _processServerGuid;
        private Guid _processDesignGuid;
        private string _processFullName;
        private bool _isDisposed; // To detect redundant calls to Dispose

        #region Internal members

        #region Internal helper functions

        /// <summary>
        /// A null destination compares every child collection against null, so each child is
        /// reported from the source side alone.
        /// </summary>
        public void CompareStructure(RevisionResult result, ProcessRevision destRevision)
        {
            if (destRevision != null)
            {
                // Compare our child objects
                Activities.Compare(result, destRevision.Activities);
                // Activities are compared before lines, matching the order in which Load builds
                // them.
                Lines.Compare(result, destRevision.Lines);
                DataFields.Compare(result, destRevision.DataFields);
                XmlFields.Compare(result, destRevision.XmlFields);
                Escalations.Compare(result, destRevision.Escalations);
            }
            else
            {
                // Flag all our child items deleted
                Activities.Compare(result, null);
                Lines.Compare(result, null);
                DataFields.Compare(result, null);
                XmlFields.Compare(result, null);
                Escalations.Compare(result, null);
            }
        }

        public void Compare(RevisionResult result, ProcessRevision destRevision)
        {
            // Revisions of differently named processes cannot be compared; names are matched
            // ignoring case under the current culture. A null destination fails here with a null
            // reference before the null branch of CompareStructure can be reached.
            if (String.Compare(Name, destRevision.Name, StringComparison.CurrentCultureIgnoreCase) != 0)
                throw new Exception(Resources.ErrorRevisionCompareInvalid);

            //Flag both as being modifed but we're the same, because we're probably
            //comparing project snapshots and there could be other changes in there that we need
            //to pick up, that we're just not interested in.
            if (ProcessServerGuid.CompareTo(destRevision.ProcessServerGuid) != 0)
                result.m_ModifiedItems.Add(this);
            else
                result.m_IdenticalItems.Add(this);

            CompareStructure(result, destRevision);

            // Compare our properties
            StartRule.Compare(result, destRevision.StartRule);
            FinishRule.Compare(result, destRevision.FinishRule);
            ExceptionRule.Compare(result, destRevision.ExceptionRule);
        }

        #endregion Internal helper functions

        #region Internal members

        internal DataFieldRevisionCollection m_DataFields;

        internal XmlFieldRevisionCollection m_XmlFields;

        internal EscalationRevisionCollection m_Escalations;

        #endregion Internal members

        #endregion Internal members

        #region Private members

        private MD5 md5Hash = MD5.Create();

        private string m_Name;

        private ActivityRevisionCollection m_Activities;

        private LineRevisionCollection m_Lines;

        internal ExecutableItemRevision m_ExceptionRule;

        internal ExecutableItemRevision m_StartRule;

        internal ExecutableItemRevision m_FinishRule;
        #endregion Private members
    }

    /// <summary>
    /// This class provides a public representation of process revisions comparisons. It is returned by a 
    /// Process::CompareTo member, supplied by the ProcessRevision class.
    /// </summary>
    public class RevisionResult : IDisposable
    {
        internal RevisionResult()
            : base()
        {
            // The status dictionary stays empty until Close is called, so every status query
            // returns None before that.
            m_Items = new Dictionary<IRevision, RevisionStatus>();

            m_AddedItems = new List<IRevision>();
            m_DeletedItems = new List<IRevision>();
            m_ModifiedItems = new List<IRevision>();
            m_IdenticalItems = new List<IRevision>();
        }

        /// <summary>
        /// this method is used to compile the collection of process revision aspects that are not identical
        /// as those that are identical.
        /// </summary>
        public void Close()
        {
            //Save them all together in a dictionary, so that we can
            //quickly query for our result items.
            foreach (IRevision revision in m_AddedItems)
            {
                // Dictionary.Add throws if the same revision appears in two lists, or twice in
                // one, so each item must be reported under only one status.
                m_Items.Add(revision, RevisionStatus.Added);
            }
            foreach (IRevision revision in m_DeletedItems)
            {
                m_Items.Add(revision, RevisionStatus.Removed);
            }
            foreach (IRevision revision in m_ModifiedItems)
            {
                m_Items.Add(revision, RevisionStatus.Changed);
            }
            // Close is not guarded against repeat calls; a second call re-adds the same keys and
            // throws.
            foreach (IRevision revision in m_IdenticalItems)
            {
                m_Items.Add(revision, RevisionStatus.Identical);
            }
        }

        #region Public methods

        /// <summary>
        /// This property represents the process Server Guid, which provides a unique 
        /// id for this comparison result set.
        /// </summary>
        public Guid ProcessGuid
        {
            get { return m_ProcessGuid; }
        }

        /// <summary>
        /// This property represents the collection of process revison aspects that are identical.  Because we are 
        /// currently comparing project snapshots, there could be changes in the snapshot that we're not really interseted
        /// in, thus making the whole process appear to be changed, when in reality we should pick up those changes
        /// in addition to our changes.  Thus we need to compare identical object as well.
        /// </summary>
        public IRevision[] IdenticalItems
        {
            // Each read returns a new array copy, so changes to it do not affect the result.
            get { return m_IdenticalItems.ToArray(); }
        }

        /// <summary>
        /// This property represents the collection of process revision aspects that have an issue that must
        /// be reviewed. Comparison items will be flagged as changed when compared between process, even when no 
        /// real exists, when the comparison is between project snapshots.
        /// </summary>
        public IRevision[] ModifiedItems
        {
            get { return m_ModifiedItems.ToArray(); }
        }

        /// <summary>
        /// This property represents the collection of process revision aspects that have been deleted.
        /// </summary>
        public IRevision[] DeletedItems
        {
            get { return m_DeletedItems.ToArray(); }
        }

        /// <summary>
        /// This property represets the collection of process revision aspects that have been added.
        /// </summary>
        public IRevision[] AddedItems
        {
            get { return m_AddedItems.ToArray(); }
        }

        #region Query status methods

        /// <summary>
        /// Returns the revision status for an action revision
        /// </summary>
        /// <param name="name">Name of the action revision to query</param>
        /// <param name="eventName">Name of the event revision to query</param>
        /// <param name="activityName">Name of the activity revision to query</param>
        /// <returns>One of RevisionStatus enum values</returns>
        public RevisionStatus GetActionRevisionStatus(string name, string eventName, string activityName)
        {
            // This is a linear scan of the dictionary, and the first match in its enumeration
            // order wins.
            foreach (KeyValuePair<IRevision, RevisionStatus> item in m_Items)
            {
                if (item.Key is ActionRevision)
                {
                    ActionRevision actionRevision = item.Key as ActionRevision;

                    // Assumes an action's parent is an event whose parent is an activity; a
                    // revision without that chain throws a null reference here.
                    if (actionRevision.Name == name && actionRevision.Parent.Name == eventName &&
                        actionRevision.Parent.Parent.Name == activityName)
                        return item.Value;
                }
            }

            return RevisionStatus.None;
        }

        /// <summary>
        /// Returns the revision status for an activity revision
        /// </summary>
        /// <param name="name">Name of the activity revision to query</param>
        /// <returns>One of RevisionStatus enum values</returns>
        public RevisionStatus GetActivityRevisionStatus(string name)
        {
            foreach (KeyValuePair<IRevision, RevisionStatus> item in m_Items)
            {
                // Matches by name only, so activities are assumed to have unique names within a
                // process.
                if (item.Key is ActivityRevision && item.Key.Name == name)
                    return item.Value;
            }

            return RevisionStatus.None;
        }

        /// <summary>
        /// Returns the revision status for a data field revision
        /// </summary>
        /// <param name="name">Name of the data field revision to query</param>
        /// <returns>One of RevisionStatus enum values</returns>
        public RevisionStatus GetDataFieldRevisionStatus(string name)
        {
            return GetDataFieldRevisionStatus(name, null);
        }

        /// <summary>
        /// Returns the revision status for a data field revision, based on the items parent (process or activity) name
        /// </summary>
        /// <param name="name">Name of the data field revision to query</param>
        /// <param name="activityName">Null for process scope, or the name of the activity this item belongs to.</param>
        /// <returns>One of RevisionStatus enum values</returns>
        public RevisionStatus GetDataFieldRevisionStatus(string name, string activityName)
        {
            foreach (KeyValuePair<IRevision, RevisionStatus> item in m_Items)
            {
                if (item.Key is DataFieldRevision)
                {
                    DataFieldRevision dfr = item.Key as DataFieldRevision;

                    if (dfr.Name == name)
                    {
                        //Process scope
                        if (activityName == null && dfr.Parent is ProcessRevision)
                            return item.Value;

                        //Activity scope that matches
                        if (activityName != null && dfr.Parent.Name == activityName)
                            return item.Value;
                    }
                }
            }

            return RevisionStatus.None;
        }

        /// <summary>
        /// Returns the revision status for an escalation revision
        /// </summary>
        /// <param name="name">Name of the escalation revision to query</param>
        /// <param name="eventName">Name of the event revision to query</param>
        /// <param name="activityName">Name of the activity revision to query</param>
        /// <returns>One of RevisionStatus enum values</returns>
        public RevisionStatus GetEscalationRevisionStatus(string name, string eventName, string activityName)
        {
            foreach (KeyValuePair<IRevision, RevisionStatus> item in m_Items)
            {
                if (item.Key is EscalationRevision)
                {
                    EscalationRevision escRevision = item.Key as EscalationRevision;

                    if (escRevision.Name == name)
                    {
                        // Without an event name the direct parent is the process or the named
                        // activity; with an event name the direct parent is the event and its
                        // parent is the named activity.
                        if (eventName == null)
                        {
                            if (activityName == null && escRevision.Parent is ProcessRevision ||
                                activityName != null && escRevision.Parent is ActivityRevision &&
                                escRevision.Parent.Name == activityName)
                                return item.Value;
                        }
                        else if (escRevision.Parent is EventRevision && escRevision.Parent.Name == eventName &&
                            escRevision.Parent.Parent.Name == activityName)
                            return item.Value;
                    }
                }
            }

            return RevisionStatus.None;
        }

        /// <summary>
        /// Returns the revision status for an escalation revision belonging to the parent activity
        /// </summary>
        /// <param name="name">Name of the escalation revision to query</param>
        /// <param name="activityName">Name of the activity revision to query</param>
        /// <returns>One of RevisionStatus enum values</returns>
        public RevisionStatus GetEscalationRevisionStatus(string name, string activityName)
        {
            return GetEscalationRevisionStatus(name, null, activityName);
        }

        /// <summary>
        /// Returns the revision status for an escalation revision belonging to the parent process
        /// </summary>
        /// <param name="name">Name of the escalation revision to query</param>
        /// <returns>One of RevisionStatus enum values</returns>
        public RevisionStatus GetEscalationRevisionStatus(string name)
        {
            return GetEscalationRevisionStatus(name, null, null);
        }

        /// <summary>
        /// Returns the revision status for an event revision
        /// </summary>
        /// <param name="name">Name of the event revision to query</param>
        /// <param name="activityName">Name of the activity revision to query</param>
        /// <returns>One of RevisionStatus enum values</returns>
        public RevisionStatus GetEventRevisionStatus(string name, string activityName)
        {
            foreach (KeyValuePair<IRevision, RevisionStatus> item in m_Items)
            {
                if (item.Key is EventRevision)
                {
                    EventRevision evRevision = item.Key as EventRevision;

                    if (evRevision.Name == name && evRevision.Parent.Name == activityName)
                        return item.Value;
                }
            }

            return RevisionStatus.None;
        }

        /// <summary>
        /// Returns the revision status for an executable item revision
        /// </summary>
        /// <param name="name">Name of the executable item revision to query</param>
        /// <returns>One of RevisionStatus enum values</returns>
        public RevisionStatus GetExecutableItemRevisionStatus(string name)
        {
            foreach (KeyValuePair<IRevision, RevisionStatus> item in m_Items)
            {
                // Rule revisions with code files are named by extender guid, so the name passed
                // here is the 32-digit "N" guid string.
                if (item.Key is ExecutableItemRevision && item.Key.Name == name)
                    return item.Value;
            }

            return RevisionStatus.None;
        }

        /// <summary>
        /// Returns the revision status for a line revision
        /// </summary>
        /// <param name="name">Name of the line revision to query</param>
        /// <returns>One of RevisionStatus enum values</returns>
        public RevisionStatus GetLineRevisionStatus(string name)
        {
            foreach (KeyValuePair<IRevision, RevisionStatus> item in m_Items)
            {
                if (item.Key is LineRevision && (item.Key as LineRevision).Name == name)
                    return item.Value;
            }

            return RevisionStatus.None;
        }

        /// <summary>
        /// Returns the revision status of the process itself
        /// </summary>
        /// <returns>One of RevisionStatus enum values</returns>
        public RevisionStatus GetProcessRevisionItemStatus()
        {
            foreach (KeyValuePair<IRevision, RevisionStatus> item in m_Items)
            {
                // Returns the first process revision found.
                if (item.Key is ProcessRevision)
                    return item.Value;
            }

            return RevisionStatus.None;
        }

        /// <summary>
        /// Returns the revision status for an xml field revision
        /// </summary>
        /// <param name="name">Name of the xml field revision to query</param>
        /// <returns>One of RevisionStatus enum values</returns>
        public RevisionStatus GetXmlFieldRevisionStatus(string name)
        {
            return GetXmlFieldRevisionStatus(name, null);
        }

        /// <summary>
        /// Returns the revision status for an xml field revision, based on the items parent (process or activity) name
        /// </summary>
        /// <param name="name">Name of the xml field revision to query</param>
        /// <param name="activityName">Null for process scope, or the name of the activity this item belongs to.</param>
        /// <returns>One of RevisionStatus enum values</returns>
        public RevisionStatus GetXmlFieldRevisionStatus(string name, string activityName)
        {
            foreach (KeyValuePair<IRevision, RevisionStatus> item in m_Items)
            {
                if (item.Key is XmlFieldRevision)
                {
                    XmlFieldRevision xfr = item.Key as XmlFieldRevision;

                    if (xfr.Name == name)
                    {
                        //Process scope
                        if (activityName == null && xfr.Parent is ProcessRevision)
                            return item.Value;

                        //Activity scope that matches
                        if (activityName != null && xfr.Parent.Name == activityName)
                            return item.Value;
                    }
                }
            }

            return RevisionStatus.None;
        }

        #endregion Query status methods

        #endregion Public methods

        #region IDisposable Members

        /// <summary>
        /// This need to clean up
        /// </summary>
        ~RevisionResult()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// See <see cref="IDisposable.Dispose()"/>
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;

            Dispose(true);

            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Release any managed or unmanaged resources
        /// </summary>
        /// <param name="disposing"></param>
        /// <remarks>You can switch the parameter to determine if managed resources should be disposed or not</remarks>
        protected virtual void Dispose(bool disposing)
        {
            // The lists are emptied only on explicit disposal; when finalizing, the references are
            // just dropped.
            if (disposing)
            {
                if (m_AddedItems != null)
                    m_AddedItems.Clear();

                if (m_DeletedItems != null)
                    m_DeletedItems.Clear();

                if (m_ModifiedItems != null)
                    m_ModifiedItems.Clear();

                if (m_IdenticalItems != null)
                    m_IdenticalItems.Clear();

                if (m_Items != null)
                    m_Items.Clear();
            }

            m_AddedItems = null;
            m_ModifiedItems = null;
            m_DeletedItems = null;
            m_Items = null;
            m_IdenticalItems = null;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has been disposed.
        /// </summary>
        public bool IsDisposed { get { return _isDisposed; } }

        #endregion IDisposable Members


        #region Internal members

        internal List<IRevision> m_AddedItems;

        internal List<IRevision> m_DeletedItems;

        internal List<IRevision> m_ModifiedItems;

        internal List<IRevision> m_IdenticalItems;

        internal Dictionary<IRevision, RevisionStatus> m_Items;

        internal Guid m_ProcessGuid;

        /// <summary>
        /// Internal member used to detect disposal
        /// </summary>
        private bool _isDisposed;
        #endregion Internal members
    }

}
