/*
 * Holds process-wide static state for the K2Sql data layer and an upload call that sends
 * attachment bytes to a log-database procedure, retrying on failure. It also defines the remotable
 * comment and attachment types, their collections, and RuntimeData, a bundle of per-instance
 * working objects. Comments and attachments move between memory and an ArchiveX stream through
 * paired Save and Load methods, which must write and read fields in the same order, and each
 * collection writes its item count before its items. A collection built with a ProcessInstance
 * copies every Add into that instance's unsaved list. Each remotable type returns a null lease
 * when K2Server.m_MakeUseOfLeases is false, and its Dispose path drops references and disconnects
 * the object from remoting.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;
using System.Resources;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using Microsoft.SqlServer.Server;
using SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Client;
using SourceCode.KO;
using SourceCode.Data;
using WorkflowAttachment = SourceCode.KO.WorkflowAttachment;

internal partial class K2Sql : K2SqlShared
{
    #region Nested Types

    /// <summary>
    /// Value bag for a process set: its full name, category, name, and whether it deploys to the
    /// category. Because it is a struct, it is copied on assignment, so changing a copy leaves the
    /// original unchanged.
    /// </summary>
    internal struct ProcSetInfo
    {
        public string ProcSetFullName;
        public string Category;
        public string Name;
        public bool DeployToCategory;
    }

    #endregion Nested Types

    /// <summary>
    /// Static maps shared by every K2Sql caller in the AppDomain. m_ProcVerDefault is a non-generic
    /// Hashtable, so its values come back as object and must be cast.
    /// </summary>
    internal static Hashtable m_ProcVerDefault = new Hashtable();
    /// <summary>
    /// Starts null rather than empty, so code that reads m_Layers before it is assigned must check
    /// for null.
    /// </summary>
    internal static Dictionary<int, Layer> m_Layers = null;
    /// <summary>
    /// Keys compare with CurrentCultureIgnoreCase, so user names that differ only in letter case
    /// share one entry, under the rules of the thread's current culture.
    /// </summary>
    internal static Dictionary<string, bool> m_LicensedUsers = new Dictionary<string, bool>(StringComparer.CurrentCultureIgnoreCase);

    /// <summary>
    /// Also starts null, unlike m_LicensedUsers, so it must be assigned before any lookup.
    /// </summary>
    internal static Dictionary<string, int> m_MigrationSeeds = null;

    /// <summary>
    /// Server and database names start as empty strings, not null, so string calls on them are
    /// valid before they are set.
    /// </summary>
    internal static string m_Server = string.Empty;
    internal static string m_Database = string.Empty;

    #region Attachments

    /// <summary>
    /// Sends the content for one attachment to [ServerLog].[lAttachmentUploadContent] on the log
    /// connection. It builds a WorkflowAttachment from the rows the procedure returns, or returns
    /// null when there are none. On a SqlException it logs the error, calls TestLogConnection and
    /// repeats the whole open-and-execute sequence, for at most three attempts in all.
    /// </summary>
    internal static WorkflowAttachment UploadAttachmentContent(int attachmentId, byte[] content, string fqn)
    {
        WorkflowAttachment attachment = null;
        // Attempt counter: 1 on the first pass, then compared with 3 in the catch block.
        int j = 0;
        string sCaller = "K2Sql.UploadAttachmentContent";
        SqlConnection connection = null;
        SqlCommand command = null;
        SqlDataReader reader = null;
        while (true)
        {
            j++;
            try
            {
                // Releases anything left from an earlier attempt before a fresh connection is
                // opened. On the first pass the reader, command and connection are all still null.
                CloseConnection(connection);
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                    reader = null;
                }
                if (command != null)
                {
                    command.Dispose();
                    command = null;
                }
                if (connection != null)
                {
                    connection.Dispose();
                    connection = null;
                }
                // Each attempt opens a new log connection, so a retry never reuses the connection
                // that raised the previous SqlException.
                connection = OpenLogConnection();
                command = CreateCommand("[ServerLog].[lAttachmentUploadContent]", connection);

                command.Parameters.AddWithValue("@AttachmentId", attachmentId);
                command.Parameters.AddWithValue("@Content", content);
                command.Parameters.AddWithValue("@FQN", fqn);

                reader = command.ExecuteReader();
                // If several rows come back, each one builds a new WorkflowAttachment and the last
                // one wins. With no rows, attachment stays null.
                while (reader.Read())
                {
                    attachment = new WorkflowAttachment();
                    ReadWorkflowAttachment(attachment, reader, false);
                }
                // Leaves the retry loop after one successful execution. The finally block still
                // runs and releases the reader, command and connection.
                break;
            }
            catch (SqlException exception)
            {
                // PRV
                string[] p = new string[1];
                p[0] = exception.Message.ToString();
                // Every failed attempt is logged with code 1, including the last one, before the
                // 24129 message is sent.
                K2Server.GetLogger().LogExceptionMsg(sCaller, 1L, p, exception);

                // j reaches 3 on the third attempt, so at most two retries follow the first call.
                if (j >= 3)
                {
                    string[] p1 = new string[1];
                    p1[0] = exception.Message.ToString();
                    // The loop is left right after this call. If ThrowLogMessage returns, the
                    // method returns whatever attachment holds, which is null unless rows were
                    // read before the failure.
                    K2Server.GetLogger().ThrowLogMessage(sCaller, 24129L, p1);
                    break;
                }
                else
                {
                    // Checks the log connection before the loop runs again. The retry then repeats
                    // the full setup.
                    TestLogConnection();
                }
            }
            finally
            {
                // Runs after every attempt, whether it succeeded or failed. Each pass ends with
                // CloseConnection, then the reader, command and connection are disposed and set to
                // null.
                CloseConnection(connection);
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                    reader = null;
                }
                if (command != null)
                {
                    command.Dispose();
                    command = null;
                }
                if (connection != null)
                {
                    connection.Dispose();
                    connection = null;
                }
            }
        }
        return attachment;
    }

    #endregion Attachments

    #region Private Helpers

    /// <summary>
    /// Turns a sequence of ids into one-column SqlDataRecord rows, with a column named ID of type
    /// Int, for use as a table-valued parameter. Every record shares the same SqlMetaData array.
    /// For example, ids 4 and 9 give two records holding 4 and 9. An empty input returns null
    /// instead of an empty list, which matches SqlClient: it rejects an empty SqlDataRecord
    /// sequence as a table-valued parameter value, while null sends an empty table.
    /// </summary>
    private static IEnumerable<SqlDataRecord> CreateProcInstItemStateIDSqlDataRecords(IEnumerable<int> itemIds)
    {
        List<SqlDataRecord> result = new List<SqlDataRecord>();
        // Create and populate SqlDataRecord
        SqlMetaData[] loProcInstItemDefinition = new SqlMetaData[] { new SqlMetaData("ID", SqlDbType.Int) };
        // itemIds is enumerated exactly once here, so a lazy sequence works. A null itemIds throws
        // NullReferenceException at the foreach.
        foreach (var itemId in itemIds)
        {
            SqlDataRecord item = new SqlDataRecord(loProcInstItemDefinition);
            item.SetInt32(0, itemId);
            result.Add(item);
        }
        if (result.Count == 0) { return null; }
        return result;
    }

    // PRV
    internal static ReaderWriterLock m_Lock = new ReaderWriterLock();
    internal static List<int> m_AsyncItems = new List<int>();

    #endregion Private Helpers
}

namespace SourceCode.KO
{
    /// <summary>
    /// The <see cref="WorkflowComment"/> class represents a single comment that has been made by a user
    /// </summary>
    [Serializable]
    public class WorkflowComment : MarshalByRefObject, IWorkflowComment, IDisposable
    {
        /// <summary>
        /// SetSaved is the only method in this class that changes these flags. It sets m_Serialized
        /// and clears m_Modified.
        /// </summary>
        internal bool m_Loaded = false;
        internal bool m_Serialized = false;
        internal bool m_Modified = false;
        /// <summary>
        /// Back-reference to an owning WorkflowComments. dispose drops this reference without
        /// touching the owner.
        /// </summary>
        internal WorkflowComments m_Container;

        #region Public Override Methods

        /// <summary>
        /// Initializes the lease service.
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            // Under .NET Remoting, a null lease means the lease manager never expires the object.
            // With leases turned off, a remoted comment therefore stays reachable until it is
            // disconnected, as dispose does.
            return K2Server.m_MakeUseOfLeases ? base.InitializeLifetimeService() : null;
        }

        #endregion

        #region Public Properties

        // PRV
        private int _id;
        /// <summary>
        /// Gets the Id of the Comment.
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        /// </summary>
        public virtual int Id
        {
            get
            {
                return this._id;
            }
            // The setters are internal, so outside the assembly a comment can only be given values
            // through the public constructor.
            internal set
            {
                this._id = value;
            }
        }

        // PRV
        private int _parentId;
        /// <summary>
        /// Gets the Id of the Comment's parent, if the comment is a reply to another comment.
        /// </summary>
        public virtual int ParentId
        {
            get
            {
                return this._parentId;
            }
            // ParentId is not part of Save or Load, so a comment restored from an archive has
            // ParentId 0.
            internal set
            {
                this._parentId = value;
            }
        }

        // PRV
        private string _fqn;
        /// <summary>
        /// Gets the related FQN for the comment.
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        /// </summary>
        public virtual string FQN
        {
            get
            {
                return this._fqn;
            }
            internal set
            {
                this._fqn = value;
            }
        }

        // PRV
        private string _createdBy;
        /// <summary>
        /// User that created the Comment.
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        /// </summary>
        public virtual string CreatedBy
        {
            get
            {
                return this._createdBy;
            }
            internal set
            {
                this._createdBy = value;
            }
        }

        // PRV
        private DateTime _createdDate;
        /// <summary>
        /// Date and time the Comment was posted. This time will be the SQL time of the server.
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        /// </summary>
        public virtual DateTime CreatedDate
        {
            get
            {
                return this._createdDate;
            }
            internal set
            {
                this._createdDate = value;
            }
        }

        // PRV
        private int _procInstId;
        /// <summary>
        /// The Process Instance Id for which the comment is related.
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        /// </summary>
        public virtual int ProcInstId
        {
            get
            {
                return this._procInstId;
            }
            internal set
            {
                this._procInstId = value;
            }
        }

        // PRV
        private int _actInstDestId;
        /// <summary>
        /// The activity instance id of the activity to which the comment refers.
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        /// </summary>
        public virtual int ActInstDestId
        {
            get
            {
                return this._actInstDestId;
            }
            internal set
            {
                this._actInstDestId = value;
            }
        }

        // PRV
        private string _message;
        /// <summary>
        /// The textual content of the comment.
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        /// </summary>
        public virtual string Message
        {
            get
            {
                return this._message;
            }
            internal set
            {
                this._message = value;
            }
        }

        #endregion Public Properties

        /// <summary>
        /// Parameterless constructor for internal use. WorkflowComments.Load creates comments with
        /// it and then calls Load to fill the archived fields.
        /// </summary>
        internal WorkflowComment()
        {
        }

        /// <summary>
        /// Create a new WorkflowComment object from the given paramaters.
        /// </summary>
        /// <param name="message">The comment text.</param>
        /// <param name="fqn">FQN which the comment refers to - This is typically a process name.</param>
        /// <param name="createdBy">User creating the comment. This is typically the current user.</param>
        public WorkflowComment(string message, string fqn, string createdBy)
            : base()
        {
            // Only message, fqn and createdBy are set here. Id, ParentId, ProcInstId and
            // ActInstDestId stay 0, and CreatedDate stays DateTime.MinValue, until internal code
            // assigns them.
            this._message = message;
            this._fqn = fqn;
            this._createdBy = createdBy;
        }

        #region IDisposable Members

        // PRV
        private void Dispose_()
        {
            // Reached from Dispose(true). SuppressFinalize is called here and again in Dispose();
            // calling it twice has the same effect as calling it once.
            dispose();
            GC.SuppressFinalize(this);
        }

        // PRV
        private void dispose()
        {
            // Drops the string and container references. Each field ends up null whether or not
            // its null check passes.
            if (this._message != null)
                this._message = null;
            if (this._fqn != null)
                this._fqn = null;
            if (this._createdBy != null)
                this._createdBy = null;

            if (this.m_Container != null)
                this.m_Container = null;

            // Disconnects the object from .NET Remoting so remote proxies can no longer reach it.
            // This runs on both the disposing and the non-disposing path.
            RemotingServices.Disconnect(this);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Marks the comment as written. WorkflowComments.SetSaved calls this for each item it
        /// holds.
        /// </summary>
        internal void SetSaved()
        {
            m_Serialized = true;
            m_Modified = false;
        }

        /// <summary>
        /// Writes seven fields in a fixed order: Id, FQN, CreatedBy, CreatedDate, ProcInstId,
        /// ActInstDestId, Message. Load reads them back in the same order, so a field added here
        /// must be added at the same position there.
        /// </summary>
        internal void Save(ArchiveX ar)
        {
            ar.AddInt32(this._id);
            ar.AddString(this._fqn);
            ar.AddString(this._createdBy);
            ar.AddDateTime(this._createdDate);
            ar.AddInt32(this._procInstId);
            ar.AddInt32(this._actInstDestId);
            ar.AddString(this._message);
        }

        internal void Load(ArchiveX ar)
        {
            this._id = ar.GetInt32();
            this._fqn = ar.GetString();
            this._createdBy = ar.GetString();
            DateTime dtCreatedDate = ar.GetDateTime();
            _createdDate = dtCreatedDate;
            this._procInstId = ar.GetInt32();
            this._actInstDestId = ar.GetInt32();
            this._message = ar.GetString();
        }
        #endregion

        #region IDisposable Members (Pattern Accessible Methods)

        /// <summary>
        /// Public disposal entry point. It goes through Dispose(true), which clears the fields and
        /// disconnects the comment from remoting.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0/*Disposing*/)
        {
            // true goes through Dispose_, which also suppresses finalization; false only runs
            // dispose.
            if (A_0/*Disposing*/)
                Dispose_();
            else
                dispose();
        }

        #endregion
    }


    /// <summary>
    /// Represents a collection of workflow comments.
    /// </summary>
    public class WorkflowComments : MarshalByRefObject, IEnumerable, IDisposable
    {
        #region Internal Fields

        /// <summary>
        /// Backing list. It is null after dispose, and from then on Count, the indexer and
        /// GetEnumerator throw NullReferenceException.
        /// </summary>
        internal List<WorkflowComment> m_Items;
        /// <summary>
        /// Owning process instance, or null for a standalone collection. When it is set, Add also
        /// records each comment in m_Pi.m_UnsavedComments.
        /// </summary>
        ProcessInstance m_Pi;

        #endregion

        #region Public Methods

        /// <summary>
        /// Override the <see cref="GetEnumerator"/> method.
        /// </summary>
        /// <returns>A new <see cref="IEnumerator"/>-implementing object.</returns>
        public virtual IEnumerator GetEnumerator()
        {
            // Returns the list's own enumerator. If the list changes during enumeration, the next
            // MoveNext throws InvalidOperationException.
            return m_Items.GetEnumerator();
        }

        /// <summary>
        /// Override the collection out-of-bounds check.
        /// The indexer expects an Int32 but allows you to specify
        /// which property you would to retrieve.
        /// </summary>
        public WorkflowComment this[int Index]
        {
            get
            {
                // Valid indexes run from 0 to Count - 1; any other value throws
                // ArgumentOutOfRangeException. The item is reached by stepping an enumerator from
                // the start. For Index 2, the first MoveNext lands on item 0 and two more land on
                // item 2, so lookup time grows with Index.
                if (Index >= 0 && Index < m_Items.Count)
                {
                    IEnumerator myEnumerator = this.GetEnumerator();
                    if (myEnumerator.MoveNext() == false)
                    {
                        return null;
                    }
                    int nIndex = 0;
                    if (nIndex < Index)
                    {
                        while (nIndex < Index)
                        {
                            if (myEnumerator.MoveNext() == false)
                            {
                                return null;
                            }
                            nIndex++;
                        }
                    }
                    return (WorkflowComment)myEnumerator.Current;
                }
                throw new ArgumentOutOfRangeException("Index");
            }
        }

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                return m_Items.Count;
            }
        }

        /// <summary>
        /// Searches for the <see cref="WorkflowComment"/> with the specified id and returns a value indicating
        /// whether it was found or not.
        /// </summary>
        /// <param name="id">The id of the <see cref="WorkflowComment"/> to locate.</param>
        /// <returns><b>true</b> if the <see cref="WorkflowComment"/> was found, otherwise <b>false</b>.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Contains(int id)
        {
            // Linear scan that stops at the first comment whose Id matches. Duplicate ids do not
            // change the result, since only presence is reported.
            bool bResult = false;
            IEnumerator items = GetEnumerator();
            try
            {
                while (items.MoveNext())
                {
                    if (((WorkflowComment)items.Current).Id == id)
                    {
                        bResult = true;
                        break;
                    }
                }
            }
            finally
            {
                // Once boxed, the List<T> enumerator implements IDisposable, so this disposes it.
                // The type check keeps the code valid for enumerators that do not.
                IDisposable itemsDisposable = items as IDisposable;
                if (itemsDisposable != null)
                {
                    itemsDisposable.Dispose();
                }
            }
            return bResult;
        }

        public override object InitializeLifetimeService()
        {
            // Same lease rule as WorkflowComment: no lease at all when K2Server.m_MakeUseOfLeases
            // is false.
            return K2Server.m_MakeUseOfLeases ? base.InitializeLifetimeService() : null;
        }

        /// <summary>
        /// Adds a <see cref="WorkflowComment"/> to the collection.
        /// </summary>
        /// <param name="data">The <see cref="WorkflowComment"/> to add.</param>
        public void Add(WorkflowComment data)
        {
            // The comment goes into this list first. For a collection bound to an instance, it
            // then goes into that instance's unsaved list through AddInternal, which does not
            // forward it any further. The same object then sits in both lists.
            m_Items.Add(data);

            if (m_Pi != null)
                m_Pi.m_UnsavedComments.AddInternal(data);
        }
        #endregion

        #region IDisposable Members

        // PRV
        private void Dispose_()
        {
            dispose();
            GC.SuppressFinalize(this);
        }

        // PRV
        private void dispose()
        {
            // Disposes each comment, which clears its fields and disconnects it, then clears the
            // list and sets it to null. Null entries are skipped.
            if (m_Items != null)
            {
                IEnumerator e = m_Items.GetEnumerator();
                while (e.MoveNext())
                {
                    IDisposable c = (IDisposable)e.Current;
                    if (c != null)
                        c.Dispose();
                }
                m_Items.Clear();

                IDisposable nDisposable1 = m_Items as IDisposable;
                if (nDisposable1 != null)
                    nDisposable1.Dispose();

                m_Items = null;
            }

            // Disconnects the collection itself after its items.
            RemotingServices.Disconnect(this);
        }

        #endregion

        #region Private Constructor to be called by ProcessInstance
        /// <summary>
        /// Instance-bound form: both Add and Load copy every added comment into the unsaved list of
        /// pi.
        /// </summary>
        internal WorkflowComments(ProcessInstance pi)
        {
            m_Pi = pi;
            m_Items = new List<WorkflowComment>();
        }
        #endregion

        /// <summary>
        /// Standalone form with m_Pi left null, so Add only fills m_Items.
        /// </summary>
        internal WorkflowComments()
        {
            m_Items = new List<WorkflowComment>();
        }

        #region Internal methods

        internal void SetSaved()
        {
            // The Count check skips creating an enumerator for an empty list. Otherwise every
            // comment is marked as saved.
            if (m_Items.Count > 0)
            {
                IEnumerator attEnum = GetEnumerator();
                try
                {
                    while (attEnum.MoveNext())
                        ((WorkflowComment)attEnum.Current).SetSaved();
                }
                finally
                {
                    IDisposable attEnumDisposable = attEnum as IDisposable;
                    if (attEnumDisposable != null)
                        attEnumDisposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes the items without disposing them, unlike Load and dispose, so references held
        /// elsewhere stay usable.
        /// </summary>
        internal void Clear()
        {
            m_Items.Clear();
        }

        internal void Save(ArchiveX ar)
        {
            // Archive layout: an Int32 count followed by that many comment records. An empty
            // collection writes only the 0.
            ar.AddInt32(m_Items.Count);
            if (m_Items.Count > 0)
            {
                IEnumerator attEnum = GetEnumerator();
                try
                {
                    while (attEnum.MoveNext())
                        ((WorkflowComment)attEnum.Current).Save(ar);
                }
                finally
                {
                    IDisposable attEnumDisposable = attEnum as IDisposable;
                    if (attEnumDisposable != null)
                        attEnumDisposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Replaces the contents from an archive. The current comments are disposed and removed
        /// first, so any outside reference to them is left with null fields and is disconnected
        /// from remoting.
        /// </summary>
        internal void Load(ArchiveX ar)
        {
            int nCount, nLoop;

            if (m_Items != null)
            {
                IEnumerator items = GetEnumerator();
                while (items.MoveNext())
                {
                    IDisposable nDisposable = (IDisposable)items.Current;
                    if (nDisposable != null)
                        nDisposable.Dispose();
                }
                m_Items.Clear();
            }

            // A count of 0 or below gives an empty collection. A count of 3 reads three comments
            // in order.
            nCount = ar.GetInt32();
            if (nCount > 0)
                for (nLoop = nCount; nLoop > 0; nLoop--)
                {
                    WorkflowComment item = new WorkflowComment();
                    item.Load(ar);
                    // Add is used rather than AddInternal, so in a collection bound to an instance
                    // each loaded comment is also appended to m_Pi.m_UnsavedComments.
                    Add(item);
                }
        }

        internal void AddInternal(WorkflowComment data)
        {
            // Adds to this list only, with no forwarding to a process instance. Add calls it on
            // the instance's unsaved list, so that list receives the item once and forwards
            // nothing.
            m_Items.Add(data);
        }

        #endregion

        #region IDisposable Members (Pattern Accessible Methods)

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0/*Disposing*/)
        {
            // Both branches reach dispose. Unlike WorkflowAttachments, even the false path
            // disposes every item and drops the list.
            if (A_0/*Disposing*/)
                Dispose_();
            else
                dispose();
        }

        #endregion
    }


    /// <summary>
    /// The <see cref="WorkflowAttachment"/> class represents a single file that has been
    /// attached to a workflow.
    /// </summary>
    [Serializable]
    public class WorkflowAttachment : MarshalByRefObject, IWorkflowAttachment, IDisposable
    {
        /// <summary>
        /// Attachment content. It is null until the public constructor supplies it, GetFile fetches
        /// it, or Load rebuilds it as a MemoryStream.
        /// </summary>
        internal Stream _file = null;
        /// <summary>
        /// _loaded records that GetFile has already tried to fetch the content, or that Load read
        /// the content flags. Save writes stream bytes only when it is true.
        /// </summary>
        internal bool _loaded = false;
        /// <summary>
        /// SetSaved sets _serialized and clears _modified. No other method in this class changes
        /// these two flags.
        /// </summary>
        internal bool _serialized = false;
        internal bool _modified = false;
        internal WorkflowAttachments _container;

        #region Public Override Methods

        /// <summary>
        /// Initializes the lease service.
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            return K2Server.m_MakeUseOfLeases ? base.InitializeLifetimeService() : null;
        }

        #endregion

        #region IWorkflowAttachment Members


        // PRV
        private int _id;
        public virtual int Id
        {
            get
            {
                return this._id;
            }
            internal set
            {
                this._id = value;
            }
        }

        // PRV
        private int _parentId;
        public virtual int ParentId
        {
            get
            {
                return this._parentId;
            }
            internal set
            {
                this._parentId = value;
            }
        }

        // PRV
        private string _fqn;
        public virtual string FQN
        {
            get
            {
                return this._fqn;
            }
            internal set
            {
                this._fqn = value;
            }
        }

        // PRV
        private string _createdBy;
        public virtual string CreatedBy
        {
            get
            {
                return this._createdBy;
            }
            internal set
            {
                this._createdBy = value;
            }
        }

        // PRV
        private DateTime _createdDate;
        public virtual DateTime CreatedDate
        {
            get
            {
                return this._createdDate;
            }
            internal set
            {
                this._createdDate = value;
            }
        }

        // PRV
        private int _procInstId;
        public virtual int ProcInstId
        {
            get
            {
                return this._procInstId;
            }
            internal set
            {
                this._procInstId = value;
            }
        }

        // PRV
        private int _actInstDestId;
        public virtual int ActInstDestId
        {
            get
            {
                return this._actInstDestId;
            }
            internal set
            {
                this._actInstDestId = value;
            }
        }

        // PRV
        private string _fileName;
        public virtual string FileName
        {
            get
            {
                return this._fileName;
            }
            internal set
            {
                this._fileName = value;
            }
        }
        // PRV
        private int _fileSize;
        /// <summary>
        /// Held as Int32 but archived as Int64. Load casts the Int64 back to Int32.
        /// </summary>
        public virtual int FileSize
        {
            get
            {
                return this._fileSize;
            }
            internal set
            {
                this._fileSize = value;
            }
        }

        public virtual Stream GetFile()
        {
            // Fetches only when there is no stream and no earlier attempt. _loaded is set even
            // when GetAttachment returns null, so later calls return null without another lookup.
            // When a stream was passed to the constructor, this block is skipped and _loaded stays
            // false.
            if ((this._file == null) && (!this._loaded))
            {
                // The content comes from a second WorkflowAttachment returned by
                // EvlaRix.K2SQLNewInt.GetAttachment for this Id. Only that object's stream is
                // kept.
                WorkflowAttachment attach = EvlaRix.K2SQLNewInt.GetAttachment(this._id, true);
                if (attach != null)
                {
                    this._file = attach.GetFile();
                }
                this._loaded = true;
            }
            return this._file;
        }

        #endregion

        /// <summary>
        /// Used by WorkflowAttachments.Load, which then fills every archived field through Load.
        /// </summary>
        internal WorkflowAttachment()
        {
        }

        /// <summary>
        /// Create a new WorkflowAttachment object from the given paramaters.
        /// </summary>
        /// <param name="fileName">A name given to attachment file - names can be repeated for files in a collection.</param>
        /// <param name="file">A <see cref="Stream"/> that whose contents will be used as the attachment data.</param>
        /// <param name="fqn">FQN which the attachment refers to - This is typically a process name.</param>
        /// <param name="createdBy">User creating the attachment. This is typically the current user.</param>
        public WorkflowAttachment(string fileName, Stream file, string fqn, string createdBy)
            : base()
        {
            // FileSize is not computed from the stream here and stays 0, as do Id, ParentId,
            // ProcInstId and ActInstDestId, until internal code sets them.
            this._fileName = fileName;
            this._file = file;
            this._fqn = fqn;
            this._createdBy = createdBy;
        }

        #region IDisposable Members

        // PRV
        private void Dispose_()
        {
            dispose();
            GC.SuppressFinalize(this);
        }

        // PRV
        private void dispose()
        {
            // Releases references only. _file is set to null without closing or disposing the
            // stream.
            if (this._fqn != null)
                this._fqn = null;
            if (this._createdBy != null)
                this._createdBy = null;
            if (this._fileName != null)
                this._fileName = null;
            if (this._file != null)
                this._file = null;

            // Disconnects from remoting on both the disposing and the non-disposing path.
            RemotingServices.Disconnect(this);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Copies the whole stream into a byte array of length _file.Length and returns null when
        /// there is no stream. Reading starts at the beginning of the stream, and the stream is
        /// rewound again afterwards. The BinaryReader leaves _file open, so a second call, such as
        /// a later Save, still works.
        /// </summary>
        internal Byte[] ReadBytesFromStream()
        {
            Byte[] fileBytes = null;
            BinaryReader reader = null;
            if (this._file != null)
                try
                {
                    fileBytes = new Byte[this._file.Length];
                    this._file.Position = 0;
                    reader = new BinaryReader(this._file, System.Text.Encoding.UTF8, true);
                    // Reads exactly Length bytes, one ReadByte call at a time; a 10-byte stream
                    // fills a 10-element array. If the stream yields fewer bytes, ReadByte throws
                    // EndOfStreamException, and the reader is still disposed in the finally block.
                    for (int i = 0; i < this._file.Length; i++)
                        fileBytes[i] = reader.ReadByte();
                    this._file.Position = 0;
                    return fileBytes;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                }
            return null;
        }

        internal void SetSaved()
        {
            _serialized = true;
            _modified = false;
        }

        /// <summary>
        /// Writes Id, FQN, CreatedBy, CreatedDate, ProcInstId, ActInstDestId, FileName, then
        /// FileSize as Int64, followed by the content flags that Load reads in the same order.
        /// ParentId is not written.
        /// </summary>
        internal void Save(ArchiveX ar)
        {
            ar.AddInt32(this._id);
            ar.AddString(this._fqn);
            ar.AddString(this._createdBy);
            ar.AddDateTime(this._createdDate);
            ar.AddInt32(this._procInstId);
            ar.AddInt32(this._actInstDestId);
            ar.AddString(this._fileName);
            ar.AddInt64(this._fileSize);

            // Flag layout: not loaded writes a single false; loaded with no stream writes true
            // then false; loaded with a stream writes true, true and then the bytes. A stream
            // supplied through the constructor leaves _loaded false, so its bytes are not written
            // unless internal code sets _loaded.
            if (this._loaded)
            {
                ar.AddBool(true);
                if (this._file == null)
                {
                    ar.AddBool(false);
                }
                else
                {
                    ar.AddBool(true);
                    // ReadBytesFromStream leaves the stream at position 0 afterwards, whatever its
                    // position was before Save.
                    ar.AddByteArray(ReadBytesFromStream());
                }
            }
            else
                ar.AddBool(false);
        }

        /// <summary>
        /// Reads the fields back in the order Save wrote them. The two flags that follow decide
        /// whether content bytes come next.
        /// </summary>
        internal void Load(ArchiveX ar)
        {
            this._id = ar.GetInt32();
            this._fqn = ar.GetString();
            this._createdBy = ar.GetString();
            DateTime dtCreatedDate = ar.GetDateTime();
            _createdDate = dtCreatedDate;
            this._procInstId = ar.GetInt32();
            this._actInstDestId = ar.GetInt32();
            this._fileName = ar.GetString();
            // The cast keeps the low 32 bits, so a value that Save wrote from the Int32 field
            // comes back unchanged.
            this._fileSize = (Int32)ar.GetInt64();

            // First flag false: the content was never fetched, so GetFile will fetch it on demand.
            // True then false: _loaded is true with no stream, so GetFile returns null without a
            // lookup. Both true: the bytes become a new MemoryStream positioned at 0.
            if (ar.GetBool())
            {
                this._loaded = true;
                if (ar.GetBool())
                {
                    Byte[] fileBytes = ar.GetByteArray();
                    // A null array from GetByteArray leaves _file unchanged while _loaded is still
                    // true.
                    if (fileBytes != null)
                        this._file = new MemoryStream(fileBytes);
                }
            }
            else
                this._loaded = false;
        }
        #endregion

        #region IDisposable Members (Pattern Accessible Methods)

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0/*Disposing*/)
        {
            // Both branches clear the fields and disconnect from remoting. Only the true branch
            // also suppresses finalization, through Dispose_.
            if (A_0/*Disposing*/)
                Dispose_();
            else
                dispose();
        }

        #endregion
    }

    /// <summary>
    /// Represents a collection of workflow attachments.
    /// </summary>
    public class WorkflowAttachments : MarshalByRefObject, IEnumerable, IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Override the <see cref="GetEnumerator"/> method.
        /// </summary>
        /// <returns>A new <see cref="IEnumerator"/>-implementing object.</returns>
        public virtual IEnumerator GetEnumerator()
        {
            // Returns the list's own enumerator, so changing the list while enumerating makes
            // MoveNext throw InvalidOperationException.
            return m_Items.GetEnumerator();
        }

        /// <summary>
        /// Override the collection out-of-bounds check.
        /// The indexer expects an Int32 but allows you to specify
        /// which property you would to retrieve.
        /// </summary>
        public WorkflowAttachment this[int Index]
        {
            get
            {
                // Same walk as WorkflowComments: Index 0 returns after the first MoveNext and
                // Index k after k + 1 calls. Indexes outside 0 to Count - 1 throw.
                if (Index >= 0 && Index < m_Items.Count)
                {
                    IEnumerator myEnumerator = this.GetEnumerator();
                    if (myEnumerator.MoveNext() == false)
                    {
                        return null;
                    }
                    int nIndex = 0;
                    if (nIndex < Index)
                    {
                        while (nIndex < Index)
                        {
                            if (myEnumerator.MoveNext() == false)
                            {
                                return null;
                            }
                            nIndex++;
                        }
                    }
                    return (WorkflowAttachment)myEnumerator.Current;
                }
                throw new ArgumentOutOfRangeException("Index");
            }
        }

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                return m_Items.Count;
            }
        }


        /// <summary>
        /// Searches for the <see cref="WorkflowAttachment"/> with the specified id and returns a value indicating
        /// whether it was found or not.
        /// </summary>
        /// <param name="id">The id of the <see cref="WorkflowAttachment"/> to locate.</param>
        /// <returns><b>true</b> if the <see cref="WorkflowAttachment"/> was found, otherwise <b>false</b>.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Contains(int id)
        {
            // Linear scan by Id that returns true at the first match. The enumerator is disposed
            // in finally either way.
            bool bResult = false;
            IEnumerator items = GetEnumerator();
            try
            {
                while (items.MoveNext())
                {
                    if (((WorkflowAttachment)items.Current).Id == id)
                    {
                        bResult = true;
                        break;
                    }
                }
            }
            finally
            {
                IDisposable itemsDisposable = items as IDisposable;
                if (itemsDisposable != null)
                {
                    itemsDisposable.Dispose();
                }
            }
            return bResult;
        }

        public override object InitializeLifetimeService()
        {
            // No lease when K2Server.m_MakeUseOfLeases is false, so the collection stays reachable
            // until it is disconnected.
            return K2Server.m_MakeUseOfLeases ? base.InitializeLifetimeService() : null;
        }

        /// <summary>
        /// Adds a <see cref="WorkflowAttachment"/> to the collection.
        /// </summary>
        /// <param name="data">The <see cref="WorkflowAttachment"/> to add.</param>
        public void Add(WorkflowAttachment data)
        {
            // When bound to an instance, the item is copied into m_Pi.m_UnsavedAttachments through
            // AddInternal, so the same object ends up in both lists.
            m_Items.Add(data);

            if (m_Pi != null)
                m_Pi.m_UnsavedAttachments.AddInternal(data);
        }
        #endregion

        #region IDisposable Members

        // PRV
        private void Dispose_()
        {
            // Disposing path: DisposeInternal(true) disposes and removes the items, then
            // finalization is suppressed.
            DisposeInternal(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Garbage collector destructor that free up resources
        /// even if the client did not call Dispose()
        /// </summary>

        private void dispose()
        {
            // Non-disposing path: DisposeInternal(false) leaves the items alone and only
            // disconnects this collection from remoting.
            DisposeInternal(false);
        }

        #endregion

        #region Internal Fields

        /// <summary>
        /// Backing list. It becomes null only on the disposing path, after which Count, the indexer
        /// and GetEnumerator throw NullReferenceException.
        /// </summary>
        internal List<WorkflowAttachment> m_Items;
        /// <summary>
        /// Owning process instance, or null for a standalone collection, which makes Add fill only
        /// m_Items.
        /// </summary>
        ProcessInstance m_Pi;

        #endregion

        #region Constructor
        /// <summary>
        /// Instance-bound form: Add and Load also copy every attachment into the unsaved list of
        /// pi.
        /// </summary>
        internal WorkflowAttachments(ProcessInstance pi)
        {
            m_Pi = pi;
            m_Items = new List<WorkflowAttachment>();
        }

        #endregion

        /// <summary>
        /// Standalone form with m_Pi left null.
        /// </summary>
        internal WorkflowAttachments()
        {
            m_Items = new List<WorkflowAttachment>();
        }

        #region Internal methods

        internal void SetSaved()
        {
            // Marks every attachment as saved. An empty list skips creating an enumerator.
            if (m_Items.Count > 0)
            {
                IEnumerator attEnum = GetEnumerator();
                try
                {
                    while (attEnum.MoveNext())
                        ((WorkflowAttachment)attEnum.Current).SetSaved();
                }
                finally
                {
                    IDisposable attEnumDisposable = attEnum as IDisposable;
                    if (attEnumDisposable != null)
                        attEnumDisposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes items without disposing them, so their streams and fields stay intact for anyone
        /// still holding them.
        /// </summary>
        internal void Clear()
        {
            m_Items.Clear();
        }

        internal void Save(ArchiveX ar)
        {
            // Count first, then the records. Each attachment's own flags decide whether its bytes
            // follow, so records differ in length.
            ar.AddInt32(m_Items.Count);
            if (m_Items.Count > 0)
            {
                IEnumerator attEnum = GetEnumerator();
                try
                {
                    while (attEnum.MoveNext())
                        ((WorkflowAttachment)attEnum.Current).Save(ar);
                }
                finally
                {
                    IDisposable attEnumDisposable = attEnum as IDisposable;
                    if (attEnumDisposable != null)
                        attEnumDisposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Replaces the contents from an archive. Each existing attachment is disposed first, which
        /// drops its stream reference without closing the stream and disconnects it from remoting.
        /// </summary>
        internal void Load(ArchiveX ar)
        {
            int nCount, nLoop;

            if (m_Items != null)
            {
                IEnumerator items = GetEnumerator();
                while (items.MoveNext())
                {
                    IDisposable nDisposable = (IDisposable)items.Current;
                    if (nDisposable != null)
                        nDisposable.Dispose();
                }
                m_Items.Clear();
            }

            // A count of 0 or below leaves the collection empty. A count of 2 reads two attachment
            // records in order.
            nCount = ar.GetInt32();
            if (nCount > 0)
                for (nLoop = nCount; nLoop > 0; nLoop--)
                {
                    WorkflowAttachment item = new WorkflowAttachment();
                    item.Load(ar);
                    // Add is used, so in a collection bound to an instance each loaded attachment
                    // is also appended to m_Pi.m_UnsavedAttachments.
                    Add(item);
                }
        }

        internal void AddInternal(WorkflowAttachment data)
        {
            // Adds to this list only, with no forwarding. Add calls it on the instance's unsaved
            // list, so that list forwards nothing.
            m_Items.Add(data);
        }

        private void DisposeInternal(Boolean disposing)
        {
            // To avoid this following exception:
            //  System.Runtime.InteropServices.SEHException: External component has thrown an exception.
            //   at Microsoft.Win32.SafeHandles.SafeNativeMethodHandle.ReleaseHandle()
            //   at Microsoft.Win32.SafeHandles.SafeWaitHandle.ReleaseHandle()
            //   at System.Runtime.InteropServices.SafeHandle.InternalFinalize()
            //   at System.Runtime.InteropServices.SafeHandle.Finalize()
            //
            // How:
            // Ensure that we don't call Dispose if 'disposing'
            // is false. If we are the result of finalizer thread,
            // then there is no need to dispose our managed state.
            //
            // Normally our internal state should be finalized
            // very shourtly after our reference count has hit 0.
            // But in some world where the exit of main signals
            // finalization the only way that is taking place is
            // by using the finalizer thread, we run into trouble
            // because all threads were instructed to suspend.
            //
            // Avoid triggering unnecessary finalization from class.Finalize.

            if (disposing)
            {
                // Null entries are skipped. Afterwards m_Items is null, and the collection can no
                // longer be counted or enumerated.
                if (m_Items != null)
                {
                    IEnumerator e = m_Items.GetEnumerator();
                    while (e.MoveNext())
                    {
                        IDisposable c = (IDisposable)e.Current;
                        if (c != null)
                            c.Dispose();
                    }
                    m_Items.Clear();

                    IDisposable nDisposable1 = m_Items as IDisposable;
                    if (nDisposable1 != null)
                        nDisposable1.Dispose();
                    m_Items = null;
                }
            }

            // Runs for both values of disposing, so the non-disposing path still detaches the
            // collection from remoting.
            RemotingServices.Disconnect(this);
        }

        #endregion

        #region IDisposable Members (Pattern Accessible Methods)

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0/*Disposing*/)
        {
            // true reaches DisposeInternal(true) through Dispose_; false reaches
            // DisposeInternal(false) through dispose.
            if (A_0/*Disposing*/)
                Dispose_();
            else
                dispose();
        }

        #endregion
    }

    /// <summary>
    /// Bundles the working objects for one process instance: state, worklist, server list, audit
    /// trails, escalation and error logs, async item lists, IPC data and destination queues. The
    /// constructor creates most of them, and dispose releases each one and sets it to null, so the
    /// object cannot be used afterwards.
    /// </summary>
    internal class RuntimeData : IDisposable
    {
        public K2State m_State;
        public Worklist m_Worklist;
        public ServerList m_ServerList;
        public ProcAuditTrail m_ProcAuditTrail;
        public ActAuditTrail m_ActAuditTrail;
        public EscalationLog m_ActEscLog;
        public ProcessEscalationLog m_ProcEscLog;
        public EventEscalationLog m_EventEscLog;

        /// <summary>
        /// Untyped ArrayLists, so entries come back as object and need a cast when read.
        /// </summary>
        public ArrayList m_AsyncItems;
        public ArrayList m_RemoveAsyncItems;

        public ErrorLog m_ErrorLog;
        /// <summary>
        /// m_AuditUser, m_AuditLocation, m_StateItem, m_Sync, m_Version and m_LogBatchID are not
        /// set by the constructor, so they start null, false or 0.
        /// </summary>
        public string m_AuditUser;
        public string m_AuditLocation;

        public K2StateItem m_StateItem;

        public bool m_IsIPC;
        public IPC m_IPC;
        public IPCReturn m_IPCReturn;
        public int m_RemoveIPC;
        public IntList m_RemoveIPCEventInsts; //int
        public K2ProcInstDestQueues m_DestQueues;

        public int m_NewID;
        public int m_OpenItems;
        public int m_FieldID;
        public bool m_Sync;
        public bool m_bFinishDistrTrans;
        public int m_Version;
        public int m_LogBatchID;

        public bool m_SignalAsync;

        public RuntimeData(ProcessInstance pi)
        {
            // K2State and both audit trails receive pi. The other objects are created without a
            // link to the instance.
            m_State = new K2State(pi);
            m_Worklist = new Worklist();
            m_ServerList = new ServerList();
            m_ProcAuditTrail = new ProcAuditTrail(pi);
            m_ActAuditTrail = new ActAuditTrail(pi);
            m_ActEscLog = new EscalationLog();
            m_ProcEscLog = new ProcessEscalationLog();
            m_EventEscLog = new EventEscalationLog();

            m_AsyncItems = new ArrayList();
            m_RemoveAsyncItems = new ArrayList();

            m_ErrorLog = new ErrorLog();

            // IPC starts off: m_IsIPC is false with no IPC or IPCReturn object, while
            // m_RemoveIPCEventInsts starts as an empty IntList.
            m_IsIPC = false;
            m_IPC = null;
            m_IPCReturn = null;
            m_RemoveIPC = 0;
            m_RemoveIPCEventInsts = new IntList();
            m_DestQueues = new K2ProcInstDestQueues();

            // m_NewID starts at 1, while m_OpenItems and m_FieldID start at 0.
            m_NewID = 1;
            m_OpenItems = 0;
            m_FieldID = 0;
            m_bFinishDistrTrans = false;

            m_SignalAsync = false;
        }

        // PRV
        private void Dispose_()
        {
            dispose();
            GC.SuppressFinalize(this);
        }

        // PRV
        private void dispose()
        {
            // Members whose types expose Dispose are called directly. m_ServerList, the three
            // escalation logs, m_ErrorLog and m_DestQueues are cast to IDisposable and disposed
            // only if the cast succeeds. Every field is set to null after release, so a second
            // call skips them all.
            if (m_State != null)
            {
                m_State.Dispose();
                m_State = null;
            }
            if (m_Worklist != null)
            {
                m_Worklist.Dispose();
                m_Worklist = null;
            }
            if (this.m_ServerList != null)
            {
                IDisposable serverListDisposable = m_ServerList as IDisposable;
                if (serverListDisposable != null)
                {
                    serverListDisposable.Dispose();
                }
                m_ServerList = null;
            }
            if (m_ProcAuditTrail != null)
            {
                m_ProcAuditTrail.Dispose();
                m_ProcAuditTrail = null;
            }
            if (m_ActAuditTrail != null)
            {
                m_ActAuditTrail.Dispose();
                m_ActAuditTrail = null;
            }
            if (this.m_ActEscLog != null)
            {
                IDisposable actEscLogDisposable = m_ActEscLog as IDisposable;
                if (actEscLogDisposable != null)
                {
                    actEscLogDisposable.Dispose();
                }
                m_ActEscLog = null;
            }
            if (this.m_ProcEscLog != null)
            {
                IDisposable procEscLogDisposable = m_ProcEscLog as IDisposable;
                if (procEscLogDisposable != null)
                {
                    procEscLogDisposable.Dispose();
                }
                m_ProcEscLog = null;
            }
            if (this.m_EventEscLog != null)
            {
                IDisposable eventEscLogDisposable = m_EventEscLog as IDisposable;
                if (eventEscLogDisposable != null)
                {
                    eventEscLogDisposable.Dispose();
                }
                m_EventEscLog = null;
            }
            // ArrayLists are cleared and dropped. Their entries are not disposed.
            if (m_AsyncItems != null)
            {
                m_AsyncItems.Clear();
                m_AsyncItems = null;
            }
            if (m_RemoveAsyncItems != null)
            {
                m_RemoveAsyncItems.Clear();
                m_RemoveAsyncItems = null;
            }
            if (this.m_ErrorLog != null)
            {
                IDisposable errorLogDisposable = m_ErrorLog as IDisposable;
                if (errorLogDisposable != null)
                {
                    errorLogDisposable.Dispose();
                }
                m_ErrorLog = null;
            }
            // m_StateItem is only dropped, not disposed.
            if (m_StateItem != null) m_StateItem = null;
            if (m_IPC != null)
            {
                m_IPC.Dispose();
                m_IPC = null;
            }
            if (m_IPCReturn != null)
            {
                m_IPCReturn.Dispose();
                m_IPCReturn = null;
            }
            // The IntList is cleared and dropped rather than disposed.
            if (m_RemoveIPCEventInsts != null)
            {
                m_RemoveIPCEventInsts.Clear();
                m_RemoveIPCEventInsts = null;
            }
            if (this.m_DestQueues != null)
            {
                IDisposable destQueuesDisposable = m_DestQueues as IDisposable;
                if (destQueuesDisposable != null)
                {
                    destQueuesDisposable.Dispose();
                }
                m_DestQueues = null;
            }
        }

        #region IDisposable Members (Pattern Accessible Methods)

        /// <summary>
        /// Public entry point: Dispose(true) releases every member, then finalization is
        /// suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0/*Disposing*/)
        {
            // Both branches run the same release steps through dispose; only true also suppresses
            // finalization, through Dispose_.
            if (A_0/*Disposing*/)
                Dispose_();
            else
                dispose();
        }

        #endregion
    }
}
