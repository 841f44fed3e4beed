/*
 * Looks up users, groups, organizational units and their managers in Active Directory, and returns
 * them as DirectoryEntry objects, SearchResult collections or DataSets. Most binds go through the
 * static GetDirectoryObject. It turns the reference into a bind path with FixTheDomainReference
 * and EscapeSlash, and takes credentials from the Domain whose name matches the path's domain.
 * Groups are expanded in two ways. GetUsersForGroup walks the member attribute entry by entry.
 * GetAllGroupMembersWithSearch runs memberOf searches, recurses through
 * GetNestedGroupMembersWithSearch and, with several domains configured, resolves cross-domain and
 * foreign-principal members by DN or SID. The search pair shares UsersGroupsAddedSoFar, which the
 * entry call clears, and string helpers at the end parse and escape paths, DNs and filter values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using SourceCode.Security.ADManager;

namespace ADUM
{
	/// <summary>
	/// Looks up AD users, groups, OUs and managers. Domain credentials come from DomainHolder, and
	/// one instance keeps recursion state in UsersGroupsAddedSoFar, which each group member search
	/// starts empty.
	/// </summary>
	public class DSHelper
	{
		/// <summary>
		/// Selects which configuration file PopulateDomainHolder reads. Server is what every
		/// constructor sets, and the two-argument name lookups overwrite the stored value with
		/// their argument.
		/// </summary>
		public enum K2Context
		{
			Server,
			Studio
		}

		private K2Context m_K2Context;

		/// <summary>
		/// GetADTypeFromClassObject maps objectClass values onto these members. Unknown is pinned
		/// to 99, so it stays apart from the sequential values 0 to 3.
		/// </summary>
		public enum ADType
		{
			OrganizationalUnit,
			Group,
			User,
			Container,
			Unknown = 99
		}

		/// <summary>
		/// Matches person objects of class user that carry a SID, minus entries whose
		/// samAccountType matches 3 under the bitwise-OR matching rule. Unlike
		/// USER_TEMPLATE_NODISABLED it keeps disabled accounts, and GetUsers uses it as its whole
		/// filter.
		/// </summary>
		private const string FILTER_USER = "(&(objectClass=user)(objectCategory=person)(objectSid=*)(!samAccountType:1.2.840.113556.1.4.804:=3))";

		private const string FILTER_GROUPUSER = "(&(objectCategory=Group)(objectCategory=person)(objectSid=*)(!samAccountType:1.2.840.113556.1.4.804:=3))";

		/// <summary>
		/// Search templates that end in the closing bracket of their AND: a clause is inserted
		/// before it. The user template leaves out disabled accounts (userAccountControl bit 2).
		/// </summary>
		public const string USER_TEMPLATE_NODISABLED = "(&(objectClass=user)(objectCategory=person)(objectSid=*)(!samAccountType:1.2.840.113556.1.4.804:=3)(!userAccountControl:1.2.840.113556.1.4.803:=2))";

		public const string GROUP_SEARCH = "(&(objectCategory=group))";

		/// <summary>
		/// Scans the list in order and copies the credentials of the first Domain whose Name equals
		/// domain; the compare is case-sensitive because ignoreCase is false. A null list or no
		/// match returns false and leaves both outputs null, and callers pass those nulls straight
		/// to DirectoryEntry, so the bind then uses the current security context.
		/// </summary>
		public static bool GetLDAPConnectionDataFromDomain(string domain, List<Domain> domainHolder, out string userName, out string password)
		{
			userName = null;
			password = null;
			bool result;
			if (!Information.IsNothing(domainHolder))
			{
				List<Domain>.Enumerator enumerator = domainHolder.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						Domain current = enumerator.Current;
						if (string.Compare(domain, current.Name, false) == 0)
						{
							userName = current.UserName;
							password = current.Password;
							bool flag = true;
							result = flag;
							return result;
						}
					}
				}
				finally
				{
					enumerator.Dispose();
				}
			}
			result = false;
			return result;
		}

		/// <summary>
		/// Same scan as GetLDAPConnectionDataFromDomain, but the name to match comes from
		/// GetDomainNameFromLDAP(path), which runs again for every entry. An empty list never calls
		/// it, and an exception from it reaches the caller.
		/// </summary>
		public static bool GetLDAPConnectionDataFromLDAP(string path, List<Domain> domainHolder, out string userName, out string password)
		{
			userName = null;
			password = null;
			bool result;
			if (!Information.IsNothing(domainHolder))
			{
				List<Domain>.Enumerator enumerator = domainHolder.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						Domain current = enumerator.Current;
						if (string.Compare(GetDomainNameFromLDAP(path), current.Name, false) == 0)
						{
							userName = current.UserName;
							password = current.Password;
							bool flag = true;
							result = flag;
							return result;
						}
					}
				}
				finally
				{
					enumerator.Dispose();
				}
			}
			result = false;
			return result;
		}

		public static bool GetLDAPConnectionDataFromSID(string SID, List<Domain> domainHolder, out string userName, out string password)
		{
			userName = null;
			password = null;
			bool result;
			if (!Information.IsNothing(domainHolder))
			{
				List<Domain>.Enumerator enumerator = domainHolder.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						Domain current = enumerator.Current;
						if (Operators.CompareString(new SecurityIdentifier(SID).Translate(typeof(NTAccount)).ToString().Split(new char[]
						{
							'\\'
						})[0], current.Name, false) == 0)
						{
							userName = current.UserName;
							password = current.Password;
							bool flag = true;
							result = flag;
							return result;
						}
					}
				}
				finally
				{
					enumerator.Dispose();
				}
			}
			result = false;
			return result;
		}

		/// <summary>
		/// Read by PopulateDomainHolder to choose the configuration file, so it must be set before
		/// that method runs.
		/// </summary>
		public K2Context K2RunningContext
		{
			get
			{
				return m_K2Context;
			}
			set
			{
				m_K2Context = value;
			}
		}

		/// <summary>
		/// DefaultLDAPDomain makes the first constructor resolve ADServer from RootDSE during
		/// construction.
		/// </summary>
		public enum DSHelperNewOptionsEnum
		{
			None,
			DefaultLDAPDomain
		}

		/// <summary>
		/// Domain list holding names, paths and credentials. It may be null until DomainHolder is
		/// first read. GetDefaultLDAPDomain and PopulateDomainHolder use this field directly rather
		/// than the property.
		/// </summary>
		private List<Domain> mDomainHolder;

		/// <summary>
		/// Domain reference used by the parameterless lookups. An empty value is replaced by the
		/// default naming context when first needed. GetGroups also accepts a dotted DNS name here
		/// and converts it with GetLDAPDomain.
		/// </summary>
		public string ADServer;

		/// <summary>
		/// When non-empty, GetDirectoryObject() binds with ADUsername and ADPassword instead of the
		/// Domain list credentials.
		/// </summary>
		public string ADUsername;

		public string ADPassword;

		/// <summary>
		/// Filter builder shared by GetUser and GetGroups. Each of them clears its expression list
		/// before adding clauses, so clauses from an earlier call never carry over.
		/// </summary>
		private ExpressionBuilder m_ExpBuilder;

		/// <summary>
		/// A ClientTimeout of minus one second is the DirectorySearcher value for no client-side
		/// time limit. Every search in this class assigns this shared static, so changing it
		/// affects all instances.
		/// </summary>
		public static TimeSpan DirectorySearchTimeout = new TimeSpan(0, 0, -1);

		/// <summary>
		/// The debug dumps in GetAllGroupMembersWithSearch run only when bit value 4 of this level
		/// is set; the initial value 1 does not include it.
		/// </summary>
		public static LogLevel LoggingLevel = (LogLevel)1;

		/// <summary>
		/// Prefix added by GetDomainObject(string) and GetDomainNamePath. It is public and static,
		/// so a change affects every instance.
		/// </summary>
		public static string ADPath = "LDAP://";

		/// <summary>
		/// Distinguished names already handled during a search-based group expansion, each stored
		/// as both key and value. GetAllGroupMembersWithSearch clears it, and
		/// GetNestedGroupMembersWithSearch adds each group on entry, which stops recursion through
		/// a cycle of nested groups.
		/// </summary>
		private Hashtable UsersGroupsAddedSoFar;

		/// <summary>
		/// Lower-cased references of the groups currently open in GetUsersForGroup's call chain.
		/// Each entry is removed when its call ends, so the table only catches a group that
		/// reappears along one path.
		/// </summary>
		private Hashtable GroupsBeingExpanded = new Hashtable();

		/// <summary>
		/// Sets the same empty defaults as the other constructors. With DefaultLDAPDomain it also
		/// queries RootDSE, so construction can throw when no domain can be reached.
		/// </summary>
		public DSHelper(DSHelperNewOptionsEnum options = DSHelperNewOptionsEnum.None)
		{
			m_K2Context = K2Context.Server;
			ADServer = string.Empty;
			ADUsername = string.Empty;
			ADPassword = string.Empty;
			UsersGroupsAddedSoFar = new Hashtable();
			if (options == DSHelperNewOptionsEnum.DefaultLDAPDomain)
			{
				ADServer = GetDefaultLDAPDomain();
			}
		}

		/// <summary>
		/// Stores the given reference as ADServer without checking it; the Domain list stays null
		/// until DomainHolder is read.
		/// </summary>
		public DSHelper(string ADServer)
		{
			m_K2Context = K2Context.Server;
			this.ADServer = string.Empty;
			ADUsername = string.Empty;
			ADPassword = string.Empty;
			UsersGroupsAddedSoFar = new Hashtable();
			this.ADServer = ADServer;
		}

		/// <summary>
		/// Keeps the caller's list object itself, so Domain entries this instance adds later, for
		/// example in PopulateDomainHolder, also appear in the caller's list.
		/// </summary>
		public DSHelper(ref List<Domain> domainHolder)
		{
			m_K2Context = K2Context.Server;
			ADServer = string.Empty;
			ADUsername = string.Empty;
			ADPassword = string.Empty;
			UsersGroupsAddedSoFar = new Hashtable();
			mDomainHolder = domainHolder;
		}

		/// <summary>
		/// Never returns null: a missing list is replaced by a new empty one on first read, and
		/// that list is kept. With an empty list the credential lookups find nothing, and binds run
		/// under the current security context.
		/// </summary>
		public List<Domain> DomainHolder
		{
			get
			{
				List<Domain> result;
				if (Information.IsNothing(mDomainHolder))
				{
					mDomainHolder = new List<Domain>();
					result = mDomainHolder;
				}
				else
				{
					result = mDomainHolder;
				}
				return result;
			}
			set
			{
				mDomainHolder = value;
			}
		}

		/// <summary>
		/// Created on first use in LDAP mode and then reused for the life of the instance.
		/// </summary>
		private ExpressionBuilder ExpBuilder
		{
			get
			{
				if (m_ExpBuilder == null)
				{
					m_ExpBuilder = new ExpressionBuilder(ExpressionBuilder.ExpressionBuildMethodEnum.LDAP);
				}
				return m_ExpBuilder;
			}
		}

		/// <summary>
		/// Climbs Parent links until it reaches an entry of schema class domainDNS, and stores that
		/// entry in DomainObject. When ChildObject is itself the domain, the return value equals
		/// DomainObject. From a deeper start the domain arrives only through DomainObject and the
		/// return value is null, so callers read the ref argument. Any failure is rethrown as a new
		/// Exception carrying only the message.
		/// </summary>
		public DirectoryEntry GetDomainObject(DirectoryEntry ChildObject, ref DirectoryEntry DomainObject)
		{
			DirectoryEntry result = null;
			try
			{
				if (ChildObject != null)
				{
					if (string.Compare(ChildObject.SchemaClassName, "domainDNS", false) == 0)
					{
						DomainObject = ChildObject;
						result = DomainObject;
					}
					else if (ChildObject.Parent != null)
					{
						GetDomainObject(ChildObject.Parent, ref DomainObject);
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw new Exception(ex2.Message);
			}
			return result;
		}

		/// <summary>
		/// Binds to ADServer. Without ADUsername it first resolves an empty ADServer from RootDSE
		/// and stores the result in the field, then takes credentials from the Domain list. With
		/// ADUsername it uses the explicit credentials instead.
		/// </summary>
		private DirectoryEntry GetDirectoryObject()
		{
			DirectoryEntry result;
			if (Operators.CompareString(ADUsername, string.Empty, false) == 0)
			{
				if (Operators.CompareString(ADServer, string.Empty, false) == 0)
				{
					ADServer = GetDefaultLDAPDomain();
				}
				result = GetDirectoryObject(ADServer, DomainHolder);
			}
			else
			{
				result = GetDirectoryObject(ADServer, ADUsername, ADPassword, DomainHolder);
			}
			return result;
		}

		private static string GetLDAPPath(string psDomainReference)
		{
			string result;
			try
			{
				string result2 = "LDAP://";
				if (psDomainReference.IndexOf("=") > -1)
				{
					result2 = psDomainReference.Substring(0, psDomainReference.IndexOf("="));
					result2 = result2.Substring(0, result2.LastIndexOf("/") + 1);
				}
				result = result2;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				result = "LDAP://";
				ProjectData.ClearProjectError();
			}
			return result;
		}

		private static string GetDNFromLDAPPath(string LDAPPath, string psDomainReference)
		{
			string result;
			try
			{
				string result2 = psDomainReference;
				if (LDAPPath.Trim().Length > 0)
				{
					result2 = result2.Trim().Substring(LDAPPath.Trim().Length);
				}
				result = result2;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				result = psDomainReference;
				ProjectData.ClearProjectError();
			}
			return result;
		}

		/// <summary>
		/// Converts each local Domain to the library's Domain type with Translate.ConvertDomains,
		/// and lets ProtocolTransition.GetPath produce the path used for binding. A null list
		/// throws from ConvertAll.
		/// </summary>
		public static string FixTheDomainReference(string psDomainReference, List<Domain> DomainHolder)
		{
			return new ProtocolTransition().GetPath(psDomainReference, DomainHolder.ConvertAll<SourceCode.Security.ADManager.Domain>(new Converter<Domain, SourceCode.Security.ADManager.Domain>(Translate.ConvertDomains)));
		}

		public static DirectoryEntry GetDirectoryObject(string psDomainReference, List<Domain> DomainHolder)
		{
			DirectoryEntry result;
			string domainName;
			string domainPass;
			if (string.Compare(psDomainReference, string.Empty, false) == 0)
			{
				DirectoryEntry directoryEntry = new DirectoryEntry("LDAP://RootDSE");
				if (!psDomainReference.ToUpper().Contains("LDAP://"))
				{
					psDomainReference = "LDAP://" + Conversions.ToString(directoryEntry.Properties["defaultNamingContext"][0]);
				}
				else
				{
					psDomainReference = Conversions.ToString(directoryEntry.Properties["defaultNamingContext"][0]);
				}
			}
			GetLDAPConnectionDataFromDomain(GetDomainNameFromLDAP(psDomainReference), DomainHolder, out domainName, out domainPass);
			DirectoryEntry result2;
			try
			{
				// The escaped path is tried first. Reading Name forces the lazily bound
				// DirectoryEntry to connect, so a path the server rejects fails here and not later
				// in the caller.
				result2 = new DirectoryEntry(EscapeSlash(FixTheDomainReference(psDomainReference, DomainHolder)), domainName, domainPass, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);
				string name = result2.Name;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				// Fallback without EscapeSlash. This entry is not forced to bind, so a bad path
				// surfaces only on its first use by the caller.
				result2 = new DirectoryEntry(FixTheDomainReference(psDomainReference, DomainHolder), domainName, domainPass, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);
				ProjectData.ClearProjectError();
			}
			result = result2;
			return result;
		}

		/// <summary>
		/// Binds with explicit credentials. Unlike the static overload it requests only Secure, not
		/// ReadonlyServer.
		/// </summary>
		private DirectoryEntry GetDirectoryObject(string psDomainReference, string psUsername, string psPassword, List<Domain> DomainHolder)
		{
			return new DirectoryEntry(EscapeSlash(FixTheDomainReference(psDomainReference, DomainHolder)), psUsername, psPassword, AuthenticationTypes.Secure);
		}

		/// <summary>
		/// Builds an empty Users table whose UserName column is unique, so adding a second row with
		/// the same name throws a ConstraintException. The column name EmailAddess is used exactly
		/// as written.
		/// </summary>
		private DataSet CreateUsersDataset()
		{
			DataSet dataSet = new DataSet();
			DataTable dataTable = dataSet.Tables.Add("Users");
			dataTable.Columns.Add("UserName");
			dataTable.Columns["UserName"].Unique = true;
			dataTable.Columns.Add("DisplayName");
			dataTable.Columns.Add("EmailAddess");
			dataTable.Columns.Add("Path");
			return dataSet;
		}

		/// <summary>
		/// The primary key is Name plus Type. An OU and a group may share a name, but two rows with
		/// the same name and type cannot both be stored.
		/// </summary>
		private DataSet CreateObjectsDataset()
		{
			DataSet dataSet = new DataSet();
			DataTable dataTable = dataSet.Tables.Add("DomainObjects");
			dataTable.Columns.Add("Name");
			dataTable.Columns.Add("Type");
			dataTable.Columns.Add("Path");
			DataColumn[] array = new DataColumn[]
			{
				dataTable.Columns["Name"],
				dataTable.Columns["Type"]
			};
			dataTable.PrimaryKey = array;
			dataTable = null;
			return dataSet;
		}

		/// <summary>
		/// Fills mDomainHolder from the DataSources/DataSource nodes of an XML configuration file,
		/// and writes back any value it had to resolve. The file path is the executing assembly's
		/// location minus its last 15 characters, followed by MelneLin.Config in the Studio context
		/// and K2Server.Config otherwise. Entries whose path is DEFAULT or empty are resolved from
		/// RootDSE, and other entries must pass GetDomainNamePath's checks. The document is saved
		/// only when something changed, and any failure is rethrown as a new Exception carrying
		/// only the message.
		/// </summary>
		private void PopulateDomainHolder()
		{
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				string text = Assembly.GetExecutingAssembly().Location.ToString();
				text = Strings.Left(text, text.Length - 15);
				if (m_K2Context == K2Context.Studio)
				{
					text += "MelneLin.Config";
				}
				else
				{
					text += "K2Server.Config";
				}
				xmlDocument.Load(text);
				bool flag = false;
				XmlNodeList xmlNodeList = xmlDocument.SelectNodes("//DataSources/DataSource");
				if (!Information.IsNothing(xmlNodeList) && xmlNodeList.Count > 0)
				{
					string domainName = "";
					foreach (XmlNode xmlNode in xmlNodeList)
					{
						// A DataSource without a Path attribute throws here, and the outer catch
						// then aborts the whole load.
						string domainPath = xmlNode.Attributes["Path"].Value.Trim();
						try
						{
							// A missing NetBiosName attribute is created empty and marks the file
							// for saving. domainName is declared outside the loop, so resetting it
							// to an empty string keeps a previous node's name from leaking into
							// this one.
							domainName = xmlNode.Attributes["NetBiosName"].Value.Trim();
						}
						catch (Exception ex)
						{
							ProjectData.SetProjectError(ex);
							Exception ex2 = ex;
							XmlAttribute newAttribute = xmlDocument.CreateAttribute("NetBiosName");
							xmlNode.Attributes.Append(newAttribute);
							domainName = "";
							flag = true;
							ProjectData.ClearProjectError();
						}
						// For a DEFAULT or empty path, the resolved DC path and NetBIOS name are
						// written back into the node, so the next load finds explicit values.
						if (Operators.CompareString(domainPath.Trim().ToUpper(), "DEFAULT", false) == 0 | domainPath.Trim().Length == 0)
						{
							if (GetDomainNamePath(ref domainPath, ref domainName))
							{
								mDomainHolder.Add(new Domain(domainPath.ToUpper(), domainName));
								xmlNode.Attributes["NetBiosName"].Value = domainName.Trim();
								xmlNode.Attributes["Path"].Value = domainPath;
								flag = true;
							}
						}
						else if (GetDomainNamePath(ref domainPath, ref domainName))
						{
							// An explicit entry is only validated. GetDomainNamePath throws on a
							// bad path or an empty name, so loading stops at the first invalid
							// entry.
							mDomainHolder.Add(new Domain(domainPath.ToUpper(), domainName));
						}
					}
				}
				else
				{
					// With no DataSource nodes at all, the default domain is resolved, and a new
					// DataSources element holding one DataSource is appended under the document's
					// first child.
					string domainPath = "";
					string domainName = "";
					if (GetDomainNamePath(ref domainPath, ref domainName))
					{
						mDomainHolder.Add(new Domain(domainPath.ToUpper(), domainName));
						XmlElement xmlElement = xmlDocument.CreateElement("DataSources");
						XmlElement xmlElement2 = xmlDocument.CreateElement("DataSource");
						XmlAttribute xmlAttribute = xmlDocument.CreateAttribute("Path");
						xmlAttribute.Value = domainPath.Trim();
						xmlElement2.Attributes.Append(xmlAttribute);
						xmlAttribute = xmlDocument.CreateAttribute("NetBiosName");
						xmlAttribute.Value = domainName.Trim();
						xmlElement2.Attributes.Append(xmlAttribute);
						xmlElement.AppendChild(xmlElement2);
						xmlDocument.FirstChild.AppendChild(xmlElement);
						flag = true;
					}
				}
				if (flag)
				{
					xmlDocument.Save(text);
				}
			}
			catch (Exception ex3)
			{
				ProjectData.SetProjectError(ex3);
				Exception ex4 = ex3;
				throw new Exception(ex4.Message);
			}
		}

		private bool GetDomainNamePath(ref string Path, ref string Name)
		{
			bool result;
			try
			{
				if (Path.Trim().Length == 0 || string.Compare(Path.Trim().ToUpper(), "DEFAULT", false) == 0)
				{
					ADServer = GetDefaultLDAPDomain();
					Path = ADPath + ADServer;
					Name = GetDomainName(Path);
					if (Name.EndsWith("\\"))
					{
						// The cut uses the trimmed length minus one, so a resolved name such as
						// SALES\ becomes SALES.
						Name = Name.Substring(0, Name.Trim().Length - 1);
					}
				}
				else
				{
					if (Strings.InStr(Path.ToUpper(), "LDAP://", CompareMethod.Binary) <= 0 || Strings.InStr(Path.ToUpper(), "DC=", CompareMethod.Binary) <= 0)
					{
						throw new Exception(string.Concat(new string[]
						{
							"The Domain Path(\"",
							Path,
							"\") is not in the Correct Format: \"LDAP://dc=Domain1,dc=Domain2\", please rectify the Config file."
						}));
					}
					if (Name.Trim().Length == 0)
					{
						throw new Exception("The NETBIOS name was not entered for the specified domain: \"" + Path + "\", please rectify the Config file.");
					}
				}
				result = true;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw new Exception(ex2.Message);
			}
			return result;
		}

		internal static string GetLDAPPathWithOU(string ou, string ref_pref, string domainLDAP)
		{
			string result = "";
			result = "OU=" + ou + ", " + domainLDAP.Replace(ref_pref, "");
			result = ref_pref + result;
			return result;
		}

		/// <summary>
		/// Walks the objectClass values in stored order and returns on the first one it recognizes,
		/// compared in lower case. For example, the values top, person, organizationalPerson, user
		/// give User, and top, container give Container. When no value is recognized the result is
		/// Unknown, and exceptions are rethrown as they are.
		/// </summary>
		public ADType GetADTypeFromClassObject(ResultPropertyValueCollection ClassObject)
		{
			ADType result;
			try
			{
				foreach (object current in ClassObject)
				{
					string left = Conversions.ToString(current).ToLower();
					if (Operators.CompareString(left, "user", false) == 0)
					{
						result = ADType.User;
						return result;
					}
					if (Operators.CompareString(left, "group", false) == 0)
					{
						result = ADType.Group;
						return result;
					}
					if (Operators.CompareString(left, "organizationalunit", false) == 0)
					{
						result = ADType.OrganizationalUnit;
						return result;
					}
					if (Operators.CompareString(left, "container", false) == 0)
					{
						result = ADType.Container;
						return result;
					}
				}
				result = ADType.Unknown;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw ex2;
			}
			return result;
		}

		/// <summary>
		/// Instance twin of FixTheDomainReference, with the same Domain conversion and the same
		/// GetPath call.
		/// </summary>
		public string FixDomainReference(string psDomainReference, List<Domain> DomainHolder)
		{
			return new ProtocolTransition().GetPath(psDomainReference, DomainHolder.ConvertAll<SourceCode.Security.ADManager.Domain>(new Converter<Domain, SourceCode.Security.ADManager.Domain>(Translate.ConvertDomains)));
		}

		/// <summary>
		/// Returns the text True or False, not a Boolean. Any exception, including one raised while
		/// converting the path, gives False. DirectoryEntry.Exists binds with the current security
		/// context, not with the Domain list credentials.
		/// </summary>
		public string VerifyDomainReference(string psDomainReference)
		{
			string result;
			try
			{
				result = Conversions.ToString(DirectoryEntry.Exists(FixDomainReference(psDomainReference, DomainHolder)));
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				result = Conversions.ToString(false);
				ProjectData.ClearProjectError();
			}
			return result;
		}

		/// <summary>
		/// Follows manager for user entries and managedBy for groups and OUs, and binds to the
		/// first value found. Other classes, or a missing attribute, give null. The looked-up entry
		/// is disposed on return, while the returned manager entry belongs to the caller.
		/// </summary>
		public DirectoryEntry GetManager(string psDomainReference)
		{
			DirectoryEntry result = null;
			using (DirectoryEntry directoryObject = GetDirectoryObject(psDomainReference, DomainHolder))
			{
				string text = directoryObject.SchemaClassName.ToLower().ToString();
				if (string.Compare(text, "user", false) != 0)
				{
					if (string.Compare(text, "group", false) == 0 || string.Compare(text, "organizationalunit", false) == 0)
					{
						if (directoryObject.Properties.Contains("managedBy"))
						{
							result = GetDirectoryObject(Conversions.ToString(directoryObject.Properties["managedBy"][0]), DomainHolder);
						}
					}
				}
				else
				{
					if (directoryObject.Properties.Contains("manager"))
					{
						result = GetDirectoryObject(Conversions.ToString(directoryObject.Properties["manager"][0]), DomainHolder);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Collects a bound entry for each DN listed in the object's managedObjects attribute. That
		/// attribute is loaded explicitly with RefreshCache before it is read. The source entry is
		/// created without credentials, so it binds with the current security context, while each
		/// listed object goes through GetDirectoryObject. A missing attribute gives an empty
		/// Collection.
		/// </summary>
		public Collection GetContainersForManager(string psDomainReference)
		{
			Collection result;
			using (DirectoryEntry directoryEntry = new DirectoryEntry(FixDomainReference(psDomainReference, DomainHolder)))
			{
				Collection col = new Collection();
				string value = "managedObjects";
				string[] propertiesToLoad = new string[]
				{
					"managedObjects"
				};
				directoryEntry.RefreshCache(propertiesToLoad);
				if (directoryEntry.Properties.Contains(value))
				{
					PropertyValueCollection propertyValueCollection = directoryEntry.Properties[value];
					foreach (object current in propertyValueCollection)
					{
						// Each entry added to the collection is owned by the caller.
						DirectoryEntry directoryObject = GetDirectoryObject(Conversions.ToString(current), DomainHolder);
						col.Add(directoryObject, null, null, null);
					}
				}
				directoryEntry.Close();
				result = col;
			}
			return result;
		}

		/// <summary>
		/// Returns only the first value of a multi-valued property, converted with
		/// Conversions.ToString, or an empty string when the property is absent. A null entry
		/// throws.
		/// </summary>
		public string GetProperty(DirectoryEntry de, string psPropertyName)
		{
			string result;
			if (de.Properties.Contains(psPropertyName))
			{
				result = Conversions.ToString(de.Properties[psPropertyName][0]);
			}
			else
			{
				result = string.Empty;
			}
			return result;
		}

		/// <summary>
		/// Same rule for a SearchResult. Only properties the search actually loaded can be found
		/// here.
		/// </summary>
		public string GetProperty(SearchResult sr, string psPropertyName)
		{
			string result;
			if (sr.Properties.Contains(psPropertyName))
			{
				result = Conversions.ToString(sr.Properties[psPropertyName][0]);
			}
			else
			{
				result = string.Empty;
			}
			return result;
		}

		public DirectoryEntry GetDomainObject(string psDomainReference)
		{
			string text = psDomainReference;
			if (string.Compare(Strings.Left(text, ADPath.Length).ToLower(), ADPath.ToLower(), false) != 0)
			{
				text = ADPath + text;
			}
			return GetDirectoryObject(text, DomainHolder);
		}

		/// <summary>
		/// Returns psUserName unchanged.
		/// </summary>
		public string GetUserName(string psUserName)
		{
			string result;
			try
			{
				result = psUserName;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw ex2;
			}
			return result;
		}

		/// <summary>
		/// Finds one user by e-mail when the name contains @, and by sAMAccountName otherwise. It
		/// returns a fresh entry bound to the hit's path, or null when nothing matches. A
		/// DOMAIN\name form loses its prefix for the filter, while the untouched copy in text
		/// supplies the NetBIOS name, whose configured path becomes the search root. For example,
		/// SALES\ann searches sAMAccountName=ann under the path configured for SALES, and an
		/// unconfigured SALES throws.
		/// </summary>
		public DirectoryEntry GetUser(string psUserName)
		{
			DirectoryEntry result;
			try
			{
				using (DirectorySearcher directorySearcher = new DirectorySearcher())
				{
					directorySearcher.CacheResults = false;
					string text = psUserName;
					string value = "";
					string value2 = "";
					// The shared builder's list is cleared first. The filter is the AND of the
					// name clause and objectCategory=user, and it is generated only after all
					// clauses are added.
					ExpressionBuilder.ExpressionObjectsCollection expressionObjects = ExpBuilder.ExpressionObjects;
					expressionObjects.Clear();
					expressionObjects.Add(new ExpressionBuilder.BoolOp(ExpressionBuilder.BoolOpEnum.boAND));
					if (Strings.InStr(psUserName, "@", CompareMethod.Binary) > 0)
					{
						expressionObjects.Add(new ExpressionBuilder.Expression("mail", "=", EscapeFilterChars(psUserName)));
					}
					else
					{
						// The test is greater than zero, so a leading backslash is not treated as
						// a domain separator and stays in the name.
						if (psUserName.IndexOf("\\") > 0)
						{
							psUserName = psUserName.Substring(psUserName.IndexOf("\\") + 1);
						}
						expressionObjects.Add(new ExpressionBuilder.Expression("sAMAccountName", "=", EscapeFilterChars(psUserName)));
					}
					expressionObjects.Add(new ExpressionBuilder.Expression("objectCategory", "=", "user"));
					expressionObjects = null;
					if (text.IndexOf("\\") > 0)
					{
						value = text.Substring(0, text.IndexOf("\\"));
						value2 = GetDNSNameFromNetBios(value);
						if (value2.Trim().Length == 0)
						{
							throw new Exception("Could not Resolve the Domain: \"" + value + "\",please check the K2Server.config file.");
						}
						directorySearcher.SearchRoot = GetDirectoryObject(value2.Trim(), DomainHolder);
					}
					else
					{
						// Without a domain prefix the search starts at ADServer through
						// GetDirectoryObject(), which may first have to resolve the default naming
						// context.
						directorySearcher.SearchRoot = GetDirectoryObject();
					}
					directorySearcher.Filter = ExpBuilder.Generate();
					// PageSize turns on paged results; FindOne still returns only the first hit.
					directorySearcher.PageSize = 1000;
					directorySearcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;
					directorySearcher.ClientTimeout = DirectorySearchTimeout;
					SearchResult searchResult = directorySearcher.FindOne();
					if (searchResult != null)
					{
						// The hit's path is bound again so that a live entry with the Domain list
						// credentials is returned; the caller owns and disposes it.
						result = GetDirectoryObject(searchResult.Path, DomainHolder);
						return result;
					}
					result = null;
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw ex2;
			}
			return result;
		}

		/// <summary>
		/// Single-user lookup on any attribute: the escaped value is ANDed with objectCategory=user
		/// and searched under ADServer. The property name is inserted as given, without escaping.
		/// </summary>
		public DirectoryEntry GetUser(string psPropertyName, string psPropertyValue)
		{
			DirectoryEntry result;
			try
			{
				using (DirectorySearcher directorySearcher = new DirectorySearcher())
				{
					directorySearcher.CacheResults = false;
					ExpressionBuilder.ExpressionObjectsCollection expressionObjects = ExpBuilder.ExpressionObjects;
					expressionObjects.Clear();
					expressionObjects.Add(new ExpressionBuilder.BoolOp(ExpressionBuilder.BoolOpEnum.boAND));
					expressionObjects.Add(new ExpressionBuilder.Expression(psPropertyName, "=", EscapeFilterChars(psPropertyValue)));
					expressionObjects.Add(new ExpressionBuilder.Expression("objectCategory", "=", "user"));
					// The search root is disposed when this block ends, but the returned entry is
					// a separate bind to the hit's path.
					using (DirectoryEntry directoryObject = GetDirectoryObject())
					{
						directorySearcher.SearchRoot = directoryObject;
						directorySearcher.Filter = ExpBuilder.Generate();
						directorySearcher.PageSize = 1000;
						directorySearcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;
						directorySearcher.ClientTimeout = DirectorySearchTimeout;
						SearchResult searchResult = directorySearcher.FindOne();
						if (searchResult != null)
						{
							result = GetDirectoryObject(searchResult.Path, DomainHolder);
							return result;
						}
						result = null;
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw ex2;
			}
			return result;
		}

		/// <summary>
		/// An empty ADServer, or one already in DC= form, is passed through as it is, and a dotted
		/// name is converted by GetLDAPDomain, so sales.local becomes DC=sales,DC=local. An empty
		/// value reaches GetDirectoryObject, which then reads the default naming context.
		/// </summary>
		public DataSet GetGroups()
		{
			return GetGroups((ADServer.Trim().Length == 0 || ADServer.ToUpper().Contains("DC=")) ? ADServer : GetLDAPDomain().ToString(), System.DirectoryServices.SearchScope.Subtree);
		}

		public DataSet GetGroups(string psDomainReference)
		{
			return GetGroups(psDomainReference, System.DirectoryServices.SearchScope.Subtree);
		}

		/// <summary>
		/// Returns a DataSet with one table, Groups, that holds the cn of each group under the
		/// reference in a single GroupName column. The search result collection is disposed once
		/// its rows are copied.
		/// </summary>
		public DataSet GetGroups(string psDomainReference, System.DirectoryServices.SearchScope pSearchScope)
		{
			DirectorySearcher directorySearcher = new DirectorySearcher();
			DataSet dataSet = new DataSet();
			directorySearcher.SearchRoot = GetDirectoryObject(psDomainReference, DomainHolder);
			ExpressionBuilder expBuilder = ExpBuilder;
			expBuilder.ExpressionObjects.Clear();
			expBuilder.ExpressionObjects.Add(new ExpressionBuilder.Expression("objectCategory", "=", "group"));
			directorySearcher.PageSize = 1000;
			directorySearcher.Filter = ExpBuilder.Generate();
			directorySearcher.SearchScope = pSearchScope;
			directorySearcher.CacheResults = false;
			directorySearcher.ClientTimeout = DirectorySearchTimeout;
			SearchResultCollection searchResultCollection = directorySearcher.FindAll();
			DataTable dataTable = dataSet.Tables.Add("Groups");
			dataTable.Columns.Add("GroupName");
			if (searchResultCollection.Count > 0)
			{
				foreach (SearchResult searchResult in searchResultCollection)
				{
					DataRow dataRow = dataTable.NewRow();
					dataRow["GroupName"] = GetProperty(searchResult, "cn");
					dataTable.Rows.Add(dataRow);
				}
			}
			if (!Information.IsNothing(searchResultCollection))
			{
				searchResultCollection.Dispose();
			}
			searchResultCollection = null;
			return dataSet;
		}

		/// <summary>
		/// Looks up a group by escaped cn under ADServer and returns a new entry bound to its path.
		/// When nothing matches, FindOne returns null and reading its Path throws. That error and
		/// any other is swallowed, so a null result means either not found or failed.
		/// </summary>
		public DirectoryEntry FindGroup(string psGroupName)
		{
			DirectoryEntry result = null;
			using (DirectorySearcher directorySearcher = new DirectorySearcher())
			{
				directorySearcher.SearchRoot = GetDirectoryObject();
				directorySearcher.CacheResults = false;
				directorySearcher.Filter = "(& (cn=" + EscapeFilterChars(psGroupName) + ") (objectCategory=group) )";
				directorySearcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;
				directorySearcher.PageSize = 1000;
				try
				{
					directorySearcher.ClientTimeout = DirectorySearchTimeout;
					result = GetDirectoryObject(directorySearcher.FindOne().Path, DomainHolder);
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					Exception ex2 = ex;
					ProjectData.ClearProjectError();
				}
			}
			return result;
		}

		/// <summary>
		/// Returns SearchResult objects for direct and nested members, groups as well as users,
		/// from GetAllGroupMembersWithSearch.
		/// </summary>
		public Collection GetUsersForGroupSearch(string psDomainReference)
		{
			return GetAllGroupMembersWithSearch(psDomainReference, true);
		}

		/// <summary>
		/// Subtree scope here means that nested groups are expanded.
		/// </summary>
		public Collection GetUsersForGroup(string psDomainReference)
		{
			return GetUsersForGroup(psDomainReference, System.DirectoryServices.SearchScope.Subtree);
		}

		/// <summary>
		/// Reads the group's member attribute and binds each DN under the same scheme and server
		/// prefix as the group reference, keeping entries of class user. Nested groups are expanded
		/// only with Subtree scope; any other scope returns direct user members only. The returned
		/// users are open entries owned by the caller, and the guard key is released in finally,
		/// even on error.
		/// </summary>
		public Collection GetUsersForGroup(string psDomainReference, System.DirectoryServices.SearchScope pSearchScope)
		{
			Collection result;
			string groupKey = (psDomainReference ?? string.Empty).ToLower();
			if (GroupsBeingExpanded.ContainsKey(groupKey))
			{
				return new Collection();
			}
			GroupsBeingExpanded.Add(groupKey, groupKey);
			try
			{
				using (DirectoryEntry directoryObject = GetDirectoryObject(psDomainReference, DomainHolder))
				{
					System.DirectoryServices.PropertyCollection properties = directoryObject.Properties;
					Collection collection = new Collection();
					// Last index of the member values. An empty member list gives -1, and the loop
					// then does not run.
					int num = properties["member"].Count - 1;
					for (int i = 0; i <= num; i = checked(i + 1))
					{
						DirectoryEntry directoryObject2 = GetDirectoryObject(GetLDAPPath(psDomainReference) + properties["member"][i].ToString(), DomainHolder);
						if (string.Compare(directoryObject2.SchemaClassName.ToLower(), "user", false) == 0)
						{
							collection.Add(directoryObject2, null, null, null);
						}
						else
						{
							if (string.Compare(directoryObject2.SchemaClassName.ToLower(), "group", false) == 0 && pSearchScope == System.DirectoryServices.SearchScope.Subtree)
							{
								// Nested groups are searched with the default Subtree scope. A group
								// already being expanded up the call chain is skipped, so a cycle ends.
								Collection usersForGroup = GetUsersForGroup(directoryObject2.Path);
								foreach (object current in usersForGroup)
								{
									collection.Add((DirectoryEntry)current, null, null, null);
								}
							}
							// Entries not added to the result, such as a nested group's, are closed here.
							directoryObject2.Close();
							directoryObject2.Dispose();
						}
						directoryObject2 = null;
					}
					result = collection;
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw ex2;
			}
			finally
			{
				GroupsBeingExpanded.Remove(groupKey);
			}
			return result;
		}

		/// <summary>
		/// Same result as GetUsersForGroupSearch; the catch rethrows the original exception object.
		/// </summary>
		public Collection GetAllMembersForGroup(string psDomainReference)
		{
			Collection result = null;
			try
			{
				result = this.GetAllGroupMembersWithSearch(psDomainReference, true);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw ex2;
			}
			return result;
		}

		/// <summary>
		/// Returns a bound entry for every member DN of any class, without expanding nested groups.
		/// The DNs come from GetAllMembers, which reads the attribute range by range.
		/// </summary>
		public Collection GetMembersForGroup(string psDomainReference)
		{
			Collection result;
			try
			{
				using (DirectoryEntry directoryObject = GetDirectoryObject(psDomainReference, DomainHolder))
				{
					Collection allMembers = GetAllMembers(directoryObject);
					Collection collection = new Collection();
					foreach (object current in allMembers)
					{
						string text = Conversions.ToString(current);
						// Each member entry added to the collection is owned by the caller.
						DirectoryEntry directoryObject2 = GetDirectoryObject(GetLDAPPath(psDomainReference) + text.Trim(), DomainHolder);
						collection.Add(directoryObject2, null, null, null);
						Application.DoEvents();
					}
					directoryObject.Close();
					result = collection;
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw ex2;
			}
			return result;
		}

		/// <summary>
		/// Reads the member attribute by ranged retrieval: it requests Member;Range=0-999, then
		/// 1000-1999 and so on, and appends each block's DN strings. The loop ends only when
		/// RefreshCache throws. Any exception there ends it and keeps the blocks already read.
		/// </summary>
		private Collection GetAllMembers(DirectoryEntry groupEntry)
		{
			Collection collection = new Collection();
			string[] array = new string[]
			{
				""
			};
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			int num4 = 1000;
			while (true)
			{
				// Block n covers n*1000 to (n+1)*1000-1, so block 2 is 2000-2999. The arithmetic
				// is checked, and an overflow throws outside the try.
				num = checked(num3 * num4);
				num2 = checked((num3 + 1) * num4 - 1);
				array[0] = string.Format("Member;Range={0}-{1}", num, num2);
				try
				{
					groupEntry.RefreshCache(array);
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					Exception ex2 = ex;
					ProjectData.ClearProjectError();
					break;
				}
				PropertyValueCollection propertyValueCollection = groupEntry.Properties["member"];
				foreach (object current in propertyValueCollection)
				{
					object obj = RuntimeHelpers.GetObjectValue(current);
					collection.Add(RuntimeHelpers.GetObjectValue(obj), null, null, null);
				}
				num3 = checked(num3 + 1);
			}
			return collection;
		}

		/// <summary>
		/// Same ranged read as GetAllMembers, with two differences. It also stops when a block
		/// comes back empty, and it skips DNs that already exist as keys in the given table. With
		/// CN=Ann,DC=a already recorded, only the group's other member DNs are returned.
		/// </summary>
		private Collection GetAllMembers2(DirectoryEntry groupEntry, Hashtable UserGroupAddedSoFar)
		{
			Collection collection = new Collection();
			string[] array = new string[]
			{
				""
			};
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			int num4 = 1000;
			while (true)
			{
				num = checked(num3 * num4);
				num2 = checked((num3 + 1) * num4 - 1);
				array[0] = string.Format("Member;Range={0}-{1}", num, num2);
				try
				{
					groupEntry.RefreshCache(array);
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					Exception ex2 = ex;
					ProjectData.ClearProjectError();
					break;
				}
				PropertyValueCollection propertyValueCollection = groupEntry.Properties["member"];
				if (propertyValueCollection == null || propertyValueCollection.Count <= 0)
				{
					break;
				}
				foreach (object current in propertyValueCollection)
				{
					object obj = RuntimeHelpers.GetObjectValue(current);
					// This comparison with null is true when the table has no entry for this DN,
					// meaning the member has not been handled yet.
					if (Operators.ConditionalCompareObjectEqual(UserGroupAddedSoFar[RuntimeHelpers.GetObjectValue(obj)], null, false))
					{
						collection.Add(RuntimeHelpers.GetObjectValue(obj), null, null, null);
					}
				}
				num3 = checked(num3 + 1);
			}
			return collection;
		}

		/// <summary>
		/// Adds the members of one nested group to ReturnCollection and returns that same
		/// collection. The group's DN is recorded first, and if it was already recorded the call
		/// returns at once, which ends recursion through cycles and repeated groups. The search
		/// runs against the Domain entry whose DC components match the reference; without one,
		/// nothing is added. Groups found are expanded recursively and also added themselves, users
		/// are recorded and added, and the last domain entry opened is disposed in finally.
		/// </summary>
		internal Collection GetNestedGroupMembersWithSearch(string psDomainReference, Collection ReturnCollection)
		{
			Collection result;
			DirectoryEntry directoryEntry = null;
			try
			{
				using (DirectoryEntry directoryObject = GetDirectoryObject(psDomainReference, DomainHolder))
				{
					string text = "";
					try
					{
						// primaryGroupToken is a constructed attribute, so it has to be requested
						// explicitly. A failure only leaves the token empty, and the primary-group
						// part of the filter is then left out.
						Array array = Array.CreateInstance(Type.GetType("System.String"), 1);
						array.SetValue("PrimaryGroupToken", 0);
						directoryObject.RefreshCache((string[])array);
						text = GetProperty(directoryObject, "primaryGroupToken");
					}
					catch (Exception ex)
					{
						ProjectData.SetProjectError(ex);
						Exception ex2 = ex;
						text = "";
						ProjectData.ClearProjectError();
					}
					string property = GetProperty(directoryObject, "distinguishedName");
					if (this.UsersGroupsAddedSoFar[property] == null)
					{
						this.UsersGroupsAddedSoFar.Add(property, property);
					}
					else
					{
						result = ReturnCollection;
						return result;
					}
					foreach (Domain current in DomainHolder)
					{
						if (string.Compare(DSHelper.GetDCName(current.Path).ToLower().Trim(), DSHelper.GetDCName(psDomainReference).ToLower().Trim(), false) == 0)
						{
							directoryEntry = new DirectoryEntry(current.Path, current.UserName, current.Password, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);
							break;
						}
					}
					// Attributes loaded for every hit. distinguishedName and objectClass are
					// required below for de-duplication and classification.
					string[] propertiesToLoad = new string[]
					{
						"samAccountName",
						"description",
						"mail",
						"manager",
						"msRTCSIP-PrimaryUserAddress",
						"objectSID",
						"primaryGroupId",
						"displayName",
						"userPrincipalName",
						"mobile",
						"wWWHomePage",
						"telephoneNumber",
						"facsimileTelephoneNumber",
						"homePhone",
						"ipPhone",
						"streetAddress",
						"l",
						"c",
						"st",
						"department",
						"company",
						"title",
						"directReports",
						"physicalDeliveryOfficeName",
						"distinguishedName",
						"objectClass"
					};
					if (directoryEntry != null)
					{
						SearchResultCollection searchResultCollection = null;
						SearchResult searchResult = null;
						string property2 = GetProperty(directoryObject, "distinguishedName");
						string text2;
						// Matches enabled persons and groups whose memberOf contains this group.
						// When the token is known, it also matches enabled persons whose
						// primaryGroupID equals it, since primary-group membership is matched by
						// ID rather than through memberOf. Disabled accounts are excluded through
						// userAccountControl bit 2.
						if (text.Trim().Length > 0)
						{
							text2 = string.Concat(new string[]
							{
								"(|(&(objectCategory=person)(objectSid=*) (!UserAccountControl:1.2.840.113556.1.4.803:=2) (!samAccountType:1.2.840.113556.1.4.804:=3)(memberOf=",
								EscapeFilterChars(property2),
								"))(&(objectCategory=group)(objectSid=*)(memberOf=",
								EscapeFilterChars(property2),
								"))(&(objectCategory=person)(objectSid=*)(!UserAccountControl:1.2.840.113556.1.4.803:=2)(!samAccountType:1.2.840.113556.1.4.804:=3)(primaryGroupID=",
								text,
								")))"
							});
						}
						else
						{
							text2 = string.Concat(new string[]
							{
								"(|(&(objectCategory=person)(objectSid=*) (!UserAccountControl:1.2.840.113556.1.4.803:=2) (!samAccountType:1.2.840.113556.1.4.804:=3)(memberOf=",
								EscapeFilterChars(property2),
								"))(&(objectCategory=group)(objectSid=*)(memberOf=",
								EscapeFilterChars(property2),
								")))"
							});
						}
						using (DirectorySearcher directorySearcher = new DirectorySearcher(directoryEntry))
						{
							directorySearcher.Filter = text2;
							directorySearcher.CacheResults = false;
							directorySearcher.PageSize = 1000;
							directorySearcher.PropertiesToLoad.AddRange(propertiesToLoad);
							directorySearcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;
							// A failed search is swallowed and leaves the collection null, so this
							// group contributes no memberOf hits.
							try
							{
								directorySearcher.ClientTimeout = DirectorySearchTimeout;
								searchResultCollection = directorySearcher.FindAll();
							}
							catch (Exception ex3)
							{
								ProjectData.SetProjectError(ex3);
								Exception ex4 = ex3;
								if (!Information.IsNothing(searchResultCollection))
								{
									searchResultCollection.Dispose();
								}
								searchResultCollection = null;
								ProjectData.ClearProjectError();
							}
						}
						if (!Information.IsNothing(searchResultCollection))
						{
							foreach (SearchResult searchResult2 in searchResultCollection)
							{
								// DNs already recorded are skipped. A member group is expanded
								// before it is added, so its own members come before it in
								// ReturnCollection.
								if (this.UsersGroupsAddedSoFar[RuntimeHelpers.GetObjectValue(searchResult2.Properties["distinguishedName"][0])] == null)
								{
									DSHelper.ADType aDTypeFromClassObject = this.GetADTypeFromClassObject(searchResult2.Properties["objectClass"]);
									if (aDTypeFromClassObject == DSHelper.ADType.Group)
									{
										string psDomainReference2 = Conversions.ToString(Operators.ConcatenateObject(GetLDAPPath(psDomainReference), searchResult2.Properties["distinguishedName"][0]));
										this.GetNestedGroupMembersWithSearch(psDomainReference2, ReturnCollection);
									}
									else if (aDTypeFromClassObject == DSHelper.ADType.User || aDTypeFromClassObject == DSHelper.ADType.Group)
									{
										// Users are recorded here; a group records itself when its
										// recursive call starts.
										this.UsersGroupsAddedSoFar.Add(RuntimeHelpers.GetObjectValue(searchResult2.Properties["distinguishedName"][0]), RuntimeHelpers.GetObjectValue(searchResult2.Properties["distinguishedName"][0]));
									}
									ReturnCollection.Add(searchResult2, null, null, null);
								}
							}
						}
						// With more than one configured domain, members the memberOf search could
						// not see are handled one DN at a time, taking only those not yet recorded
						// from the member attribute. Foreign security principals are resolved by
						// SID in the other domains. Other DNs are looked up in the domain their DC
						// components name.
						if (DomainHolder.Count > 1)
						{
							Collection col = new Collection();
							string text3 = "";
							string text4 = "";
							col = GetAllMembers2(directoryObject, this.UsersGroupsAddedSoFar);
							if (col.Count > 0)
							{
								foreach (object current2 in col)
								{
									text3 = Conversions.ToString(current2);
									// A member in the ForeignSecurityPrincipals container stands
									// for an account from another domain. Its own entry is found
									// in that container first, its SID is turned into an escaped
									// byte string, and each other configured domain is searched
									// for an object with that SID.
									if (Strings.InStr(text3, "CN=ForeignSecurityPrincipals", CompareMethod.Binary) != 0)
									{
										text4 = DSHelper.GetDCName(text3);
										string text5;
										string text6;
										DSHelper.GetLDAPConnectionDataFromDomain(DSHelper.GetDomainNameFromLDAP(text3), DomainHolder, out text5, out text6);
										directoryEntry = new DirectoryEntry("LDAP://CN=ForeignSecurityPrincipals," + text4, text5, text6, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);
										using (DirectorySearcher directorySearcher2 = new DirectorySearcher(directoryEntry))
										{
											// Mid keeps the text before the comma that precedes
											// CN=ForeignSecurityPrincipals. For
											// CN=S-1,CN=ForeignSecurityPrincipals,DC=a the match
											// is at position 6, and Mid(text, 1, 4) gives CN=S-1,
											// which becomes the search filter.
											directorySearcher2.Filter = Strings.Mid(text3, 1, Strings.InStr(text3, "CN=ForeignSecurityPrincipals", CompareMethod.Binary) - 2);
											directorySearcher2.PropertiesToLoad.Add("Name");
											directorySearcher2.PropertiesToLoad.Add("objectSID");
											directorySearcher2.ClientTimeout = DirectorySearchTimeout;
											SearchResult searchResult3 = directorySearcher2.FindOne();
											if (!Information.IsNothing(searchResult3))
											{
												// Each SID byte becomes a backslash plus two
												// lower-case hex digits, the escaped form an LDAP
												// filter uses to match the binary objectSid.
												string text7 = DSHelper.ConvertToOctetString((byte[])searchResult3.Properties["objectSID"][0], true);
												foreach (Domain current3 in DomainHolder)
												{
													if (!Information.IsNothing(current3))
													{
														if (string.Compare(DSHelper.GetDCName(current3.Path).ToLower(), text4.ToLower(), false) != 0)
														{
															directoryEntry = new DirectoryEntry(current3.Path, current3.UserName, current3.Password, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);
															using (DirectorySearcher directorySearcher3 = new DirectorySearcher(directoryEntry))
															{
																text2 = "(objectSid=" + text7 + ")";
																directorySearcher3.Filter = text2;
																directorySearcher3.CacheResults = false;
																directorySearcher3.PropertiesToLoad.AddRange(propertiesToLoad);
																directorySearcher3.SearchScope = System.DirectoryServices.SearchScope.Subtree;
																try
																{
																	directorySearcher3.ClientTimeout = DirectorySearchTimeout;
																	searchResult = directorySearcher3.FindOne();
																}
																catch (Exception ex5)
																{
																	ProjectData.SetProjectError(ex5);
																	Exception ex6 = ex5;
																	searchResult = null;
																	ProjectData.ClearProjectError();
																}
															}
															// A hit must not be a foreign security principal
															// itself and must not already be recorded. The first
															// acceptable hit ends the domain loop.
															if (!Information.IsNothing(searchResult) && Strings.InStr(Conversions.ToString(searchResult.Properties["distinguishedName"][0]), "CN=ForeignSecurityPrincipals", CompareMethod.Binary) <= 0 && this.UsersGroupsAddedSoFar[RuntimeHelpers.GetObjectValue(searchResult.Properties["distinguishedName"][0])] == null)
															{
																DSHelper.ADType aDTypeFromClassObject = this.GetADTypeFromClassObject(searchResult.Properties["objectClass"]);
																if (aDTypeFromClassObject == DSHelper.ADType.Group)
																{
																	string psDomainReference3 = Conversions.ToString(Operators.ConcatenateObject(GetLDAPPath(psDomainReference), searchResult.Properties["distinguishedName"][0]));
																	this.GetNestedGroupMembersWithSearch(psDomainReference3, ReturnCollection);
																}
																else if (aDTypeFromClassObject == DSHelper.ADType.User || aDTypeFromClassObject == DSHelper.ADType.Group)
																{
																	this.UsersGroupsAddedSoFar.Add(RuntimeHelpers.GetObjectValue(searchResult.Properties["distinguishedName"][0]), RuntimeHelpers.GetObjectValue(searchResult.Properties["distinguishedName"][0]));
																}
																ReturnCollection.Add(searchResult, null, null, null);
																break;
															}
														}
													}
												}
											}
											// continue skips the DN lookup below, so a foreign
											// principal is resolved only by SID.
											continue;
										}
									}
									// An ordinary cross-domain member is searched by its escaped
									// DN in the Domain whose DC components equal the member's. The
									// first acceptable hit ends the loop.
									text4 = DSHelper.GetDCName(text3);
									foreach (Domain current4 in DomainHolder)
									{
										if (!Information.IsNothing(current4))
										{
											if (string.Compare(DSHelper.GetDCName(current4.Path).ToLower(), text4.ToLower(), false) == 0)
											{
												directoryEntry = new DirectoryEntry(current4.Path, current4.UserName, current4.Password, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);
												if (directoryEntry != null)
												{
													using (DirectorySearcher directorySearcher4 = new DirectorySearcher(directoryEntry))
													{
														text2 = "(distinguishedName=" + EscapeFilterChars(text3) + ")";
														directorySearcher4.Filter = text2;
														directorySearcher4.CacheResults = false;
														directorySearcher4.PropertiesToLoad.AddRange(propertiesToLoad);
														directorySearcher4.SearchScope = System.DirectoryServices.SearchScope.Subtree;
														try
														{
															directorySearcher4.ClientTimeout = DirectorySearchTimeout;
															searchResult = directorySearcher4.FindOne();
														}
														catch (Exception ex7)
														{
															ProjectData.SetProjectError(ex7);
															Exception ex8 = ex7;
															searchResult = null;
															ProjectData.ClearProjectError();
														}
													}
													if (!Information.IsNothing(searchResult) && this.UsersGroupsAddedSoFar[RuntimeHelpers.GetObjectValue(searchResult.Properties["distinguishedName"][0])] == null)
													{
														DSHelper.ADType aDTypeFromClassObject = this.GetADTypeFromClassObject(searchResult.Properties["objectClass"]);
														if (aDTypeFromClassObject == DSHelper.ADType.Group)
														{
															string psDomainReference4 = Conversions.ToString(Operators.ConcatenateObject(GetLDAPPath(psDomainReference), searchResult.Properties["distinguishedName"][0]));
															this.GetNestedGroupMembersWithSearch(psDomainReference4, ReturnCollection);
														}
														else if (aDTypeFromClassObject == DSHelper.ADType.User || aDTypeFromClassObject == DSHelper.ADType.Group)
														{
															this.UsersGroupsAddedSoFar.Add(RuntimeHelpers.GetObjectValue(searchResult.Properties["distinguishedName"][0]), RuntimeHelpers.GetObjectValue(searchResult.Properties["distinguishedName"][0]));
														}
														ReturnCollection.Add(searchResult, null, null, null);
														break;
													}
												}
											}
										}
									}
								}
							}
						}
						// Releases the memberOf result collection once its hits have been copied
						// into ReturnCollection.
						searchResult = null;
						if (!Information.IsNothing(searchResultCollection))
						{
							searchResultCollection.Dispose();
						}
						searchResultCollection = null;
					}
					result = ReturnCollection;
				}
			}
			catch (Exception ex9)
			{
				ProjectData.SetProjectError(ex9);
				Exception ex10 = ex9;
				throw ex10;
			}
			finally
			{
				if (directoryEntry != null)
				{
					directoryEntry.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Entry point of the search-based expansion: it clears UsersGroupsAddedSoFar, binds the
		/// group, and returns SearchResult objects for its members. With GetNestedMembers true,
		/// member groups are expanded through GetNestedGroupMembersWithSearch into the same
		/// collection and listed as well. With false they are only recorded and listed. The steps
		/// follow GetNestedGroupMembersWithSearch, except that the memberOf filter also accepts
		/// foreignSecurityPrincipal objects and the foreign-principal lookup matches by DN or SID.
		/// </summary>
		internal Collection GetAllGroupMembersWithSearch(string psDomainReference, bool GetNestedMembers)
		{
			Collection result;
			DirectoryEntry directoryEntry = null;
			// Clearing here gives each call a fresh start. The nested calls below do not clear the
			// table, because they depend on the DNs gathered so far.
			this.UsersGroupsAddedSoFar.Clear();
			try
			{
				DirectoryEntry directoryObject = GetDirectoryObject(psDomainReference, this.DomainHolder);
				// Bit value 4 of LoggingLevel turns on a dump of the first value of every
				// property. An unreadable property ends the dump without an error.
				if (((int)LoggingLevel & 4) == 4)
				{
					ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("Searching for Group Members in: '{0}'.", psDomainReference));
					ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("Path: {0}.", directoryObject.Path));
					ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("Name: {0}.", directoryObject.Name));
					try
					{
						foreach (object current in directoryObject.Properties.PropertyNames)
						{
							string left = Conversions.ToString(current);
							ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("PropertyName: {0}  ----   PropertyValue: {1}", left, RuntimeHelpers.GetObjectValue(directoryObject.Properties[left][0])));
						}
					}
					catch (Exception ex)
					{
						ProjectData.SetProjectError(ex);
						ProjectData.ClearProjectError();
					}
				}
				string text = "";
				try
				{
					Array array = Array.CreateInstance(Type.GetType("System.String"), 1);
					array.SetValue("PrimaryGroupToken", 0);
					directoryObject.RefreshCache((string[])array);
					text = this.GetProperty(directoryObject, "primaryGroupToken");
				}
				catch (Exception ex2)
				{
					ProjectData.SetProjectError(ex2);
					Exception ex3 = ex2;
					text = "";
					ProjectData.ClearProjectError();
				}
				ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("Searching for Group Members using Primary Group ID: '{0}'.", text));
				Collection collection = new Collection();
				// Only a Domain whose DC components equal the group's supplies the search root,
				// and the break stops at the first match. Without a match, directoryEntry stays
				// null and an empty collection is returned.
				foreach (Domain current2 in this.DomainHolder)
				{
					if (string.Compare(DSHelper.GetDCName(current2.Path).ToLower().Trim(), DSHelper.GetDCName(psDomainReference).ToLower().Trim(), false) == 0)
					{
						directoryEntry = new DirectoryEntry(current2.Path, current2.UserName, current2.Password, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);
						ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("New Domain Object ({0}) initialized.", current2.Path));
						break;
					}
					if (directoryEntry != null)
					{
						ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("Using domain initializer '{0}'.", directoryEntry.Path));
					}
				}
				string[] propertiesToLoad = new string[]
				{
					"samAccountName",
					"description",
					"mail",
					"manager",
					"msRTCSIP-PrimaryUserAddress",
					"objectSID",
					"primaryGroupId",
					"displayName",
					"userPrincipalName",
					"mobile",
					"wWWHomePage",
					"telephoneNumber",
					"facsimileTelephoneNumber",
					"homePhone",
					"ipPhone",
					"streetAddress",
					"l",
					"c",
					"st",
					"department",
					"company",
					"title",
					"directReports",
					"physicalDeliveryOfficeName",
					"distinguishedName",
					"objectClass"
				};
				if (directoryEntry != null)
				{
					SearchResultCollection searchResultCollection = null;
					SearchResult searchResult = null;
					string property = this.GetProperty(directoryObject, "distinguishedName");
					string text2 = "";
					if (text.Trim().Length > 0)
					{
						// Same shape as the filter in GetNestedGroupMembersWithSearch, except that
						// the first branch also accepts foreignSecurityPrincipal objects, so
						// foreign members held in this domain are returned as they are.
						text2 = string.Concat(new string[]
						{
							"(|(&(|(objectCategory=person)(objectClass=foreignSecurityPrincipal))(objectSid=*) (!UserAccountControl:1.2.840.113556.1.4.803:=2) (!samAccountType:1.2.840.113556.1.4.804:=3)(memberOf=",
							DSHelper.EscapeFilterChars(property),
							"))(&(objectCategory=group)(objectSid=*)(memberOf=",
							DSHelper.EscapeFilterChars(property),
							"))(&(objectCategory=person)(objectSid=*)(!UserAccountControl:1.2.840.113556.1.4.803:=2)(!samAccountType:1.2.840.113556.1.4.804:=3)(primaryGroupID=",
							text,
							")))"
						});
					}
					else
					{
						text2 = string.Concat(new string[]
						{
							"(|(&(|(objectCategory=person)(objectClass=foreignSecurityPrincipal))(objectSid=*) (!UserAccountControl:1.2.840.113556.1.4.803:=2) (!samAccountType:1.2.840.113556.1.4.804:=3)(memberOf=",
							DSHelper.EscapeFilterChars(property),
							"))(&(objectCategory=group)(objectSid=*)(memberOf=",
							DSHelper.EscapeFilterChars(property),
							")))"
						});
					}
					if (((int)LoggingLevel & 4) == 4)
					{
						ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("Path: {0}.", directoryEntry.Path));
						ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("Name: {0}.", directoryEntry.Name));
						try
						{
							foreach (object current3 in directoryEntry.Properties.PropertyNames)
							{
								string left2 = Conversions.ToString(current3);
								ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("PropertyName: {0}  ----   PropertyValue: {1}", left2, RuntimeHelpers.GetObjectValue(directoryEntry.Properties[left2][0])));
							}
						}
						catch (Exception ex4)
						{
							ProjectData.SetProjectError(ex4);
							ProjectData.ClearProjectError();
						}
					}
					using (DirectorySearcher directorySearcher = new DirectorySearcher(directoryEntry))
					{
						ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("Searching for Group Members using SearchFilter: '{0}'.", text2));
						directorySearcher.Filter = text2;
						directorySearcher.CacheResults = false;
						directorySearcher.PageSize = 1000;
						directorySearcher.PropertiesToLoad.AddRange(propertiesToLoad);
						directorySearcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;
						// These two lines log the searcher's server page time limit and server
						// time limit, in seconds, under the Path and Name labels.
						ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("Path: {0}.", directorySearcher.ServerPageTimeLimit.TotalSeconds.ToString()));
						ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("Name: {0}.", directorySearcher.ServerTimeLimit.TotalSeconds.ToString()));
						try
						{
							directorySearcher.ClientTimeout = DirectorySearchTimeout;
							searchResultCollection = directorySearcher.FindAll();
						}
						catch (Exception ex5)
						{
							ProjectData.SetProjectError(ex5);
							Exception ex6 = ex5;
							if (!Information.IsNothing(searchResultCollection))
							{
								searchResultCollection.Dispose();
							}
							searchResultCollection = null;
							ProjectData.ClearProjectError();
						}
					}
					// The domain root is disposed as soon as the search has run. The variable is
					// reused below for per-member lookups, and finally disposes whichever entry it
					// holds last.
					directoryEntry.Dispose();
					directoryEntry = null;
					int num = 0;
					if (!Information.IsNothing(searchResultCollection))
					{
						foreach (SearchResult searchResult2 in searchResultCollection)
						{
							// Every hit is logged, including those skipped as already recorded,
							// and num counts all of them for the debug comparison below.
							ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("User '{0}' found in group '{1}'.", searchResult2.Properties["distinguishedName"][0].ToString(), property));
							if (this.UsersGroupsAddedSoFar[RuntimeHelpers.GetObjectValue(searchResult2.Properties["distinguishedName"][0])] == null)
							{
								DSHelper.ADType aDTypeFromClassObject = this.GetADTypeFromClassObject(searchResult2.Properties["objectClass"]);
								// With GetNestedMembers false, a group falls through to the next
								// branch, where it is recorded without being expanded.
								if (aDTypeFromClassObject == DSHelper.ADType.Group && GetNestedMembers)
								{
									string psDomainReference2 = Conversions.ToString(Operators.ConcatenateObject(GetLDAPPath(psDomainReference), searchResult2.Properties["distinguishedName"][0]));
									ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("GetNestedGroupMembersWithSearch called for '{0}'.", psDomainReference2));
									this.GetNestedGroupMembersWithSearch(psDomainReference2, collection);
								}
								else if (aDTypeFromClassObject == DSHelper.ADType.User || aDTypeFromClassObject == DSHelper.ADType.Group)
								{
									ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("GetNestedMembers = False: Adding user '{0}' to UsersGroupsAddedSoFar Collection.", RuntimeHelpers.GetObjectValue(searchResult2.Properties["distinguishedName"][0])));
									this.UsersGroupsAddedSoFar.Add(RuntimeHelpers.GetObjectValue(searchResult2.Properties["distinguishedName"][0]), RuntimeHelpers.GetObjectValue(searchResult2.Properties["distinguishedName"][0]));
								}
								collection.Add(searchResult2, null, null, null);
							}
							num = checked(num + 1);
						}
					}
					if (((int)LoggingLevel & 4) == 4)
					{
						try
						{
							if (!Information.IsNothing(searchResultCollection))
							{
								ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("Results Count: -->  {0}  vs. Actual Count: {1}", searchResultCollection.Count, num.ToString()));
							}
						}
						catch (Exception ex7)
						{
							ProjectData.SetProjectError(ex7);
							Exception ex8 = ex7;
							ProjectData.ClearProjectError();
						}
						foreach (object current4 in this.UsersGroupsAddedSoFar.Keys)
						{
							string left3 = Conversions.ToString(current4);
							ErrorFile.LogDebugMessage("GetAllGroupMembersWithSearch", string.Format("UsersGroupsAddedSoFar --> '{0}'", left3));
						}
					}
					// Cross-domain pass as in GetNestedGroupMembersWithSearch; groups found here
					// are expanded only when GetNestedMembers is true.
					if (DomainHolder.Count > 1)
					{
						Collection col = new Collection();
						string text3 = "";
						string text4 = "";
						col = GetAllMembers2(directoryObject, UsersGroupsAddedSoFar);
						if (col.Count > 0)
						{
							foreach (object current5 in col)
							{
								text3 = Conversions.ToString(current5);
								if (Strings.InStr(text3, "CN=ForeignSecurityPrincipals", CompareMethod.Binary) != 0)
								{
									text4 = DSHelper.GetDCName(text3);
									string text5;
									string text6;
									DSHelper.GetLDAPConnectionDataFromDomain(DSHelper.GetDomainNameFromLDAP(text3), DomainHolder, out text5, out text6);
									directoryEntry = new DirectoryEntry("LDAP://CN=ForeignSecurityPrincipals," + text4, text5, text6, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);
									using (DirectorySearcher directorySearcher2 = new DirectorySearcher(directoryEntry))
									{
										directorySearcher2.Filter = Strings.Mid(text3, 1, Strings.InStr(text3, "CN=ForeignSecurityPrincipals", CompareMethod.Binary) - 2);
										directorySearcher2.PropertiesToLoad.Add("Name");
										directorySearcher2.PropertiesToLoad.Add("objectSID");
										directorySearcher2.ClientTimeout = DirectorySearchTimeout;
										SearchResult searchResult3 = directorySearcher2.FindOne();
										if (!Information.IsNothing(searchResult3))
										{
											string text7 = DSHelper.ConvertToOctetString((byte[])searchResult3.Properties["objectSID"][0], true);
											foreach (Domain current6 in DomainHolder)
											{
												if (!Information.IsNothing(current6) && string.Compare(DSHelper.GetDCName(current6.Path).ToLower(), text4.ToLower(), false) != 0)
												{
													directoryEntry = new DirectoryEntry(current6.Path, current6.UserName, current6.Password, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);
													using (DirectorySearcher directorySearcher3 = new DirectorySearcher(directoryEntry))
													{
														// A candidate matches either the member's own DN or
														// the SID of the foreign principal, so any other
														// domain can answer through either value.
														text2 = "(|(distinguishedName=" + DSHelper.EscapeFilterChars(text3) + ")(objectSID=" + text7 + "))";
														directorySearcher3.Filter = text2;
														directorySearcher3.CacheResults = false;
														directorySearcher3.PropertiesToLoad.AddRange(propertiesToLoad);
														directorySearcher3.SearchScope = System.DirectoryServices.SearchScope.Subtree;
														try
														{
															directorySearcher3.ClientTimeout = DirectorySearchTimeout;
															searchResult = directorySearcher3.FindOne();
														}
														catch (Exception ex9)
														{
															ProjectData.SetProjectError(ex9);
															Exception ex10 = ex9;
															searchResult = null;
															ProjectData.ClearProjectError();
														}
													}
													if (!Information.IsNothing(searchResult) && Strings.InStr(Conversions.ToString(searchResult.Properties["distinguishedName"][0]), "CN=ForeignSecurityPrincipals", CompareMethod.Binary) <= 0 && this.UsersGroupsAddedSoFar[RuntimeHelpers.GetObjectValue(searchResult.Properties["distinguishedName"][0])] == null)
													{
														DSHelper.ADType aDTypeFromClassObject = this.GetADTypeFromClassObject(searchResult.Properties["objectClass"]);
														if (aDTypeFromClassObject == DSHelper.ADType.Group && GetNestedMembers)
														{
															string psDomainReference3 = Conversions.ToString(Operators.ConcatenateObject(GetLDAPPath(psDomainReference), searchResult.Properties["distinguishedName"][0]));
															this.GetNestedGroupMembersWithSearch(psDomainReference3, collection);
														}
														else if (aDTypeFromClassObject == DSHelper.ADType.User || aDTypeFromClassObject == DSHelper.ADType.Group)
														{
															this.UsersGroupsAddedSoFar.Add(RuntimeHelpers.GetObjectValue(searchResult.Properties["distinguishedName"][0]), RuntimeHelpers.GetObjectValue(searchResult.Properties["distinguishedName"][0]));
														}
														collection.Add(searchResult, null, null, null);
														break;
													}
													else
													{
														// A domain that gave no acceptable hit has its entry
														// disposed before the next domain is tried.
														directoryEntry.Dispose();
														directoryEntry = null;
													}
												}
											}
										}
									}
								}
								else
								{
									text4 = DSHelper.GetDCName(text3);
									foreach (Domain current7 in DomainHolder)
									{
										if (!Information.IsNothing(current7))
										{
											if (string.Compare(DSHelper.GetDCName(current7.Path).ToLower(), text4.ToLower(), false) == 0)
											{
												directoryEntry = new DirectoryEntry(current7.Path, current7.UserName, current7.Password, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);
												if (directoryEntry != null)
												{
													using (DirectorySearcher directorySearcher4 = new DirectorySearcher(directoryEntry))
													{
														text2 = "(distinguishedName=" + DSHelper.EscapeFilterChars(text3) + ")";
														directorySearcher4.Filter = text2;
														directorySearcher4.CacheResults = false;
														directorySearcher4.PropertiesToLoad.AddRange(propertiesToLoad);
														directorySearcher4.SearchScope = System.DirectoryServices.SearchScope.Subtree;
														try
														{
															directorySearcher4.ClientTimeout = DirectorySearchTimeout;
															searchResult = directorySearcher4.FindOne();
														}
														catch (Exception ex11)
														{
															ProjectData.SetProjectError(ex11);
															Exception ex12 = ex11;
															searchResult = null;
															ProjectData.ClearProjectError();
														}
													}
													if (!Information.IsNothing(searchResult) && UsersGroupsAddedSoFar[RuntimeHelpers.GetObjectValue(searchResult.Properties["distinguishedName"][0])] == null)
													{
														DSHelper.ADType aDTypeFromClassObject = this.GetADTypeFromClassObject(searchResult.Properties["objectClass"]);
														if (aDTypeFromClassObject == DSHelper.ADType.Group && GetNestedMembers)
														{
															string psDomainReference4 = Conversions.ToString(Operators.ConcatenateObject(GetLDAPPath(psDomainReference), searchResult.Properties["distinguishedName"][0]));
															this.GetNestedGroupMembersWithSearch(psDomainReference4, collection);
														}
														else if (aDTypeFromClassObject == DSHelper.ADType.User || aDTypeFromClassObject == DSHelper.ADType.Group)
														{
															this.UsersGroupsAddedSoFar.Add(RuntimeHelpers.GetObjectValue(searchResult.Properties["distinguishedName"][0]), RuntimeHelpers.GetObjectValue(searchResult.Properties["distinguishedName"][0]));
														}
														collection.Add(searchResult, null, null, null);
														break;
													}
												}
												// Disposed when the matching domain gave no
												// acceptable hit; after a successful hit the break
												// skips this line.
												directoryEntry.Dispose();
												directoryEntry = null;
											}
										}
									}
								}
							}
						}
					}
				}
				result = collection;
			}
			catch (Exception ex13)
			{
				ProjectData.SetProjectError(ex13);
				Exception ex14 = ex13;
				throw ex14;
			}
			finally
			{
				if (directoryEntry != null)
				{
					directoryEntry.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Shorthand for lower-case hex without backslashes.
		/// </summary>
		private static string ConvertToOctetString(byte[] values)
		{
			return DSHelper.ConvertToOctetString(values, false, false);
		}

		private static string ConvertToOctetString(byte[] values, bool isAddBackslash)
		{
			return DSHelper.ConvertToOctetString(values, isAddBackslash, false);
		}

		/// <summary>
		/// Writes each byte as two hex digits, each preceded by a backslash when isAddBackslash is
		/// set, and in upper case when isUpperCase is set. The bytes 1 and 171 give 01ab, or \01\AB
		/// with both flags set. An empty array gives an empty string.
		/// </summary>
		private static string ConvertToOctetString(byte[] values, bool isAddBackslash, bool isUpperCase)
		{
			string text;
			if (isAddBackslash)
			{
				text = "\\";
			}
			else
			{
				text = string.Empty;
			}
			string text2;
			if (isUpperCase)
			{
				text2 = "X2";
			}
			else
			{
				text2 = "x2";
			}
			StringBuilder stringBuilder = new StringBuilder(checked(values.Length * 2));
			int num = checked(values.Length - 1);
			for (int i = 0; i <= num; i = checked(i + 1))
			{
				stringBuilder.Append(text);
				stringBuilder.Append(values[i].ToString(text2));
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Converts the reference with FixDomainReference and searches with Subtree scope;
		/// GetDirectoryObject converts it again when binding.
		/// </summary>
		public SearchResultCollection GetUsers(string psDomainReference)
		{
			return this.GetUsers(FixDomainReference(psDomainReference, DomainHolder), System.DirectoryServices.SearchScope.Subtree);
		}

		/// <summary>
		/// Returns every user that FILTER_USER matches under the reference, with five attributes
		/// loaded. The SearchResultCollection belongs to the caller, who disposes it, and
		/// exceptions are rethrown unchanged.
		/// </summary>
		public SearchResultCollection GetUsers(string psDomainReference, System.DirectoryServices.SearchScope pSearchScope)
		{
			SearchResultCollection result;
			try
			{
				DirectoryEntry directoryObject = GetDirectoryObject(psDomainReference, DomainHolder);
				DirectorySearcher directorySearcher = new DirectorySearcher(directoryObject);
				directorySearcher.CacheResults = false;
				string[] strArray = new string[]
				{
					"samAccountName",
					"mail",
					"description",
					"distinguishedName",
					"manager"
				};
				directorySearcher.PropertiesToLoad.AddRange(strArray);
				directorySearcher.SearchScope = pSearchScope;
				directorySearcher.PageSize = 1000;
				directorySearcher.Filter = FILTER_USER;
				directorySearcher.ClientTimeout = DirectorySearchTimeout;
				result = directorySearcher.FindAll();
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw ex2;
			}
			return result;
		}

		/// <summary>
		/// Searches one level below the reference, with no extra filter.
		/// </summary>
		public Collection GetDomainObjects(string psDomainReference)
		{
			return GetDomainObjects(psDomainReference, System.DirectoryServices.SearchScope.OneLevel, "");
		}

		/// <summary>
		/// For a group, returns bound entries for all of its direct members. For anything else, it
		/// searches below the reference and returns bound entries with OUs first, then groups, then
		/// everything else, each kind in search order. Any exception in either branch is swallowed,
		/// and the collection is returned empty or partly filled.
		/// </summary>
		public Collection GetDomainObjects(string psDomainReference, System.DirectoryServices.SearchScope pSearchScope, string psFilter = "")
		{
			Collection result;
			using (DirectoryEntry directoryObject = GetDirectoryObject(psDomainReference, DomainHolder))
			{
				Collection collection = new Collection();
				if (string.Compare(directoryObject.SchemaClassName.ToLower(), "group", false) == 0)
				{
					try
					{
						collection = GetMembersForGroup(directoryObject.Path);
					}
					catch (Exception ex)
					{
						ProjectData.SetProjectError(ex);
						Exception ex2 = ex;
						ProjectData.ClearProjectError();
					}
				}
				else
				{
					try
					{
						ArrayList arrayList = new ArrayList();
						ArrayList arrayList2 = new ArrayList();
						ArrayList arrayList3 = new ArrayList();
						SearchResultCollection domainObjectsRAW = GetDomainObjectsRAW(psDomainReference, pSearchScope, psFilter);
						foreach (object current in domainObjectsRAW)
						{
							DirectoryEntry directoryObject2 = GetDirectoryObject(((SearchResult)current).Path, DomainHolder);
							if (string.Compare(directoryObject2.SchemaClassName.ToLower(), "organizationalUnit".ToLower(), false) == 0)
							{
								arrayList.Add(directoryObject2);
							}
							else if (string.Compare(directoryObject2.SchemaClassName.ToLower(), "group".ToLower(), false) == 0)
							{
								arrayList2.Add(directoryObject2);
							}
							else
							{
								arrayList3.Add(directoryObject2);
							}
							// The entry is closed after classification but is still placed in the
							// result.
							directoryObject2.Close();
						}
						foreach (object current2 in arrayList)
						{
							object obj = RuntimeHelpers.GetObjectValue(current2);
							collection.Add(RuntimeHelpers.GetObjectValue(obj), null, null, null);
						}
						foreach (object current3 in arrayList2)
						{
							object obj2 = RuntimeHelpers.GetObjectValue(current3);
							collection.Add(RuntimeHelpers.GetObjectValue(obj2), null, null, null);
						}
						foreach (object current4 in arrayList3)
						{
							object obj3 = RuntimeHelpers.GetObjectValue(current4);
							collection.Add(RuntimeHelpers.GetObjectValue(obj3), null, null, null);
						}
						if (!Information.IsNothing(domainObjectsRAW))
						{
							domainObjectsRAW.Dispose();
						}
						domainObjectsRAW = null;
					}
					catch (Exception ex3)
					{
						ProjectData.SetProjectError(ex3);
						Exception ex4 = ex3;
						ProjectData.ClearProjectError();
					}
				}
				directoryObject.Close();
				result = collection;
			}
			return result;
		}

		/// <summary>
		/// Search-based counterpart of GetDomainObjects that returns SearchResult objects instead
		/// of bound entries. A group yields its direct members from GetAllGroupMembersWithSearch
		/// without nesting, groups before users. Anything else yields OUs and containers first,
		/// then groups, then users from the raw search. SortedList orders each kind by its key,
		/// objects of other kinds are dropped, and errors are swallowed.
		/// </summary>
		public Collection GetDomainObjectsSearch(string psDomainReference, System.DirectoryServices.SearchScope pSearchScope, string psFilter = "")
		{
			Collection result;
			using (DirectoryEntry directoryObject = GetDirectoryObject(psDomainReference, DomainHolder))
			{
				Collection collection = new Collection();
				SearchResult searchResult = null;
				SortedList sortedList = new SortedList();
				SortedList sortedList2 = new SortedList();
				SortedList sortedList3 = new SortedList();
				if (string.Compare(directoryObject.SchemaClassName.ToLower(), "group", false) == 0)
				{
					try
					{
						Collection allGroupMembersWithSearch = GetAllGroupMembersWithSearch(directoryObject.Path, false);
						foreach (object current in allGroupMembersWithSearch)
						{
							searchResult = (SearchResult)current;
							if (GetADTypeFromClassObject(searchResult.Properties["objectClass"]) == DSHelper.ADType.Group)
							{
								// SortedList.Add throws on a repeated key, and the catch then
								// returns the collection, which is still empty at that point.
								sortedList2.Add(searchResult.Properties["distinguishedName"][0].ToString(), searchResult);
							}
							else if (GetADTypeFromClassObject(searchResult.Properties["objectClass"]) == DSHelper.ADType.User)
							{
								sortedList3.Add(searchResult.Properties["distinguishedName"][0].ToString(), searchResult);
							}
						}
						foreach (object current2 in sortedList2.Values)
						{
							SearchResult searchResult2 = (SearchResult)current2;
							collection.Add(searchResult2, null, null, null);
						}
						foreach (object current3 in sortedList3.Values)
						{
							searchResult = (SearchResult)current3;
							collection.Add(searchResult, null, null, null);
						}
					}
					catch (Exception ex)
					{
						ProjectData.SetProjectError(ex);
						Exception ex2 = ex;
						ProjectData.ClearProjectError();
					}
				}
				else
				{
					try
					{
						SearchResultCollection domainObjectsRAW = GetDomainObjectsRAW(psDomainReference, pSearchScope, psFilter);
						foreach (object current5 in domainObjectsRAW)
						{
							searchResult = (SearchResult)current5;
							DSHelper.ADType aDTypeFromClassObject = GetADTypeFromClassObject(searchResult.Properties["objectClass"]);
							if (aDTypeFromClassObject == DSHelper.ADType.OrganizationalUnit || aDTypeFromClassObject == DSHelper.ADType.Container)
							{
								// OUs and containers are keyed by Name, while groups and users are
								// keyed by DN. A Name already used gets the DN appended to keep the
								// key unique.
								string text = searchResult.Properties["Name"][0].ToString();
								if (sortedList.ContainsKey(text))
								{
									// Two OUs named Sales get the keys Sales and Sales followed by
									// the second one's DN, so both are kept.
									text += searchResult.Properties["distinguishedName"][0].ToString();
								}
								sortedList.Add(text, searchResult);
							}
							else if (aDTypeFromClassObject == DSHelper.ADType.Group)
							{
								sortedList2.Add(searchResult.Properties["distinguishedName"][0].ToString(), searchResult);
							}
							else if (aDTypeFromClassObject == DSHelper.ADType.User)
							{
								sortedList3.Add(searchResult.Properties["distinguishedName"][0].ToString(), searchResult);
							}
						}
						foreach (object current6 in sortedList.Values)
						{
							SearchResult searchResult3 = (SearchResult)current6;
							collection.Add(searchResult3, null, null, null);
						}
						foreach (object current7 in sortedList2.Values)
						{
							SearchResult searchResult3 = (SearchResult)current7;
							collection.Add(searchResult3, null, null, null);
						}
						foreach (object current8 in sortedList3.Values)
						{
							SearchResult searchResult3 = (SearchResult)current8;
							collection.Add(searchResult3, null, null, null);
						}
						if (!Information.IsNothing(domainObjectsRAW))
						{
							domainObjectsRAW.Dispose();
						}
						domainObjectsRAW = null;
						searchResult = null;
					}
					catch (Exception ex3)
					{
						ProjectData.SetProjectError(ex3);
						Exception ex4 = ex3;
						ProjectData.ClearProjectError();
					}
				}
				directoryObject.Close();
				result = collection;
			}
			return result;
		}

		/// <summary>
		/// Runs a paged search below the reference and returns the raw results. An empty psFilter
		/// leaves the searcher's default filter, which matches every object. The bind entry and the
		/// searcher are disposed on return, and the callers in this class dispose the returned
		/// collection once they have read it.
		/// </summary>
		public SearchResultCollection GetDomainObjectsRAW(string psDomainReference, System.DirectoryServices.SearchScope pSearchScope, string psFilter = "")
		{
			SearchResultCollection result;
			using (DirectoryEntry directoryEntry = GetDirectoryObject(psDomainReference, DomainHolder))
			{
				using (DirectorySearcher directorySearcher = new DirectorySearcher(directoryEntry))
				{
					directorySearcher.CacheResults = false;
					directorySearcher.SearchScope = pSearchScope;
					directorySearcher.PageSize = 1000;
					if (psFilter.Length > 0)
					{
						directorySearcher.Filter = psFilter;
					}
					directorySearcher.ClientTimeout = DirectorySearchTimeout;
					result = directorySearcher.FindAll();
				}
			}
			return result;
		}

		/// <summary>
		/// Turns the dotted ADServer into DC components, so sales.local gives DC=sales,DC=local. An
		/// empty ADServer gives DC=. GetGroups calls this only when ADServer contains no DC=.
		/// </summary>
		public string GetLDAPDomain()
		{
			StringBuilder stringBuilder = new StringBuilder();
			string[] array = ADServer.Split(new char[]
			{
				'.'
			});
			int num = array.GetUpperBound(0);
			for (int i = 0; i <= num; i = checked(i + 1))
			{
				stringBuilder.Append("DC=" + array[i]);
				if (i < array.GetUpperBound(0))
				{
					stringBuilder.Append(",");
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Reads defaultNamingContext from RootDSE, for example DC=sales,DC=local, using the
		/// credentials of the Domain named after Environment.UserDomainName. The field is passed
		/// rather than the property, so a null list simply finds no credentials and the bind runs
		/// under the current security context. Failures are rethrown.
		/// </summary>
		public string GetDefaultLDAPDomain()
		{
			string result;
			string defaultNamingContext = string.Empty;
			string userName;
			string password;
			GetLDAPConnectionDataFromDomain(Environment.UserDomainName, mDomainHolder, out userName, out password);
			using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://RootDSE", userName, password, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer))
			{
				try
				{
					defaultNamingContext = rootDse.Properties["defaultNamingContext"][0].ToString();
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					Exception ex2 = ex;
					throw ex2;
				}
				result = defaultNamingContext;
			}
			return result;
		}

		/// <summary>
		/// Wraps GetNetBiosName and turns its empty-string result into an exception that asks for a
		/// config entry. Every exception leaves as a new Exception carrying only the message.
		/// </summary>
		public string GetDomainName(string LDAPPath)
		{
			string result;
			try
			{
				string text = "";
				text = this.GetNetBiosName(LDAPPath);
				if (text.Trim().Length == 0)
				{
					throw new Exception("The Domain with LDAPPath: \"" + LDAPPath.Trim() + "\", could not be resolved.\r\nPlease add this entry into the Config file.");
				}
				result = text;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw new Exception(ex2.Message);
			}
			return result;
		}

		private string GetDNSName(string LDAPPath)
		{
			string result;
			try
			{
				object objectValue = RuntimeHelpers.GetObjectValue(Interaction.GetObject("LDAP://" + DSHelper.GetDCName(LDAPPath), null));
				if (!Information.IsNothing(RuntimeHelpers.GetObjectValue(objectValue)))
				{
					result = Conversions.ToString(Operators.ConcatenateObject(NewLateBinding.LateGet(objectValue, null, "dc", new object[0], null, null, null), "\\"));
				}
				else
				{
					throw new Exception("Could not Resolve the Domain DNS name with the LDAP path");
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw new Exception(ex2.Message);
			}
			return result;
		}

		/// <summary>
		/// Asks the COM NameTranslate object to translate the DC part of the path. Init and Set are
		/// called late-bound with the numeric codes shown, and Get with code 3 returns the
		/// translated name. Any failure, including a missing COM class, gives an empty string,
		/// which GetDomainName reports as unresolved.
		/// </summary>
		public string GetNetBiosName(string LDAPPath)
		{
			string result;
			try
			{
				string text = DSHelper.GetDCName(LDAPPath);
				object objectValue = RuntimeHelpers.GetObjectValue(Interaction.CreateObject("NameTranslate", ""));
				// Sleep(0) gives up the thread's time slice, and DoEvents runs pending Windows
				// Forms messages before the COM calls.
				Thread.Sleep(0);
				Application.DoEvents();
				string str = text;
				object obj = objectValue;
				string name = "Init";
				object[] arguments = new object[]
				{
					3,
					str
				};
				string[] argumentNames = null;
				Type[] typeArguments = null;
				// The copy-back flags make LateCall write the second argument back into the
				// arguments array, from which it is copied into text. The first argument is passed
				// by value.
				bool[] array = new bool[]
				{
					false,
					true
				};
				NewLateBinding.LateCall(obj, null, name, arguments, argumentNames, typeArguments, array, true);
				if (array[1])
				{
					text = (string)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(arguments[1]), typeof(string));
				}
				object obj2 = objectValue;
				string name2 = "Set";
				object[] arguments2 = new object[]
				{
					1,
					text
				};
				string[] argumentNames2 = null;
				Type[] typeArguments2 = null;
				bool[] copyBack = new bool[]
				{
					false,
					true
				};
				NewLateBinding.LateCall(obj2, null, name2, arguments2, argumentNames2, typeArguments2, copyBack, true);
				if (copyBack[1])
				{
					text = (string)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(arguments2[1]), typeof(string));
				}
				string text2 = Conversions.ToString(NewLateBinding.LateGet(objectValue, null, "Get", new object[]
				{
					3
				}, null, null, null));
				if (!Information.IsNothing(text2))
				{
					result = text2;
				}
				else
				{
					result = "";
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				result = "";
				ProjectData.ClearProjectError();
			}
			return result;
		}

		public static string GetDCName(string LDAPString)
		{
			string result;
			try
			{
				string text = "";
				if (Strings.InStr(LDAPString.ToUpper(), "LDAP://", CompareMethod.Binary) > 0)
				{
					LDAPString = LDAPString.ToUpper().Substring(7);
				}
				if (Strings.InStr(LDAPString.ToUpper(), "DC=", CompareMethod.Binary) != 0)
				{
					LDAPString = LDAPString.ToUpper().Substring(LDAPString.ToUpper().IndexOf("DC="));
				}
				string[] value = LDAPString.Split(new char[]
				{
					','
				});
				int num = 0;
				int upperBound = value.GetUpperBound(0);
				for (num = 0; num <= upperBound; num = checked(num + 1))
				{
					string[] array = value[num].Split(new char[]
					{
						'='
					});
					if (Operators.CompareString(array[0].ToUpper(), "DC", false) == 0)
					{
						text = text + "DC=" + array[1] + ",";
					}
				}
				if (text.EndsWith(","))
				{
					text = text.Substring(0, text.Length - 1);
				}
				result = text;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw new Exception(ex2.Message);
			}
			return result;
		}

		/// <summary>
		/// Uses the Server context, which the two-argument overload also stores in m_K2Context.
		/// </summary>
		public string GetNetBiosNameFromDNS(string LDAPPath)
		{
			return this.GetNetBiosNameFromDNS(LDAPPath, K2Context.Server);
		}

		public string GetNetBiosNameFromDNS(string LDAPPath, K2Context K2Context)
		{
			string result;
			try
			{
				m_K2Context = K2Context;
				LDAPPath = DSHelper.GetDCName(LDAPPath);
				using (List<Domain>.Enumerator enumerator = DomainHolder.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Domain current = enumerator.Current;
						if (current.Path.ToUpper().IndexOf(LDAPPath.Trim().ToUpper()) > 0)
						{
							result = current.Name + "\\";
							return result;
						}
					}
				}
				result = "";
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw new Exception(ex2.Message);
			}
			return result;
		}

		public string GetDNSNameFromNetBios(string NetBiosName)
		{
			return this.GetDNSNameFromNetBios(NetBiosName, K2Context.Server);
		}

		/// <summary>
		/// Returns the Path of the first Domain whose Name equals NetBiosName, both trimmed and
		/// compared in upper case, or an empty string. GetUser treats the empty result as an
		/// unknown domain and throws. As a side effect, m_K2Context takes the given context.
		/// </summary>
		public string GetDNSNameFromNetBios(string NetBiosName, K2Context K2Context)
		{
			string result;
			try
			{
				m_K2Context = K2Context;
				using (List<Domain>.Enumerator enumerator = DomainHolder.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Domain current = enumerator.Current;
						if (string.Compare(current.Name.Trim().ToUpper(), NetBiosName.ToUpper().Trim(), false) == 0)
						{
							result = current.Path;
							return result;
						}
					}
				}
				result = "";
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw new Exception(ex2.Message);
			}
			return result;
		}

		/// <summary>
		/// Escapes a value for use in an LDAP search filter. Backslashes are replaced first, so the
		/// backslashes added for *, ( and ) are not escaped again; a*(b) becomes a\2A\28b\29. Only
		/// the exact text NUL becomes \00, and one leading and one trailing space each become \20.
		/// Any exception returns the input unchanged.
		/// </summary>
		public static string EscapeFilterChars(string dn)
		{
			string result;
			try
			{
				string text = dn;
				if (Strings.InStr(text, "\\", CompareMethod.Binary) != 0)
				{
					text = text.Replace("\\", "\\5C");
				}
				if (Strings.InStr(text, "*", CompareMethod.Binary) != 0)
				{
					text = text.Replace("*", "\\2A");
				}
				if (Strings.InStr(text, "(", CompareMethod.Binary) != 0)
				{
					text = text.Replace("(", "\\28");
				}
				if (Strings.InStr(text, ")", CompareMethod.Binary) != 0)
				{
					text = text.Replace(")", "\\29");
				}
				if (text.Equals("NUL"))
				{
					text = text.Replace("NUL", "\\00");
				}
				if (text.StartsWith(" "))
				{
					text = "\\20" + text.Substring(1);
				}
				if (text.EndsWith(" "))
				{
					text = text.Substring(0, text.Length - 1) + "\\20";
				}
				result = text;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				result = dn;
				ProjectData.ClearProjectError();
			}
			return result;
		}

		public static string EscapeSlash(string s)
		{
			string result;
			try
			{
				if (Operators.CompareString(s, string.Empty, false) != 0)
				{
					string lDAPPath = DSHelper.GetLDAPPath(s);
					string input = s;
					input = DSHelper.GetDNFromLDAPPath(lDAPPath, s);
					if (input.IndexOf("/") > 0)
					{
						input = input.ToString().Replace("/", "\\2F");
					}
					s = lDAPPath + input;
				}
				result = s;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				result = s;
				ProjectData.ClearProjectError();
			}
			return result;
		}

		/// <summary>
		/// Escapes only one leading and one trailing space as \20, so "  a " becomes "\20 a\20". A
		/// null value throws inside the try and is returned as null.
		/// </summary>
		public static string EscapeUserGroupName(string value)
		{
			string result;
			try
			{
				if (value.StartsWith(" "))
				{
					value = "\\20" + value.Substring(1);
				}
				if (value.EndsWith(" "))
				{
					value = value.Substring(0, value.Length - 1) + "\\20";
				}
				result = value;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				result = value;
				ProjectData.ClearProjectError();
			}
			return result;
		}

		/// <summary>
		/// Delegates to the library's LDAPPath type and rethrows its exceptions unchanged.
		/// </summary>
		public static string GetDomainNameFromLDAP(string ldapPath)
		{
			string result;
			try
			{
				result = new SourceCode.Security.ADManager.LDAPPath(ldapPath).GetDomainName();
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw ex2;
			}
			return result;
		}

		/// <summary>
		/// Maps a path to the configured NetBIOS name plus a backslash, or returns null when
		/// nothing matches. The path is upper-cased and cut to begin at its first DC=. With several
		/// components, a Domain matches when its own path, cut the same way, equals the given one
		/// after one trailing backslash is removed. A single component such as DC=SALES\ is instead
		/// compared by value with the first component value of each Domain path. Exceptions, such
		/// as one from a component without '=', are rethrown.
		/// </summary>
		public static string GetDomainNameFromLDAPAndDomainHolder(string ldapPath, List<Domain> holder)
		{
			string result;
			try
			{
				if (ldapPath.ToUpper().Contains("LDAP://"))
				{
					ldapPath = ldapPath.ToUpper().Substring(7);
				}
				if (ldapPath.ToUpper().Contains("DC="))
				{
					ldapPath = ldapPath.ToUpper().Substring(ldapPath.ToUpper().IndexOf("DC="));
				}
				if (ldapPath.Contains(","))
				{
					string[] array = ldapPath.Split(new char[]
					{
						','
					});
					checked
					{
						for (int i = 0; i <= array.Length - 1; i++)
						{
							string[] array2 = array[i].Split(new char[]
							{
								'='
							});
							if (array2[1] != null & string.Compare(array[1], "", false) != 0)
							{
								foreach (Domain current in holder)
								{
									string value = string.Empty;
									string text = current.Path;
									if (text.ToUpper().Contains("DC="))
									{
										text = text.ToUpper().Substring(text.ToUpper().IndexOf("DC="));
									}
									if (text.Contains(","))
									{
										string[] array3 = text.Split(new char[]
										{
											','
										});
										for (int j = 0; j <= array3.Length - 1; j++)
										{
											string[] array4 = array3[j].Split(new char[]
											{
												'='
											});
											if (array4[1] != null & string.Compare(array4[1], "", false) != 0)
											{
												string text2 = ldapPath;
												if (text2.EndsWith("\\"))
												{
													text2 = text2.Substring(0, text2.Length - 1);
												}
												if (string.Compare("LDAP://" + text, "LDAP://" + text2, false) == 0)
												{
													value = array4[1];
													break;
												}
											}
										}
									}
									else
									{
										string[] array5 = text.Split(new char[]
										{
											'='
										});
										for (int k = 0; k <= array5.Length - 1; k++)
										{
											if (array5[1] != null & string.Compare(array5[1], "", false) != 0)
											{
												string text3 = ldapPath;
												if (text3.EndsWith("\\"))
												{
													text3 = text3.Substring(0, text3.Length - 1);
												}
												if (string.Compare("LDAP://" + text, "LDAP://" + text3, false) == 0)
												{
													value = array5[1];
													break;
												}
											}
										}
									}
									if (string.Compare(value, array2[1], false) == 0)
									{
										result = current.Name + "\\";
										return result;
									}
								}
							}
						}
						result = null;
						return result;
					}
				}
				string[] array6 = ldapPath.Split(new char[]
				{
					'='
				});
				if (array6[1] != null)
				{
					if (array6[1].EndsWith("\\"))
					{
						array6[1] = array6[1].Replace("\\", "");
					}
					foreach (Domain current2 in holder)
					{
						string value2 = string.Empty;
						string text4 = current2.Path;
						if (text4.ToUpper().Contains("DC="))
						{
							text4 = text4.ToUpper().Substring(text4.ToUpper().IndexOf("DC="));
						}
						if (text4.Contains(","))
						{
							string[] array7 = text4.Split(new char[]
							{
								','
							});
							for (int i2 = 0; i2 <= array7.Length - 1; i2++)
							{
								string[] array8 = array7[i2].Split(new char[]
								{
									'='
								});
								if (array8[1] != null & string.Compare(array8[1], "", false) != 0)
								{
									value2 = array8[1];
									break;
								}
							}
						}
						else
						{
							string[] array9 = text4.Split(new char[]
							{
								'='
							});
							for (int j2 = 0; j2 <= array9.Length - 1; j2++)
							{
								if (array9[1] != null & string.Compare(array9[1], "", false) != 0)
								{
									value2 = array9[1];
									break;
								}
							}
						}
						if (string.Compare(value2, array6[1], false) == 0)
						{
							result = current2.Name + "\\";
							return result;
						}
					}
				}
				result = null;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				throw ex2;
			}
			return result;
		}
	}
}
