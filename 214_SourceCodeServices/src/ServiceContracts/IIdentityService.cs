/*
 * WCF user-lookup contract using XmlSerializer, with three read-only HTTP GET operations: list all
 * users, fetch one user, and search users. All of them declare Failure faults. The list and search
 * operations return UserCollection and register the Atom feed formatter. The single-user lookup
 * registers the Atom item formatter.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using SourceCode.Services.DataContracts;

namespace SourceCode.Services.ServiceContracts
{
	[ServiceContract(Namespace = "http://schemas.k2.example/user/d1")]
	[XmlSerializerFormat]
	public interface IIdentityService
	{
		#region GetAllUsers
		/// <summary>
		/// A GET on "Users" with no parameters returns every user the service exposes.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(Failure))]
		[WebGet(UriTemplate="Users", ResponseFormat = WebMessageFormat.Xml)]
		[ServiceKnownType(typeof(Atom10FeedFormatter))]
		UserCollection GetAllUsers();
		#endregion

        #region GetUser
        /// <summary>
        /// The key sits inside parentheses in the path: a GET on "Users(abc)" binds fqn to "abc".
        /// It is a string because path-segment variables in a UriTemplate bind only to strings.
        /// </summary>
        [OperationContract]
		[FaultContract(typeof(Failure))]
        [WebGet(UriTemplate = "Users({fqn})", ResponseFormat = WebMessageFormat.Xml)]
        [ServiceKnownType(typeof(Atom10ItemFormatter))]
        User GetUser(string fqn);
        #endregion

		#region SearchUsers
		/// <summary>
		/// Search for one or more users.
		/// </summary>
		/// <param name="username">
		/// The username.</param>
		/// <param name="displayName">
		/// The display Name.</param>
		/// <param name="email">
		/// The email.</param>
		/// <param name="manager">
		/// Manager.</param>
		/// <returns>
		/// UserCollection</returns>
		[OperationContract]
		[FaultContract(typeof(Failure))]
		[WebGet(UriTemplate = "Users/SearchForUsers?username={username}&displayName={displayName}&email={email}&manager={manager}", 
			ResponseFormat = WebMessageFormat.Xml)]
		[ServiceKnownType(typeof(Atom10FeedFormatter))]
        UserCollection SearchUsers(string username, string displayName, string email, string manager);
		#endregion
	}
}
