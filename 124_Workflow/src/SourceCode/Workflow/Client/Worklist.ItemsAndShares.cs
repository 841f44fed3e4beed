namespace SourceCode.Workflow.Client
{
/// <summary>
/// Worklist class
/// </summary>
    using System;
    using System.Collections;

    /// <summary>
    /// Implementation of a Worklist. Is a collection of worklist items.
    /// </summary>
    public class Worklist : System.Collections.IEnumerable
    {
        internal IInternalConnection m_Connection;
        internal ArrayList m_Items;
        internal string m_Platform;
        internal string m_ManagedUser;
        internal int m_TotalCount;
        internal WorklistCriteria m_WorklistCriteria;

        /// <summary>
        /// Gets an enumerator to the list
        /// </summary>
        /// <returns>System.Collections.IEnumerator.</returns>
        public virtual System.Collections.IEnumerator GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        /// <summary>
        /// Returns the index from the list
        /// </summary>
        /// <param name="index">The number of the index to return.</param>
        /// <returns>WorklistItem.</returns>
        public WorklistItem this[int index]
        {
            get
            {
                return (WorklistItem)m_Items[index];
            }
        }

        /// <summary>
        /// Gets the Count.
        /// </summary>
        /// <value>The Count.</value>
        public int Count
        {
            get
            {
                return m_Items.Count;
            }
        }

        /// <summary>
        /// Gets the Total count
        /// </summary>
        /// <value>The total count.</value>
        public int TotalCount
        {
            get
            {
                return m_TotalCount;
            }
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public void Refresh()
        {
            // The last open decides which request is repeated. A list that has never been opened
            // issues the unfiltered request.
            WorklistCriteria wc = m_WorklistCriteria;

            if (wc != null)
                Open(wc);
            else
                Open();
        }

        /// <summary>
        /// Clears the items.
        /// </summary>
        public void Clear()
        {
            m_Items.Clear();
        }

        /// <summary>
        /// The platform and managed user given here are passed to every item created when the list
        /// is loaded.
        /// </summary>
        internal Worklist(IInternalConnection con, string platform, string manageduser)
        {
            m_Connection = con;
            m_Items = new ArrayList();
            m_Platform = platform;
            m_ManagedUser = manageduser;
            m_TotalCount = 0;
            m_WorklistCriteria = null;
        }

        internal Worklist(IInternalConnection con)
        {
            m_Connection = con;
            m_Items = new ArrayList();
            m_Platform = String.Empty;
            m_ManagedUser = String.Empty;
            m_TotalCount = 0;
            m_WorklistCriteria = null;
        }

        internal Worklist()
        {

            m_Connection = null;
            m_Items = new ArrayList();
            m_Platform = String.Empty;
            m_ManagedUser = String.Empty;
            m_TotalCount = 0;
            m_WorklistCriteria = null;
        }

        internal void SaveOld(Runtime.ArchiveX ar)
        {
            int iCount;
            int i;
            WorklistItem item;
            // Remembers where the item count was written so it can be rewritten once null entries
            // have been skipped and the final count is known.
            int iSaveTotalPos = ar.Position;

            iCount = m_Items.Count;
            ar.AddInt32(iCount);
            if (iCount > 0)
            {
                i = 0;
                while (i < iCount)
                {
                    item = m_Items[i] as WorklistItem;
                    if (item != null)
                    {
                        item.SaveOld(ar);
                    }
                    else
                    {
                        // A null entry writes nothing, so the count goes down by one. The header
                        // written above is then patched so a reader does not expect an item that
                        // is absent.
                        --iCount;
                    }
                    ++i;
                }
                if (iCount < m_Items.Count)
                    ar.SetInt32(iSaveTotalPos, iCount);
            }
            // The total count is written only for archive version 4 and above. LoadOld reads it
            // under the same test, so the two methods must stay in step.
            if (ar.Version >= 4)
                ar.AddInt32(m_TotalCount);
        }

        internal void LoadOld(Runtime.ArchiveX ar)
        {
            int iCount;
            int i;
            WorklistItem item;

            m_Items.Clear();
            iCount = ar.GetInt32();
            // With a count of zero or less, the list stays empty. The do/while body would
            // otherwise run once even for a zero count.
            if (iCount > 0)
            {
                i = iCount;
                do
                {
                    item = new WorklistItem(m_Connection, m_ManagedUser, m_Platform);
                    item.LoadOld(ar, true);
                    m_Items.Add(item);
                    --i;
                }
                while (i > 0);
            }
            if (ar.Version >= 4)
                m_TotalCount = ar.GetInt32();
        }

        internal void SaveServer(Runtime.ArchiveX ar)
        {
            int iMaxTime, iCount;
            int iTotalTime;
            int i, iCopy, iBufCheck;
            WorklistItem item;
            int l, m;
            int iSaveTotalPos = ar.Position;

            iCount = m_Items.Count;
            ar.AddInt32(iCount);
            iTotalTime = 0;
            // The first buffer pre-check happens at item 5. Each later check comes at the next
            // index divisible by a doubled interval (5, 10, 20, 40, ...), so the buffer is grown
            // less often as the list gets longer.
            iBufCheck = 5;
            if (iCount > 0)
            {
                i = 0;
                while (i < iCount)
                {
                    item = m_Items[i] as WorklistItem;
                    if (item != null)
                    {
                        // No estimate exists until one item has written some bytes. Until then no
                        // buffer check is made and the item is written straight away.
                        if (iTotalTime > 0)
                        {
                            if (i % iBufCheck == 0)
                            {
                                // The buffer is reserved for the smaller of the interval and the
                                // items still to write. Example: with 12 items, a check at index
                                // 10 with interval 10 reserves 2 × the average size.
                                l = iCount - i;
                                m = iBufCheck;
                                if (l < iBufCheck)
                                    m = l;
                                if (m != 0)
                                    ar.CheckBuf(m * iTotalTime);
                                iBufCheck *= 2;
                            }
                        }
                        else
                        {
                            // This keeps iTotalTime at 0 and does not change it.
                            iTotalTime = Math.Max(iTotalTime, 0);
                        }
                        l = ar.Position;
                        item.SaveServer(ar);
                        m = ar.Position - l;
                        if (m != 0)
                        {
                            // This is a weighted running average of bytes per item, with the
                            // newest item counting 80%. Example: an average of 100 followed by an
                            // item of 200 bytes gives (int)(160 + 20) = 180.
                            if (iTotalTime > 0)
                                iTotalTime = (int)(m * 0.8 + iTotalTime * 0.2);
                            else
                                iTotalTime = m;
                        }
                    }
                    else
                    {
                        --iCount;
                    }
                    ++i;
                }
                // This is the same header patch as in SaveOld, used when null entries were
                // skipped.
                if (iCount < m_Items.Count)
                    ar.SetInt32(iSaveTotalPos, iCount);
            }
            // Unlike SaveOld, the server layout always carries the total count, whatever the
            // archive version.
            ar.AddInt32(m_TotalCount);
        }

        internal void LoadServer(Runtime.ArchiveX ar)
        {
            int iCount;
            int i;
            WorklistItem item;

            m_Items.Clear();
            iCount = ar.GetInt32();
            // With a count of zero or less, nothing is read before the total count.
            if (iCount > 0)
            {
                i = iCount;
                do
                {
                    item = new WorklistItem(m_Connection, m_ManagedUser, m_Platform);
                    item.LoadServer(ar);
                    m_Items.Add(item);
                    --i;
                }
                while (i > 0);
            }
            // The total count always follows the items here. It can differ from Count, which holds
            // only the items actually received.
            m_TotalCount = ar.GetInt32();
        }

        internal bool Contains(string serial)
        {
            int i;
            WorklistItem item;

            i = 0;
            while (i < m_Items.Count)
            {
                item = (WorklistItem)m_Items[i];
                // This is an ordinal string comparison. Null entries are skipped rather than
                // dereferenced.
                if (item != null && item.m_SerialNumber == serial) return true;
                ++i;
            }
            return false;
        }

        internal void Add(WorklistItem data)
        {
            m_Items.Add(data);
        }

        internal void Remove(int wid)
        {
            int i;
            WorklistItem item;

            i = 0;
            while (i < m_Items.Count)
            {
                item = (WorklistItem)m_Items[i];
                // Only the first item with a matching ID is removed. Any duplicates stay in the
                // list.
                if (item != null && item.m_ID == wid)
                {
                    m_Items.RemoveAt(i);
                    break;
                }
                ++i;
            }
        }

        internal void RemoveIndex(int index)
        {
            m_Items.RemoveAt(index);
        }

        internal void Open(WorklistCriteria wc)
        {
            // The criteria are stored before the call so that Refresh repeats this filtered open.
            m_WorklistCriteria = wc;
            using (var ar = new Runtime.ArchiveX())
            {
                ar.AddVersion(m_Connection.Version);
                ar.AddString("OpenWorklist2");
                // The criteria are written in place of the platform and managed-user strings that
                // the unfiltered request sends.
                wc.Save(ar);
                ar.Update();
                LoadServer(m_Connection.CallFunction(ar));
            }
        }

        internal void Open()
        {
            // Clearing the criteria makes Refresh fall back to the unfiltered open.
            m_WorklistCriteria = null;
            using (var ar = new Runtime.ArchiveX())
            {
                ar.AddVersion(m_Connection.Version);
                ar.AddString("OpenWorklist");
                ar.AddString(m_Platform);
                ar.AddString(m_ManagedUser);
                ar.Update();
                LoadServer(m_Connection.CallFunction(ar));
            }
        }
    }

    /// <summary>
    /// ServerItem class
    /// </summary>

    /// <summary>
    /// Implementation of a Worklist item. Used internally only.
    /// </summary>
    public class ServerItem
    {
        internal IInternalConnection m_Connection;
        internal int m_ID;
        internal ProcessInstance m_ProcInst;
        internal ActivityInstanceDestination m_ActInstDest;
        internal EventInstance m_EventInst;
        internal string m_SerialNumber;

        /// <summary>
        /// Gets the process instance.
        /// </summary>
        /// <value>The process instance.</value>
        public ProcessInstance ProcessInstance
        {
            get
            {
                return m_ProcInst;
            }
        }

        /// <summary>
        /// Gets the activity instance destination.
        /// </summary>
        /// <value>The activity instance destination.</value>
        public ActivityInstanceDestination ActivityInstanceDestination
        {
            get
            {
                return m_ActInstDest;
            }
        }

        /// <summary>
        /// Gets the event instance.
        /// </summary>
        /// <value>The event instance.</value>
        public EventInstance EventInstance
        {
            get
            {
                return m_EventInst;
            }
        }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber
        {
            get
            {
                return m_SerialNumber;
            }
        }

        /// <summary>
        /// Finishes the work list item by calling SocketClient.CallFunction("FinishServerItem") and passing back this worklist item.
        /// </summary>
        /// <param name="Sync">Sync parameter.</param>
        public void Finish(bool Sync)
        {
            using (var ar = new Runtime.ArchiveX())
            {
                ar.AddVersion(m_Connection.Version);
                ar.AddString("FinishServerItem");
                SaveClient(ar);
                ar.AddBool(Sync);
                // A final true marks this as a finish. Update sends the same request with false,
                // so that flag is the only difference between the two calls.
                ar.AddBool(true);
                ar.Update();
                m_Connection.CallFunction(ar);
            }
        }

        /// <summary>
        /// Finishes this instance.
        /// </summary>
        public void Finish()
        {
            Finish(false);
        }

        /// <summary>
        /// Updates the work list item by calling SocketClient.CallFunction("FinishServerItem") and passing back this worklist item.
        /// </summary>
        /// <param name="Sync">Sync parameter.</param>
        public void Update(bool Sync)
        {
            using (var ar = new Runtime.ArchiveX())
            {
                ar.AddVersion(m_Connection.Version);
                ar.AddString("FinishServerItem");
                SaveClient(ar);
                ar.AddBool(Sync);
                // False tells the server to save the item's changes without finishing it.
                ar.AddBool(false);
                ar.Update();
                m_Connection.CallFunction(ar);
            }
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Update()
        {
            Update(false);
        }

        internal ServerItem(IInternalConnection con)
        {
            m_Connection = con;
            m_ID = 0;
            // The destination is built on the same process instance that this item exposes, so the
            // two share one object.
            ProcessInstance pi = new ProcessInstance(con);
            m_ProcInst = pi;
            m_ActInstDest = new ActivityInstanceDestination(pi);
            m_EventInst = new EventInstance();
            m_SerialNumber = String.Empty;
        }

        internal void SaveOld(Runtime.ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddString(m_SerialNumber);
            m_ProcInst.SaveOld(ar);
            m_ActInstDest.SaveOld(ar);
            m_EventInst.SaveOld(ar);
        }

        internal void LoadOld(Runtime.ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            m_SerialNumber = ar.GetString();
            m_ProcInst.LoadOld(ar);
            m_ActInstDest.LoadOld(ar);
            m_EventInst.LoadOld(ar);
        }

        internal void SaveClient(Runtime.ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddString(m_SerialNumber);
            m_ProcInst.SaveClient(ar);
            m_ActInstDest.SaveClient(ar);
            // The client layout sends only the event's ID, priority and expected duration, not the
            // whole event. LoadClient reads the same three values in the same order.
            ar.AddInt32(m_EventInst.m_ID);
            ar.AddInt32(m_EventInst.m_Priority);
            ar.AddInt32(m_EventInst.m_ExpectedDuration);
        }

        internal void LoadClient(Runtime.ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            m_SerialNumber = ar.GetString();
            m_ProcInst.LoadClient(ar);
            m_ActInstDest.LoadClient(ar);
            m_EventInst.m_ID = ar.GetInt32();
            m_EventInst.m_Priority = ar.GetInt32();
            m_EventInst.m_ExpectedDuration = ar.GetInt32();
        }

        internal void SaveServer(Runtime.ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddString(m_SerialNumber);
            m_ProcInst.SaveServer(ar);
            m_ActInstDest.SaveServer(ar);
            m_EventInst.SaveServer(ar);
        }

        internal void LoadServer(Runtime.ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            m_SerialNumber = ar.GetString();
            m_ProcInst.LoadServer(ar);
            m_ActInstDest.LoadServer(ar);
            m_EventInst.LoadServer(ar);
        }
    }

    /// <summary>
    /// ConnectionSetup class
    /// </summary>
    /// <summary>
    /// This calss is used to specify the connection details when using the ClientConnection object.
    /// </summary>
    public partial class ConnectionSetup
    {
        /// <summary>
        /// This captures a Password= value up to the next known key or the end of the string. The
        /// lazy match lets a password contain the delimiter. Matching ignores case.
        /// </summary>
        internal static System.Text.RegularExpressions.Regex connectionStringExpression = new System.Text.RegularExpressions.Regex(@"(?<PasswordToken>(\bPassword\b=).*?(?=(\bAuthData\b=)|(\bIntegrated\b=)|(\bIsPrimaryLogin\b=)|(\bAuthenticate\b=)|(\bSecurityLabelName\b=)|(\bUserID\b=)|(\bWindowsDomain\b=)|(\bHost\b=)|(\bPort\b=)|(\bEncryptedPassword\b=)|(\bCachePassword\b=)|(\bKeepAlive\b=)|(\bDomain\b=)|(\bExternal\b=)|(\bWindows\b=)|(\bAuthentication\b=)|(\bUser\b=)|(\bLocal\b=)|(\bIPVersion\b=)|(\bTimeOut\b=)|(\bNetworkType\b=)|(\bNetworkAssembly\b=)|(\bOriginalConStr\b=)|(\bConnectionString\b=)|(\bSecurityPackage\b=)|(\bAnonymous\b=)|(\bOriginator\b=)|$))", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        private string m_Delimiter;
        private System.Collections.Specialized.StringDictionary m_Params;

        /// <summary>
        /// Initialises a new instance of the <see cref="ConnectionSetup"/> class.
        /// </summary>
        public ConnectionSetup()
        {
            m_Params = new System.Collections.Specialized.StringDictionary();
            m_Delimiter = ";";

            // The defaults select this assembly's socket client and integrated authentication
            // until a parsed connection string changes them.
            m_Params[ParamKeys.NetworkAssembly] = System.Reflection.Assembly.GetExecutingAssembly().FullName;
            m_Params[ParamKeys.NetworkType] = "SourceCode.Workflow.Client" + ".SocketClient";
            m_Params[ParamKeys.Integrated] = "TRUE";
        }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        public string ConnectionString
        {
            get
            {
                // The string is built once and then cached in the parameter dictionary. Later
                // changes to other parameters do not show up until the setter runs again.
                if (!m_Params.ContainsKey(ParamKeys.ConnectionString))
                {
                    m_Params[ParamKeys.ConnectionString] = BuildConnectionString();
                }
                return m_Params[ParamKeys.ConnectionString];
            }

            set
            {
                ParseConnectionString(value);
                // After parsing, the stored string is rebuilt in normalised form, so the getter
                // may return a string that differs from the value that was set.
                m_Params[ParamKeys.ConnectionString] = BuildConnectionString();
            }
        }

        /// <summary>
        /// Gets the connection parameters.
        /// </summary>
        /// <value>The connection parameters.</value>
        public System.Collections.Specialized.StringDictionary ConnectionParameters
        {
            get { return m_Params; }
        }

        private bool UseOldConnection(string connectionString)
        {
            // This applies only to strings longer than two characters that do not start with '['.
            // Both bracket tests must fail before the old format is tried. A string of two
            // characters or fewer always returns false.
            if (connectionString.Length > 2)
                if (connectionString[0] != '[' && connectionString[2] != ']')
                {
                    if (string.Compare(connectionString, ParamKeys.Anonymous, true) == 0)
                    {
                        m_Params[ParamKeys.Anonymous] = "TRUE";
                        return true;
                    }
                    if (string.Compare(connectionString, ParamKeys.Originator, true) == 0)
                    {
                        m_Params[ParamKeys.Originator] = "TRUE";
                        return true;
                    }

                    // In the old form "domain,user,password", every part after the second comma is
                    // joined back into the password. Example: "D,U,a,b" gives the password "a,b".
                    string[] arr = connectionString.Split(new char[] { ',' });
                    if (arr.Length >= 3)
                    {
                        System.Text.StringBuilder password = new System.Text.StringBuilder();
                        for (int i = 2; i < arr.Length; i++)
                        {
                            if (i > 2) password.Append(",");
                            password.Append(arr[i]);
                        }
                        m_Params[ParamKeys.WindowsDomain] = arr[0].Trim();
                        m_Params[ParamKeys.UserID] = arr[1].Trim();
                        m_Params[ParamKeys.Password] = password.ToString();
                        m_Params[ParamKeys.Integrated] = "TRUE";
                        return true;
                    }
                }
            return false;
        }

        private string BuildConnectionString()
        {
            string[] _Keys = new string[] { "userid", "password", "windowsdomain", "securitylabelname", "authdata", "integrated", "isprimarylogin", "authenticate", "host", "port", "encryptedpassword", "timeout" };
            // The string opens with the delimiter in brackets, for example "[;]". UseOldConnection
            // looks at characters 0 and 2 to tell this form from the old one.
            System.Text.StringBuilder connectionString = new System.Text.StringBuilder("[" + m_Delimiter + "]");
            foreach (string key in m_Params.Keys)
            {
                // Only whitelisted keys are written out. Keys are compared in lower case, because
                // StringDictionary stores its keys in lower case. Network and other settings are
                // left out of the built string.
                if (Array.IndexOf(_Keys, key.ToLower()) >= 0)
                {
                    connectionString.Append(m_Delimiter).Append(key).Append("=").Append(m_Params[key]);
                }
            }

            return connectionString.ToString();
        }

        /// <summary>
        /// Useful class to hold all of the key names for the connection string elements.
        /// </summary>
        public class ParamKeys
        {
            /// <summary>
            /// The user ID key string
            /// </summary>
            public static string UserID = "USERID";

            /// <summary>
            /// The password key string
            /// </summary>
            public static string Password = "PASSWORD";

            /// <summary>
            /// The windows domain key string
            /// </summary>
            public static string WindowsDomain = "WINDOWSDOMAIN";

            /// <summary>
            /// The security label name key string
            /// </summary>
            public static string SecurityLabelName = "SECURITYLABELNAME";

            /// <summary>
            /// The auth data key string.
            /// </summary>
            public static string AuthData = "AUTHDATA";

            /// <summary>
            /// The integrated key string.
            /// </summary>
            public static string Integrated = "INTEGRATED";

            /// <summary>
            /// The is primary login key string.
            /// </summary>
            public static string IsPrimaryLogin = "ISPRIMARYLOGIN";

            /// <summary>
            /// The authenticate key string.
            /// </summary>
            public static string Authenticate = "AUTHENTICATE";

            /// <summary>
            /// The host key string.
            /// </summary>
            public static string Host = "HOST";

            /// <summary>
            /// The port key string.
            /// </summary>
            public static string Port = "PORT";

            /// <summary>
            /// The encrypted password key string
            /// </summary>
            public static string EncryptedPassword = "ENCRYPTEDPASSWORD";

            /// <summary>
            /// The anonymous key string
            /// </summary>
            public static string Anonymous = "ANONYMOUS";

			/// <summary>
			/// The originator key string
			/// </summary>
			public static string Originator = "ORIGINATOR";

            /// <summary>
            /// The security package key string
            /// </summary>
            public static string SecurityPackage = "SECURITYPACKAGE";

            /// <summary>
            /// The connection string key string
            /// </summary>
            public static string ConnectionString = "CONNECTIONSTRING";

            /// <summary>
            /// The original conn string key string for Kerberos Passthrough
            /// </summary>
            public static string OriginalConStr = "ORIGINALCONSTR";

            /// <summary>
            /// The network assembly key string
            /// </summary>
            public static string NetworkAssembly = "NETWORKASSEMBLY";

            /// <summary>
            /// The network type key string
            /// </summary>
            public static string NetworkType = "NETWORKTYPE";

            /// <summary>
            /// The connection timeout key string
            /// </summary>
            public static string TimeOut = "TIMEOUT";

            /// <summary>
            /// The IP version key string
            /// </summary>
            public static string IPVersion = "IPVERSION";

            /// <summary>
            /// The ocal key string
            /// </summary>
            public static string Local = "LOCAL";

            /// <summary>
            /// The old connection key string
            /// </summary>
            public static string OldAuthKey = "AUTHENTICATION";

            /// <summary>
            /// The old connection win key string
            /// </summary>
            public static string OldAuthWin = "WINDOWS";

            /// <summary>
            /// The old connection ext key string
            /// </summary>
            public static string OldAuthExt = "EXTERNAL";

            /// <summary>
            /// The old connection domain key string
            /// </summary>
            public static string OldDomain = "DOMAIN";

            /// <summary>
            /// The old connection user key string
            /// </summary>
            public static string OldUser = "USER";
        }
    }

    /// <summary>
    /// WorkTypeException Clas
    /// </summary>

    /// <summary>
    /// Implementation of a worklist exception
    /// </summary>
    public class WorkTypeException
    {
        internal ValueType m_ID;
        internal string m_Name;
        internal WorklistCriteria m_Criteria;
        internal Destinations m_Destinations;

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public ValueType ID
        {
            get
            {
                return m_ID;
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return m_Name;
            }

            set
            {
                m_Name = value;
            }
        }

        /// <summary>
        /// Gets or sets the worklist criteria.
        /// </summary>
        /// <value>The worklist criteria.</value>
        public WorklistCriteria WorklistCriteria
        {
            get
            {
                return m_Criteria;
            }

            set
            {
                m_Criteria = value;
            }
        }

        /// <summary>
        /// Gets or sets the destinations.
        /// </summary>
        /// <value>The destinations.</value>
        public Destinations Destinations
        {
            get
            {
                return m_Destinations;
            }

            set
            {
                m_Destinations = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkTypeException"/> class.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="Criteria">The worklist criteria.</param>
        /// <param name="destinations">The destinations.</param>
        public WorkTypeException(string Name, WorklistCriteria Criteria, Destinations destinations)
        {
            Destinations workTypeExceptionDestinations = new Destinations();

            m_ID = 0;
            m_Name = Name;
            m_Criteria = Criteria;
            m_Destinations = destinations;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkTypeException"/> class.
        /// </summary>
        /// <param name="Name">The name.</param>
        public WorkTypeException(string Name)
        {
            m_Destinations = new Destinations();

            m_ID = 0;
            m_Name = Name;
            m_Criteria = new WorklistCriteria();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkTypeException"/> class.
        /// </summary>
        public WorkTypeException()
        {
            m_Destinations = new Destinations();

            m_ID = 0;
            m_Name = "";
            m_Criteria = new WorklistCriteria();
        }

        /// <summary>
        /// Loads the specified ar.
        /// </summary>
        /// <param name="ar">The archive object.</param>
        internal void Load(Runtime.ArchiveX ar)
        {
            m_Destinations = new Destinations();

            m_ID = ar.GetInt32();
            m_Name = ar.GetString();
            // The criteria object is loaded in place, so it must be non-null. The default
            // constructor provides one, and Load refreshes only the destinations.
            m_Criteria.Load(ar);
            m_Destinations.Load(ar);
        }

        /// <summary>
        /// Saves the specified ar.
        /// </summary>
        /// <param name="ar">The archive object.</param>
        internal void Save(Runtime.ArchiveX ar)
        {
            ar.AddInt32((int)m_ID);
            ar.AddString(m_Name);
            m_Criteria.Save(ar);
            m_Destinations.Save(ar);
            ar.Update();
        }
    }

    /// <summary>
    /// WorkTypeExceptions class
    /// </summary>

    /// <summary>
    /// Implementation of a collection of worklist exceptions
    /// </summary>
    public class WorkTypeExceptions : System.Collections.IEnumerable
    {
        internal SortedList m_Items;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkTypeExceptions"/> class.
        /// </summary>
        public WorkTypeExceptions()
        {
            m_Items = new SortedList();
        }

        /// <summary>
        /// Gets an enumerator to the collection
        /// </summary>
        /// <returns>System.Collections.IEnumerator.</returns>
        public virtual System.Collections.IEnumerator GetEnumerator()
        {
            return new FieldEnumerator(m_Items.GetEnumerator());
        }

        /// <summary>
        /// Returns the WorkTypeException with the specified name from the collection
        /// </summary>
        /// <param name="Index">The name of the WorkTypeException object to retrieve.</param>
        /// <returns>WorkTypeException.</returns>
        public WorkTypeException this[string Index]
        {
            get
            {
                WorkTypeException local = this.GetItem(Index);
                if (local == null)
                {
                    throw new Exception("WorkTypeException " + Index + " not found");
                }
                return local;
            }
        }

        /// <summary>
        /// Returns the WorkTypeException with the specified index from the collection
        /// </summary>
        /// <param name="Index">The 0 based index in the collection to retrieve.</param>
        /// <returns>WorkTypeException.</returns>
        public WorkTypeException this[int Index]
        {
            get
            {
                if ((Index >= 0) && (Index < this.m_Items.Count))
                {
                    // Index lookup walks the sorted list from the start, so it costs O(n). The
                    // order follows the sorted names, not the order of insertion.
                    IEnumerator enumerator = this.GetEnumerator();
                    enumerator.MoveNext();
                    for (int i = 0; i < Index; i++)
                    {
                        enumerator.MoveNext();
                    }
                    return (WorkTypeException)enumerator.Current;
                }
                throw new Exception("Index out of range");
            }
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                return m_Items.Count;
            }
        }

        /// <summary>
        /// Returns the WorkTypeException with the specified name from the collection
        /// </summary>
        /// <param name="Index">The name of the WorkTypeException object to retrieve.</param>
        /// <returns>WorkTypeException.</returns>
        public WorkTypeException GetItem(string Index)
        {
            // Looks up the name as given, then the upper-cased name.
            return (WorkTypeException) (this.m_Items[Index] ?? this.m_Items[Index.ToUpper()]);
        }

        /// <summary>
        /// Adds the specified WorkTypeException to the collection
        /// </summary>
        /// <param name="workTypeException">The work type exception.</param>
        public void Add(WorkTypeException workTypeException)
        {
            // SortedList.Add throws on a duplicate or null name.
            this.m_Items.Add(workTypeException.m_Name, workTypeException);
        }

        /// <summary>
        /// Removes the specified WorkTypeException from the collection.
        /// </summary>
        /// <param name="Index">The 0 based index in the collection to remove.</param>
        public void Remove(int Index)
        {
            if ((Index >= 0) && (Index < this.m_Items.Count))
            {
                // Removal by position follows the sorted order, the same order used by the integer
                // indexer.
                m_Items.RemoveAt(Index);
            }
            else
            {
                throw new Exception("Index out of range");
            }
        }

        /// <summary>
        /// Loads the specified ar.
        /// </summary>
        /// <param name="ar">The archive object.</param>
        internal void Load(Runtime.ArchiveX ar)
        {
            WorkTypeException workTypeException;
            int i;

            // Load adds to the existing items without clearing them. A name that is already
            // present throws.
            int wtCount = ar.GetInt32();
            if (wtCount > 0)
            {
                i = wtCount;
                do
                {
                    workTypeException = new WorkTypeException();
                    workTypeException.Load(ar);
                    m_Items.Add(workTypeException.Name, workTypeException);
                    --i;
                }
                while (i > 0);
            }
        }

        /// <summary>
        /// Saves the specified ar.
        /// </summary>
        /// <param name="ar">The archive object.</param>
        internal void Save(Runtime.ArchiveX ar)
        {
            IEnumerator enumerator;

            // The count is written first, then each exception in sorted-name order. Load expects
            // this same layout.
            ar.AddInt32(m_Items.Count);

            enumerator = GetEnumerator();
            if (enumerator.MoveNext())
            {
                do
                {
                    ((WorkTypeException)enumerator.Current).Save(ar);
                }
                while (enumerator.MoveNext());
            }
            ar.Update();
        }
    }

    /// <summary>
    /// WorkType class
    /// </summary>

    /// <summary>
    /// Implementation of a worklist type.
    /// </summary>
    public class WorkType
    {
        internal ValueType m_ID;
        internal string m_Name;
        internal WorklistCriteria m_Criteria;
        internal Destinations m_Destinations;
        internal WorkTypeExceptions m_WorkTypeExceptions;

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public ValueType ID
        {
            get
            {
                return m_ID;
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return m_Name;
            }

            set
            {
                m_Name = value;
            }
        }

        /// <summary>
        /// Gets or sets the worklist criteria.
        /// </summary>
        /// <value>The worklist criteria.</value>
        public WorklistCriteria WorklistCriteria
        {
            get
            {
                return m_Criteria;
            }

            set
            {
                m_Criteria = value;
            }
        }

        /// <summary>
        /// Gets or sets the destinations.
        /// </summary>
        /// <value>The destinations.</value>
        public Destinations Destinations
        {
            get
            {
                return m_Destinations;
            }

            set
            {
                m_Destinations = value;
            }
        }

        /// <summary>
        /// Gets or sets work type exceptions.
        /// </summary>
        /// <value>The work type exceptions.</value>
        public WorkTypeExceptions WorkTypeExceptions
        {
            get
            {
                return m_WorkTypeExceptions;
            }

            set
            {
                m_WorkTypeExceptions = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkType"/> class.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="Criteria">The worklist criteria.</param>
        /// <param name="destinations">The destinations.</param>
        /// <param name="exceptions">The exceptions.</param>
        public WorkType(string Name, WorklistCriteria Criteria, Destinations destinations, WorkTypeExceptions exceptions)
        {
            Destinations workTypeDestinations = new Destinations();

            m_ID = 0;
            m_Name = Name;
            m_Criteria = Criteria;
            m_Destinations = destinations;
            m_WorkTypeExceptions = exceptions;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkType"/> class.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="Criteria">The worklist criteria.</param>
        /// <param name="destinations">The destinations.</param>
        public WorkType(string Name, WorklistCriteria Criteria, Destinations destinations)
        {
            m_Destinations = new Destinations();
            m_WorkTypeExceptions = new WorkTypeExceptions();

            m_ID = 0;
            m_Name = Name;
            m_Criteria = Criteria;
            m_Destinations = destinations;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkType"/> class.
        /// </summary>
        /// <param name="Name">The name.</param>
        public WorkType(string Name)
        {
            m_Destinations = new Destinations();
            m_WorkTypeExceptions = new WorkTypeExceptions();

            m_ID = 0;
            m_Name = Name;
            m_Criteria = new WorklistCriteria();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkType"/> class.
        /// </summary>
        public WorkType()
        {
            m_Destinations = new Destinations();
            m_WorkTypeExceptions = new WorkTypeExceptions();

            m_ID = 0;
            m_Name = "";
            m_Criteria = new WorklistCriteria();
        }

        /// <summary>
        /// Loads the specified ar.
        /// </summary>
        /// <param name="ar">The archive object.</param>
        internal void Load(Runtime.ArchiveX ar)
        {
            m_Destinations = new Destinations();
            m_WorkTypeExceptions = new WorkTypeExceptions();

            m_ID = ar.GetInt32();
            m_Name = ar.GetString();
            // The criteria are loaded into the existing object. The destinations and exceptions
            // are replaced with new collections first.
            m_Criteria.Load(ar);
            m_Destinations.Load(ar);
            m_WorkTypeExceptions.Load(ar);
        }

        /// <summary>
        /// Saves the specified ar.
        /// </summary>
        /// <param name="ar">The archive object.</param>
        internal void Save(Runtime.ArchiveX ar)
        {
            ar.AddInt32((int)m_ID);
            ar.AddString(m_Name);
            m_Criteria.Save(ar);
            m_Destinations.Save(ar);
            m_WorkTypeExceptions.Save(ar);
            ar.Update();
        }
    }

    /// <summary>
    /// WorkTypes class
    /// </summary>

    /// <summary>
    /// Implementation of a collection of worklist types
    /// </summary>
    public class WorkTypes : IEnumerable
    {
        internal SortedList m_Items;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkTypes"/> class.
        /// </summary>
        public WorkTypes()
        {
            m_Items = new SortedList();
        }

        /// <summary>
        /// Gets an enumerator to the collection.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        public virtual IEnumerator GetEnumerator()
        {
            return new FieldEnumerator(m_Items.GetEnumerator());
        }

        /// <summary>
        /// Returns the worklist item
        /// </summary>
        /// <param name="Index">The index from the worklist to return.</param>
        /// <returns>WorkType.</returns>
        public WorkType this[string Index]
        {
            get
            {
                WorkType local = this.GetItem(Index);
                if (local == null)
                {
                    throw new Exception("WorkType " + Index + " not found");
                }
                return local;
            }
        }

        /// <summary>
        /// Returns the worklist item
        /// </summary>
        /// <param name="Index">The index from the worklist to return.</param>
        /// <returns>WorkType.</returns>
        public WorkType this[int Index]
        {
            get
            {
                if ((Index >= 0) && (Index < this.m_Items.Count))
                {
                    // Positional access walks the sorted names each time, so it costs O(n).
                    IEnumerator enumerator = this.GetEnumerator();
                    enumerator.MoveNext();
                    for (int i = 0; i < Index; i++)
                    {
                        enumerator.MoveNext();
                    }
                    return (WorkType)enumerator.Current;
                }
                throw new Exception("Index out of range");
            }
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                return m_Items.Count;
            }
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="Index">The index.</param>
        /// <returns>WorkType.</returns>
        public WorkType GetItem(string Index)
        {
            // Looks up the name as given, then the upper-cased name.
            return (WorkType) (this.m_Items[Index] ?? this.m_Items[Index.ToUpper()]);
        }

        /// <summary>
        /// Adds the specified work type.
        /// </summary>
        /// <param name="workType">Type of the work.</param>
        public void Add(WorkType workType)
        {
            this.m_Items.Add(workType.m_Name, workType);
        }

        /// <summary>
        /// Removes the specified index.
        /// </summary>
        /// <param name="Index">The index.</param>
        public void Remove(int Index)
        {
            if ((Index >= 0) && (Index < this.m_Items.Count))
            {
                m_Items.RemoveAt(Index);
            }
            else
            {
                throw new Exception("Index out of range");
            }
        }

        /// <summary>
        /// Loads the specified ar.
        /// </summary>
        /// <param name="ar">The archive object.</param>
        internal void Load(Runtime.ArchiveX ar)
        {
            WorkType workType;
            int i;

            // Items are added to whatever is already present, and a repeated name throws.
            int wtCount = ar.GetInt32();
            if (wtCount > 0)
            {
                i = wtCount;
                do
                {
                    workType = new WorkType();
                    workType.Load(ar);
                    m_Items.Add(workType.Name, workType);
                    --i;
                }
                while (i > 0);
            }
        }

        /// <summary>
        /// Saves the specified ar.
        /// </summary>
        /// <param name="ar">The archive object.</param>
        internal void Save(Runtime.ArchiveX ar)
        {
            IEnumerator enumerator;

            // Work types are written in sorted-name order after their count.
            ar.AddInt32(m_Items.Count);

            enumerator = GetEnumerator();
            if (enumerator.MoveNext())
            {
                do
                {
                    ((WorkType)enumerator.Current).Save(ar);
                }
                while (enumerator.MoveNext());
            }
            ar.Update();
        }
    }

    /// <summary>
    /// WorklistShare clas
    /// </summary>
    /// <summary>
    /// Implementation of a share
    /// </summary>
    public class WorklistShare
    {
        internal ValueType m_ID;
        internal ValueType m_StartDate;
        internal ValueType m_EndDate;
        internal WorkTypes m_WorkTypes;
        internal string m_UserName;
        internal ShareType m_ShareType;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorklistShare"/> class.
        /// </summary>
        /// <param name="shareType">Type of the share.</param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="workTypes">The work types.</param>
        public WorklistShare(ShareType shareType, ValueType startDate, ValueType endDate, WorkTypes workTypes)
        {
            WorkTypes workListShareWorkTypes = new WorkTypes();

            m_ID = 0;
            m_ShareType = shareType;
            m_StartDate = startDate;
            m_EndDate = endDate;
            m_WorkTypes = workTypes;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorklistShare"/> class.
        /// </summary>
        /// <param name="shareType">Type of the share.</param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        public WorklistShare(ShareType shareType, ValueType startDate, ValueType endDate)
        {
            m_WorkTypes = new WorkTypes();

            m_ID = 0;
            m_UserName = "";
            m_ShareType = shareType;
            m_StartDate = startDate;
            m_EndDate = endDate;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorklistShare"/> class.
        /// </summary>
        /// <param name="shareType">Type of the share.</param>
        public WorklistShare(ShareType shareType)
        {
            m_WorkTypes = new WorkTypes();

            m_ID = 0;
            m_UserName = "";
            m_ShareType = shareType;
            // DateTime.MinValue stands for an unset date here. The setters also map null to it.
            m_StartDate = DateTime.MinValue;
            m_EndDate = DateTime.MinValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorklistShare"/> class.
        /// </summary>
        public WorklistShare()
        {
            m_WorkTypes = new WorkTypes();

            m_ID = 0;
            m_UserName = "";
            m_ShareType = ShareType.None;
            m_StartDate = DateTime.MinValue;
            m_EndDate = DateTime.MinValue;
        }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public ValueType ID
        {
            get
            {
                return m_ID;
            }
        }

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>The start date.</value>
        public ValueType StartDate
        {
            get
            {
                return m_StartDate;
            }

            set
            {
                // The date is stored boxed as a ValueType, so any value type is accepted. Only
                // null is replaced.
                m_StartDate = (value == null ? DateTime.MinValue : value);
            }
        }

        /// <summary>
        /// Gets or sets the end date.
        /// </summary>
        /// <value>The end date.</value>
        public ValueType EndDate
        {
            get
            {
                return m_EndDate;
            }

            set
            {
                m_EndDate = (value == null ? DateTime.MinValue : value);
            }
        }

        /// <summary>
        /// Gets or sets the work types.
        /// </summary>
        /// <value>The work types.</value>
        public WorkTypes WorkTypes
        {
            get
            {
                return m_WorkTypes;
            }

            set
            {
                m_WorkTypes = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the share.
        /// </summary>
        /// <value>The type of the share.</value>
        public ShareType ShareType
        {
            get
            {
                return m_ShareType;
            }

            set
            {
               m_ShareType = value;
            }
        }

        /// <summary>
        /// Loads the specified ar.
        /// </summary>
        /// <param name="ar">The archive object.</param>
        internal void Load(Runtime.ArchiveX ar)
        {
            // The work types are replaced rather than merged, because WorkTypes.Load only appends.
            m_WorkTypes = new WorkTypes();

            m_ID = ar.GetInt32();
            m_UserName = ar.GetString();
            m_StartDate = ar.GetDateTime();
            m_EndDate = ar.GetDateTime();
            // The share type is read as a 16-bit value and cast to the enum without checking its
            // range.
            m_ShareType = (ShareType)ar.GetInt16();

            m_WorkTypes.Load(ar);
        }

        /// <summary>
        /// Writes the layout Load reads; an unset date goes out as DateTime.MinValue.
        /// </summary>
        /// <param name="ar">The archive object.</param>
        internal void Save(Runtime.ArchiveX ar)
        {
            ar.AddInt32(Convert.ToInt32(m_ID));
            ar.AddString(m_UserName);
            ar.AddDateTime(m_StartDate is DateTime ? (DateTime)m_StartDate : DateTime.MinValue);
            ar.AddDateTime(m_EndDate is DateTime ? (DateTime)m_EndDate : DateTime.MinValue);
            ar.AddInt16((short)m_ShareType);
            m_WorkTypes.Save(ar);
        }
    }
}
