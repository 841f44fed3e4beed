using System;
using System.Collections.Generic;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Client.Properties;

using System.Collections;

namespace SourceCode.Security.UserRoleManager.Client
{
	/// <summary>
	/// Server side object to manipulate K2 Users and Groups. This object wraps a set of UserRoleManager 
	/// methods defined in the runtime object that this class inherits from. Use this object to find and resolve
	/// K2 Users and Groups
	/// </summary>
	public class UserRoleManagerServer : BaseAPI
	{
		
		
		/// <summary>
		/// Type name of the server-side object every RemoteSessionCall in this class is sent to.
		/// </summary>
		private const string  SERVER_TYPE_NAME = "SourceCode.Security.UserRoleManager.Runtime.UserRoleManagerServer";


		/// <summary>
		/// Returns a user, case insensitive lookup is used to locate the user, into workspace you will need to resolve the
		/// FQN using the GetLabel functions.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="labelName">security label FQDN eg. K2:This.Test</param>
		/// <param name="extraData">extraData for retrieving more User properties like SecuityCertificates</param>
		/// <returns></returns>
		public IUser GetUser(string name, string labelName, string extraData) 
		{
			string FQName = string.Empty;
			// A name that holds ':' is taken as already fully qualified and labelName is ignored;
			// otherwise labelName is put in front, so label "CALRELIO" and name "jdoe" give
			// "CALRELIO:jdoe".
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException(Properties.Resources.errorNameParamNotNullEmpty);
			}
			else {

				//Check to see if the FQN is passed in.
				if (name.Contains(":"))
				{
					FQName = name;
				} else if (!string.IsNullOrEmpty(labelName))
				{
					FQName = labelName + ":" + name;
				} else {
					throw new ArgumentException(Resources.errorFQNFormatLabelNameIncorrect);
				}				
			}
			try
			{
				object[] param = new object[2];
				bool[] byRef = new bool[2]{false,false};

				param[0] = FQName;
				byRef[0] = false;
				// A null extraData is sent as an empty string with its byRef flag set, while a
				// supplied value goes by value; the flags array must stay the same length as
				// param.
				if (extraData == null)
				{
					param[1] = string.Empty;
					byRef[1] = true;
				}else {
					param[1] = extraData;
					byRef[1] = false;
				}
				// An empty or null reply means no user was found and gives null rather than an
				// exception.
				string retVal = (string)RemoteSessionCall(SERVER_TYPE_NAME, "GetUser", param, byRef);
				if (!string.IsNullOrEmpty(retVal))
				{
					User oUser = new User(retVal);
					if (oUser.Properties.ContainsKey("UserCertificate"))
					{
						// The server sends every certificate in one string, each in base64 and
						// separated by "BREAKHERE"; empty pieces are dropped, so "QUJD" +
						// "BREAKHERE" + "REVG" gives two byte arrays.
						string[] splitter = { "BREAKHERE" };
						string[] certificatepart = oUser.Properties["UserCertificate"].ToString().Split(splitter, StringSplitOptions.RemoveEmptyEntries);
						List < byte[] > lstByteCert = new List<byte[]>();
						foreach (string part in certificatepart)
						{
							// Convert.FromBase64String throws FormatException on a piece that is
							// not valid base64, and the whole lookup fails.
							byte[] bytes = Convert.FromBase64String(part);
							lstByteCert.Add(bytes);
						}
						// After this the UserCertificate property holds a List of byte arrays, not
						// the string the server sent.
						oUser.Properties["UserCertificate"] = lstByteCert;
					}
					return oUser;
				}
				else return null;
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Returns a user, case insensitive lookup is used to locate the user, into workspace you will need to resolve the
		/// FQN using the GetLabel functions.
		/// </summary>
		/// <param name="FQN"></param>
		/// <param name="extraData">extraData for retrieving more User properties like SecuityCertificates</param>
		/// <returns></returns>
		public IUser GetUser(string FQN, string extraData) 
		{
			// Unlike the three-argument overload this one insists on a ':' and throws
			// ArgumentException without one; a null FQN throws NullReferenceException.
			ValidateFQN(FQN);
			return GetUser(FQN, string.Empty, extraData);
		}

		/// <summary>
		/// Method to retrieve the Users Certificate information
		/// </summary>
		/// <param name="FQN">FQN of the User</param>
		/// <returns>Returns the Users Certificates, otherwise null</returns>
		public List<byte[]> GetUserCertificates(string FQN)
		{
			try
			{
				// A null or empty FQN throws a plain Exception with an empty message, not an
				// ArgumentException.
				if (string.IsNullOrEmpty(FQN))
				{
					throw new Exception("");
				}
				object[] param = new object[1];
				param[0] = FQN;
				return (System.Collections.Generic.List<byte[]>)RemoteSessionCall(SERVER_TYPE_NAME, "GetUserCertificates", param);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Returns a group, case insensitive lookup is used to locate the group, into workspace you will need to resolve the
		/// FQN using the GetLabel functions.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="labelName">security label FQDN eg. K2:This.Test</param>
		/// <param name="extraData">extraData for retrieving more Group properties</param>
		/// <returns></returns>
		public IGroup GetGroup(string name, string labelName, string extraData) 
		{			
			string FQName = string.Empty;
			// Same name rules as GetUser: a name holding ':' is used as is, otherwise labelName
			// and ':' are put in front, and with neither an ArgumentException is thrown.
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException(Properties.Resources.errorNameParamNotNullEmpty);
			}
			else {

				//Check to see if the FQN is passed in.
				if (name.Contains(":"))
				{
					FQName = name;
				} else if (!string.IsNullOrEmpty(labelName))
				{
					FQName = labelName + ":" + name;
				} else {
					throw new ArgumentException(Resources.errorFQNFormatLabelNameIncorrect);
				}
			}

			try 
			{
				object[] param = new object[2];
				bool[] byRef = new bool[2]{false,false};

				param[0] = FQName;
				byRef[0] = false;
				// A null extraData is sent as an empty string flagged byRef, matching GetUser.
				if (extraData == null)
				{
					param[1] = string.Empty;
					byRef[1] = true;
				}else {
					param[1] = extraData;
					byRef[1] = false;
				}				

				string retVal = (string)RemoteSessionCall(SERVER_TYPE_NAME,"GetGroup",param,byRef);
				if (!string.IsNullOrEmpty(retVal))
				{
					return new Group(retVal);
				}
				else return null;
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Returns a group, case insensitive lookup is used to locate the group, into workspace you will need to resolve the
		/// FQN using the GetLabel functions.
		/// </summary>
		/// <param name="FQN"></param>
		/// <param name="extraData">extraData for retrieving more Group properties</param>
		/// <returns></returns>
		public IGroup GetGroup(string FQN, string extraData) 
		{
			// Requires a ':' in FQN and throws ArgumentException without one.
			ValidateFQN(FQN);
			return GetGroup(FQN,string.Empty,extraData);
		}

		/// <summary>
		/// Query users based on a referential list of properties that will be examined for matches. Example, query for a user
		/// who has 'John' in the FirstName and has 'Doe' in the LastName. Users are returned if any of properties return true,
		/// if more that one user is returned, only the first one is returned. You will need to check the UserCollection to resolve
		/// the user that satisfies the query best. This method is ideal to return a specific user.
		/// </summary>
		/// <param name="groupName">Specific group to include in the query</param>
		/// <param name="properties">Dictionary list of referential properties</param>
		/// <param name="labelName">Security Label name that you are querying into K2:Process Host Server</param>
		/// <returns></returns>
		public IUserCollection FindUsers(string groupName, IDictionary<string, object> properties, string labelName)
		{
			if (string.IsNullOrEmpty(labelName))
			{
				throw new ArgumentException(Resources.errorLabelNameNotNullOrEmpty);
			}

			// The server takes the SCNULL marker in place of null, so a null groupName and null
			// property values are replaced with it before the call.
			if (groupName == null)
			{
				groupName = Resources.SCNULL;
			}

			Dictionary<string, object> _filteredProperties = new Dictionary<string, object>();
			// properties must not be null; it is copied into a new Dictionary so the caller's
			// dictionary is never changed.
			foreach (string key in properties.Keys)
			{
				if (properties[key] == null)
				{
					_filteredProperties.Add(key, Resources.SCNULL);
				}
				else {
					_filteredProperties.Add(key, properties[key]);
				}
			}

			object[] param = new object[3] { groupName, _filteredProperties, labelName };
			string groupCollection = (string)RemoteSessionCall(SERVER_TYPE_NAME, "FindUsers", param);

			// An empty reply gives null, not an empty collection.
			if (!string.IsNullOrEmpty(groupCollection))
			{
				return UserCollection.Deserialize(groupCollection);
			}
			else return null;
		}

		/// <summary>
		/// Query users based on a referential list of properties that will be examined for matches. Example, query for a user
		/// who has 'John' in the FirstName and has 'Doe' in the LastName. Users are returned if any of properties return true,
		/// if more that one user is returned, only the first one is returned. You will need to check the UserCollection to resolve
		/// the user that satisfies the query best. This method is ideal to return a specific user.
		/// </summary>
		/// <param name="groupName">Specific group to include in the query</param>
		/// <param name="properties">Dictionary list of referential properties</param>
		/// <param name="labelName">Security Label name that you are querying into K2:Process Host Server</param>
		/// <param name="extraData">Query extraData for user properties like SecurityCertificates</param>
		/// <returns></returns>
		public IUserCollection FindUsers(
			string groupName, 
			IDictionary<string, object> properties, 
			string labelName, 
			string extraData
			)
		{
			if (string.IsNullOrEmpty(labelName))
			{
				throw new ArgumentException(Resources.errorLabelNameNotNullOrEmpty);
			}

			if (groupName == null)
			{
				groupName = Resources.SCNULL;
			}

			Dictionary<string, object> _filteredProperties = new Dictionary<string, object>();
			foreach (string key in properties.Keys)
			{
				if (properties[key] == null)
				{
					_filteredProperties.Add(key, Resources.SCNULL);
				}
				else {
					_filteredProperties.Add(key, properties[key]);
				}
			}

			// A null extraData is also replaced with the SCNULL marker, so four arguments are
			// always sent.
			if (extraData == null)
			{
				extraData = Resources.SCNULL;
			}

			object[] param = new object[4] { groupName, _filteredProperties, labelName, extraData };
			string groupCollection = (string)RemoteSessionCall(SERVER_TYPE_NAME, "FindUsers", param);

			if (!string.IsNullOrEmpty(groupCollection))
			{
				return UserCollection.Deserialize(groupCollection);
			}
			else return null;
		}

		/// <summary>
		/// Query for groups based on a referential list of properties that will be examined for matches. Users are returned if any of properties return true.
		/// This method is ideal to return a specific group.
		/// </summary>
		/// <param name="userName">Specific user to include in the query</param>
		/// <param name="properties">Dictionary list of referential properties</param>
		/// <param name="labelName">Security Label name that you are querying into K2:Process Host Server</param>
		/// <returns></returns>
		public IGroupCollection FindGroups(string userName, IDictionary<string, object> properties, string labelName)
		{
			// Any failure here, a missing labelName included, is swallowed and returns null, and
			// an empty reply gives an empty collection; the four-argument overload throws instead
			// and gives null for an empty reply.
			try
			{

				if (string.IsNullOrEmpty(labelName))
				{
					throw new ArgumentException(Resources.errorLabelNameNotNullOrEmpty);
				}

				if (userName == null)
				{
					userName = Resources.SCNULL;
				}

				Dictionary<string, object> _filteredProperties = new Dictionary<string, object>();
				foreach (string key in properties.Keys)
				{
					if (properties[key] == null)
					{
						_filteredProperties.Add(key, Resources.SCNULL);
					}
					else {
						_filteredProperties.Add(key, properties[key]);
					}
				}

				object[] param = new object[3] { userName, _filteredProperties, labelName };
				string groupCollection = (string)RemoteSessionCall(SERVER_TYPE_NAME, "FindGroups", param);

				if (!string.IsNullOrEmpty(groupCollection))
				{
					return GroupCollection.Deserialize(groupCollection);
				}
				else return new GroupCollection();
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Query for groups based on a referential list of properties that will be examined for matches. Users are returned if any of properties return true.
		/// This method is ideal to return a specific group.
		/// </summary>
		/// <param name="userName">Specific user to include in the query</param>
		/// <param name="properties">Dictionary list of referential properties</param>
		/// <param name="labelName">Security Label name that you are querying into K2:Process Host Server</param>
		/// <param name="extraData">Query filter extra parameters (SecurityCertificates, etc</param>
		/// <returns></returns>
		public IGroupCollection FindGroups(
			string userName, 
			IDictionary<string, object> properties, 
			string labelName,
			string extraData
			)
		{
			if (string.IsNullOrEmpty(labelName))
			{
				throw new ArgumentException(Resources.errorLabelNameNotNullOrEmpty);
			}

			// Null userName, property values and extraData are all sent as the SCNULL marker.
			if (userName == null)
			{
				userName = Resources.SCNULL;
			}

			Dictionary<string, object> _filteredProperties = new Dictionary<string, object>();
			foreach (string key in properties.Keys)
			{
				if (properties[key] == null)
				{
					_filteredProperties.Add(key, Resources.SCNULL);
				}
				else {
					_filteredProperties.Add(key, properties[key]);
				}
			}

			if (extraData == null)
			{
				extraData = Resources.SCNULL;
			}

			object[] param = new object[4] { userName, _filteredProperties, labelName, extraData };
			string groupCollection = (string)RemoteSessionCall(SERVER_TYPE_NAME, "FindGroups", param);

			if (!string.IsNullOrEmpty(groupCollection))
			{
				return GroupCollection.Deserialize(groupCollection);
			}
			else return null;
		}

		/// <summary>
		/// returns a Dictionary object with all K2Group properties supported by the underlying Security Label Provider. 
		/// The key corresponds to Colum Name, with the associated value	corresponding to the property localized display name.
		/// </summary>
		/// <param name="labelName"></param>
		/// <returns> A Dictionary object with all K2Group properties supported by the underlying Security Label Provider. </returns>
		public Dictionary<string,string> QueryGroupProperties(string labelName)
		{
			if (string.IsNullOrEmpty(labelName)) 
			{
				throw new ArgumentException(Resources.errorLabelNameNotNullOrEmpty);
			}

			// The reply is cast straight to a Dictionary of strings, so any other reply type
			// throws InvalidCastException.
			return (Dictionary<string, string>)RemoteSessionCall(SERVER_TYPE_NAME,"QueryGroupProperties",new object[]{labelName});
		}

		/// <summary>
		/// returns a Dictionary object with all K2 User properties supported by the underlying Security Label Provider. 
		/// The key corresponds to Colum Name, with the associated value corresponding to the property localized display name.
		/// </summary>
		/// <param name="labelName"></param>
		/// <returns> A Dictionary object with all K2Group User supported by the underlying Security Label Provider. </returns>
		public Dictionary<string, string> QueryUserProperties(string labelName)
		{
			if (string.IsNullOrEmpty(labelName))
			{
				throw new ArgumentException(Resources.errorLabelNameNotNullOrEmpty);
			}
			return (Dictionary<string, string>)RemoteSessionCall(SERVER_TYPE_NAME, "QueryUserProperties", new object[] { labelName });
		}

		/// <summary>
		/// Returns an array of labels registered with SmartObjects.That are registered with SMO and marked for Authentication 
		/// </summary>
		/// <returns>string Array of labels registered with SmartObjects</returns>
		public string[] GetLabels() 
		{
			// No arguments are sent, so null is passed in place of the parameter array.
			return (string[])RemoteSessionCall(SERVER_TYPE_NAME,"GetLabels",null);
		}
				
		/// <summary>
		/// Returns an array of labels registered with SmartObjects that marked for Authentication 
		/// </summary>
		///<returns>Returns an array of labels registered with SmartObjects that marked for Authentication. If none exist and empty array is returned.</returns>
		public string[] GetAuthLabels() 
		{
			return (string[])RemoteSessionCall(SERVER_TYPE_NAME,"GetAuthLabels",null);
		}

        /// <summary>
        /// Retrieve LabelProvider categorized by Security Label Name
        /// </summary>
        /// <param name="securityLabel"></param>
        /// <returns>return LabelProvider associated with security label.</returns>
        public string GetLabelProvider(string securityLabel)
		{
			try
			{
				// securityLabel is not checked here and is sent as given, null included.
				object[] param = new object[] { securityLabel };
				return (string)RemoteSessionCall(SERVER_TYPE_NAME, "GetLabelProvider", param);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Returns the default Security Lable name installed. 
		/// </summary>
		/// <returns>default Security Label name for K2:Process Host Server</returns>
		public string GetDefaultLabelName() 
		{
			return (string)RemoteSessionCall(SERVER_TYPE_NAME,"GetDefaultLabelName",null);
		}

		/// <summary>
		/// Format a name. Lower cases it, strips out non recommended chars (like spaces )
		/// </summary>
		/// <param name="name">name to format</param>
		/// <param name="labelName">Label registered with smart Objects and Auth via,GetAuthLabels</param>
		/// <returns></returns>
		
		public string FormatItemName(string name, string labelName) 
		{
			if (string.IsNullOrEmpty(labelName))
			{
				throw new ArgumentException(Resources.errorLabelNameNotNullOrEmpty);
			}

			// name is sent as given, null included; only labelName is checked.
			object[] param = new object[2] {name,labelName};
			return (string)this.RemoteSessionCall(SERVER_TYPE_NAME,"FormatItemName",param);

		}

		/// <summary>
		/// Resolves a lost of Roles / Groups, and returns a big list of all the users.
		/// This method returns a list of users in a raw format, the syntax is {CODE}{FQDN}{DELIMITER}. 
		/// Possible codes include U for user, G for group, R for role. Users can be added to the list by 
		/// code and format. Typically this method is useful if you want the K2 Server to walk lists or form 
		/// off users that may not be known.
		/// </summary>
		/// <param name="labelName"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public ArrayList ResolveQueue(string labelName, string data) {
			if (string.IsNullOrEmpty(labelName))
			{
				throw new ArgumentException(Resources.errorLabelNameNotNullOrEmpty);
			}
			object[] param = new object[2] {labelName,data};
			return (ArrayList)this.RemoteSessionCall(SERVER_TYPE_NAME,"ResolveQueue",param);
		}

		/// <summary>
		/// Resolves a lost of Roles / Groups, and returns a big list of all the users. The call returns a UserCollection. The system
		/// will execute a hierarchical lookup on all roles specified. This call is slower then using the underlying string function
		/// as the Method must perform a K2 Host Server Lookup to resolve the matching users by their FQN. If you only need a 
		/// list of names, used the alternate ResolveQueueEx method instead.
		/// </summary>
		/// <param name="roleName"></param>
		/// <returns></returns>
		public IUserCollection ResolveQueue(string roleName) {

			// The check is on roleName, though the message raised speaks of labelName.
			if (String.IsNullOrEmpty(roleName)) 
			{
				throw new ArgumentException(Resources.errorLabelNameNotNullOrEmpty);
			}
			object[] param = new object[1] {roleName};
			string oResultData = (string)this.RemoteSessionCall(SERVER_TYPE_NAME,"ResolveQueue",param);

			if (!string.IsNullOrEmpty(oResultData))
			{
				return UserCollection.Deserialize(oResultData);
			}
			else return null;
		}

		/// <summary>
		/// Resolves a lost of Roles / Groups, and returns a big list of all the users. The call returns a UserCollection. The system
		/// will execute a hierarchical lookup on all roles specified. This call is slower then using the underlying string function
		/// as the Method must perform a K2 Host Server Lookup to resolve the matching users by their FQN. If you only need a 
		/// list of names, used the alternate ResolveQueueEx method instead.
		/// </summary>
		/// <param name="roleName"></param>
		/// <param name="useCache"></param>
		/// <returns></returns>
		public IUserCollection ResolveQueue(string roleName, bool useCache) 
		{
			if (string.IsNullOrEmpty(roleName))
			{
				throw new ArgumentException(Resources.errorLabelNameNotNullOrEmpty);
			}
			// useCache is sent as a second argument, which is all that tells this call apart from
			// the one-argument overload on the server.
			object[] param = new object[2] {roleName,useCache};
			string oResultData = (string)this.RemoteSessionCall(SERVER_TYPE_NAME,"ResolveQueue",param);

			if (!string.IsNullOrEmpty(oResultData))
			{
				return UserCollection.Deserialize(oResultData);
			}
			else return null;
		}

		/// <summary>
		/// Resolves a lost of Roles / Groups, and returns a big list of all the users. The call returns an array of FQNs. The system
		/// will execute a hierarchical lookup on all roles specified.  If you need a 
		/// list of IUsers, use the ResolveQueue method.
		/// </summary>
		/// <param name="roleName"></param>
		/// <returns></returns>
		public string[] ResolveQueueEx(string roleName) 
		{
			// Every failure, a missing roleName included, is swallowed and returns null, so null
			// can mean bad input, a failed call or no users.
			try
			{
				if (String.IsNullOrEmpty(roleName))
				{
					throw new ArgumentException(Resources.errorLabelNameNotNullOrEmpty);
				}
				object[] param = new object[1] { roleName };
				string[] oResultData = (string[])this.RemoteSessionCall(SERVER_TYPE_NAME, "ResolveQueueEx", param);

				return oResultData;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Resolves a lost of Roles / Groups, and returns a big list of all the users. The call returns a list of FQNs. The system
		/// will execute a hierarchical lookup on all roles specified.  If you need a 
		/// list of IUsers, use the ResolveQueue method.
		/// </summary>
		/// <param name="roleName"></param>
		/// <param name="useCache"></param>
		/// <returns></returns>
		public List<string> ResolveQueueEx(string roleName, bool useCache)
		{
			// As in the other ResolveQueueEx, any failure becomes null; the reply must be a List
			// of strings or the cast fails and also gives null.
			try
			{
				if (String.IsNullOrEmpty(roleName))
				{
					throw new ArgumentException(Resources.errorLabelNameNotNullOrEmpty);
				}
				object[] param = new object[2] { roleName, useCache };
				List<string> oResultData = (List<string>)this.RemoteSessionCall(SERVER_TYPE_NAME, "ResolveQueueEx", param);

				return oResultData;
			}
			catch
			{
				return null;
			}
		}


		public List<string> GetGroupMembershipChangeSet(string groupName, DateTime timeStamp, ChangeSetType changeType) 
		{

			// The change type is sent as its int value, so the numbers in ChangeSetType must match
			// what the server expects.
			object[] param = new object[3] {groupName, timeStamp, (int)changeType};
			return (List<string>)this.RemoteSessionCall(SERVER_TYPE_NAME,"GetGroupMembershipChangeSet", param);
		}

		public enum ChangeSetType {
			Added = 0,
			Removed = 1,
			All = 2
		}

		/// <summary>
		/// Only checks for a ':'; a null FQN throws NullReferenceException instead of
		/// ArgumentException.
		/// </summary>
		private void ValidateFQN(string FQN) 
		{
			if (!FQN.Contains(":"))
			{
				throw new ArgumentException(Resources.errorFQNIncorrectFormat);
			}
        }

    }
}
