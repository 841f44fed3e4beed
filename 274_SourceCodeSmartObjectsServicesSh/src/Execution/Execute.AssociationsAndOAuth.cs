/*
 * Builds SmartObject filters for user and group lookups, writes authentication failures into
 * result columns of a data row, creates or replaces OAuth resources and their parameter values,
 * and gathers SmartObjects into list, choice and relationship maps. When an OAuth sign-in is
 * needed and a return URI is given, the session state is reloaded from the host server database,
 * given that return URI, and saved again under the same session id. Both association methods call
 * SetSmartObjectDefaultMethods before handing their four maps to SetAssociations in one final
 * call.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Exceptions;
using SourceCode.Logging;
using SourceCode.Security.OAuth;
using SourceCode.SharePoint15;
using SourceCode.SharePoint15.EventBus;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Operations;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IdentityModel;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Net.Cache;
using System.Net.Http;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Web;
using File = Microsoft.SharePoint.Client.File;
using ServiceObject = SourceCode.SmartObjects.Authoring.ServiceObject;
using S=SourceCode.SharePoint15.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
	public partial class Execute
	{
		/// <summary>
		/// Returns null unless the original filter holds at least one Name, one DisplayName and one
		/// Email value; only the first value of each is used. For example, Name "jo", DisplayName
		/// "Jo" and Email "jo" become (UserLogInName contains "jo" OR UserTitle contains "Jo") OR
		/// UserEmail contains "jo".
		/// </summary>
		private static Filter CreateUsersInGroupFilter(Filter originalFilter)
		{
			List<ValueExpression> valueExpressionList = FilterObjects.GetValuesByPropertyName(originalFilter, "Name").ToList<ValueExpression>();
			List<ValueExpression> valueExpressionList2 = FilterObjects.GetValuesByPropertyName(originalFilter, "DisplayName").ToList<ValueExpression>();
			List<ValueExpression> valueExpressionList3 = FilterObjects.GetValuesByPropertyName(originalFilter, "Email").ToList<ValueExpression>();
			// A filter on Name alone yields null here, because all three properties are required.
			if (valueExpressionList.Count == 0 || valueExpressionList2.Count == 0 || valueExpressionList3.Count == 0)
			{
				return null;
			}
			PropertyExpression PropertyExpression = new PropertyExpression("UserLogInName", valueExpressionList.First<ValueExpression>().Type);
			ValueExpression valueExpression = new ValueExpression(valueExpressionList.First<ValueExpression>().Value, valueExpressionList.First<ValueExpression>().Type);
			Contains lhs = new Contains(PropertyExpression, valueExpression);
			PropertyExpression propertyExpression = new PropertyExpression("UserTitle", valueExpressionList2.First<ValueExpression>().Type);
			valueExpression = new ValueExpression(valueExpressionList2.First<ValueExpression>().Value, valueExpressionList2.First<ValueExpression>().Type);
			Contains lhs2 = new Contains(propertyExpression, valueExpression);
			PropertyExpression = new PropertyExpression("UserEmail", valueExpressionList3.First<ValueExpression>().Type);
			valueExpression = new ValueExpression(valueExpressionList3.First<ValueExpression>().Value, valueExpressionList3.First<ValueExpression>().Type);
			Contains lhs3 = new Contains(PropertyExpression, valueExpression);
			return new Or(new Or(lhs, lhs2), lhs3);
		}

		/// <summary>
		/// Uses only the first Name value from the original filter and returns null when there is
		/// none. The caller picks the property to match, and the match is a Contains test rather
		/// than equality.
		/// </summary>
		private static Filter CreateGroupsFilter(Filter originalFilter, string nameProperty)
		{
			ValueExpression valueExpression = FilterObjects.GetValuesByPropertyName(originalFilter, "Name").FirstOrDefault<ValueExpression>();
			if (valueExpression == null)
			{
				return null;
			}
			PropertyExpression lhs = new PropertyExpression(nameProperty, valueExpression.Type);
			ValueExpression rhs = new ValueExpression(valueExpression.Value, valueExpression.Type);
			return new Contains(lhs, rhs);
		}

		/// <summary>
		/// Only the AuthRequired and AuthException codes write to the row; a row with any other
		/// code is left unchanged.
		/// </summary>
		private static void HandleAuthException(string authRequiredReturnUri, ref DataRow row, AuthenticationException authEx)
		{
			if (authEx.ExceptionCode == AuthExceptionCode.AuthRequired)
			{
				row["k2_Int_Result"] = "AuthRequired";
				// With no return URI, the sign-in URL carried in CustomData is passed back as it
				// is.
				if (string.IsNullOrEmpty(authRequiredReturnUri))
				{
					row["k2_Int_OAuth_AuthRequired"] = authEx.CustomData;
					return;
				}
				// Without a state parameter preceded by "&", no session state can be updated, so
				// the row keeps only the AuthRequired result and gets no sign-in URL.
				if (!authEx.CustomData.Contains("&state="))
				{
					return;
				}
				Uri uri = new Uri(authEx.CustomData);
				// The state value must be a GUID, because the Guid constructor throws on any other
				// text.
				Guid stateId = new Guid(HttpUtility.ParseQueryString(uri.Query)["state"]);
				OAuthManagement oauthManagement = new OAuthManagement();
				oauthManagement.CreateConnection();
				oauthManagement.Connection.Open(Execute._hostServerConnectionString);
				try
				{
					// Saving under the session's own id keeps the session intact; only the return
					// URI used after sign-in changes.
					OAuthSessionState oauthSessionState = oauthManagement.GetOAuthSessionState(stateId);
					oauthSessionState.OAuthState.ReturnUri = authRequiredReturnUri;
					oauthManagement.AddOAuthSessionState(oauthSessionState, oauthSessionState.SessionId);
					// Keeps the part before '?' and appends the query as re-encoded by
					// ParseQueryString, so the URL is rebuilt from its parsed parameters.
					row["k2_Int_OAuth_AuthRequired"] = uri.AbsoluteUri.Split(new char[]
					{
						'?'
					})[0] + "?" + HttpUtility.ParseQueryString(uri.Query).ToString();
				}
				finally
				{
					// The connection is closed even if loading or saving the session state throws.
					oauthManagement.Connection.Close();
				}
				return;
			}
			else if (authEx.ExceptionCode == AuthExceptionCode.AuthException)
			{
				// The exception message is stored so the caller can report why authentication
				// failed.
				row["k2_Int_Result"] = "AuthException";
				row["k2_Int_OAuth_Exception"] = authEx.Message;
			}
		}

		/// <summary>
		/// Passes whatever resource is stored under resourceName to the main overload, which may be
		/// null.
		/// </summary>
		private static Guid ManageOAuthResource(OAuthManagement oauthManagement, string resourceName, string resourceType, string authEndpoint, string tokenEndpoint, bool useHostServerAuthorizationEndpoint)
		{
			return Execute.ManageOAuthResource(oauthManagement, oauthManagement.GetOAuthResource(resourceName), resourceName, resourceType, authEndpoint, tokenEndpoint, useHostServerAuthorizationEndpoint);
		}

		/// <summary>
		/// A resource stored under the old name takes precedence; the new name is tried only when
		/// the old name finds nothing.
		/// </summary>
		private static Guid ManageOAuthResource(OAuthManagement oauthManagement, string oldResourceNameIfExist, string resourceName, string resourceType, string authEndpoint, string tokenEndpoint, bool useHostServerAuthorizationEndpoint)
		{
			OAuthResource oauthResource;
			if ((oauthResource = oauthManagement.GetOAuthResource(oldResourceNameIfExist)) == null)
			{
				oauthResource = oauthManagement.GetOAuthResource(resourceName);
			}
			return Execute.ManageOAuthResource(oauthManagement, oauthResource, resourceName, resourceType, authEndpoint, tokenEndpoint, useHostServerAuthorizationEndpoint);
		}

		/// <summary>
		/// If a resource exists but has a different type (compared ignoring case), its ID is kept,
		/// the old record is removed, and null is passed on so the replacement is saved under the
		/// same ID. Otherwise the new object carries a freshly generated ID. For example, an
		/// existing resource of type "Foo" with a new type of "foo" is not removed.
		/// </summary>
		private static Guid ManageOAuthResource(OAuthManagement oauthManagement, OAuthResource existingResource, string resourceName, string resourceType, string authEndpoint, string tokenEndpoint, bool useHostServerAuthorizationEndpoint)
		{
			Guid guid = Guid.NewGuid();
			if (existingResource != null && !existingResource.ResourceType.Equals(resourceType, StringComparison.OrdinalIgnoreCase))
			{
				guid = existingResource.ResourceID;
				Execute.RemoveOAuthResource(oauthManagement, existingResource);
				existingResource = null;
			}
			return oauthManagement.UpdateOAuthResource(existingResource, new OAuthResource
			{
				ResourceID = guid,
				ResourceType = resourceType,
				ResourceName = resourceName,
				AuthorizationEndpoint = authEndpoint,
				TokenEndpoint = tokenEndpoint,
				UseHostServerAuthorizationEndpoint = useHostServerAuthorizationEndpoint
			});
		}

		/// <summary>
		/// The type parameter must exist for resourceType, because its TypeParameterID is read with
		/// no null check. The current value, looked up by resource name and parameter, may be null
		/// and is passed to the update as the existing value.
		/// </summary>
		private static bool ManageOAuthResourceValue(OAuthManagement oauthManagement, string resourceName, Guid resourceId, string resourceType, string parameterName, string authorizationValue, string tokenValue, string refreshValue)
		{
			OAuthResourceValueEx oauthResourceValue = oauthManagement.GetOAuthResourceValue(resourceName, parameterName);
			OAuthResourceTypeParameter oauthResourceTypeParameter = oauthManagement.GetOAuthResourceTypeParameter(resourceType, parameterName);
			return oauthManagement.UpdateOAuthResourceValue(oauthResourceValue, new OAuthResourceValueEx
			{
				ResourceID = resourceId,
				TypeParameterID = oauthResourceTypeParameter.TypeParameterID,
				AuthorizationValue = authorizationValue,
				TokenValue = tokenValue,
				RefreshValue = refreshValue
			});
		}

		/// <summary>
		/// Each SmartObject of the instance is used only if its service object is still found on
		/// the service instance. ListId must parse as a GUID, and the ListId, AssociationType,
		/// ContentTypeId and Relationships elements are read directly by key.
		/// </summary>
		internal void SetServiceInstanceSmartObjectsAssociations(Guid serviceInstanceId, SmartObjectManagementServer smartObjectManagementServer)
		{
			SmartObjectDefinition smartObjectDefinition;
			ServiceObject serviceObject;
			Guid listId = Guid.Empty;
			string associationType = string.Empty;
			Dictionary<Guid, SmartObjectDefinition> listSmartObjects = new Dictionary<Guid, SmartObjectDefinition>();
			Dictionary<Guid, ServiceObject> listServiceObjects = new Dictionary<Guid, ServiceObject>();
			Dictionary<SmartObjectDefinition, ServiceObject> choiceAssociations = new Dictionary<SmartObjectDefinition, ServiceObject>();
			Dictionary<SmartObjectDefinition, ServiceObject> relationshipAssociations = new Dictionary<SmartObjectDefinition, ServiceObject>();
			try
			{
				foreach (SmartObjectInfo smartObjectInfo in smartObjectManagementServer.GetSmartObjects(serviceInstanceId).SmartObjects)
				{
					if (smartObjectManagementServer.CheckServiceInstanceForServiceObject(smartObjectInfo.ServiceInstanceGuid, smartObjectInfo.ServiceObjectName))
					{
						smartObjectDefinition = SmartObjectDefinition.Create(smartObjectManagementServer.GetSmartObjectDefinition(smartObjectInfo.Guid));
						serviceObject = ServiceObject.Create(smartObjectManagementServer.GetServiceInstanceServiceObject(smartObjectInfo.ServiceInstanceGuid, smartObjectInfo.ServiceObjectName));
						listId = Guid.Parse(serviceObject.Metadata.ServiceElements["ListId"].Value);
						associationType = serviceObject.Metadata.ServiceElements["AssociationType"].Value;
						// List types are matched case-sensitively, and only objects with no
						// content type enter the list maps. Dictionary.Add throws if two such
						// objects share a list id.
						if (associationType.Equals("ListItem") || associationType.Equals("Document") || associationType.Equals("DocumentSet"))
						{
							if (string.IsNullOrEmpty(serviceObject.Metadata.ServiceElements["ContentTypeId"].Value))
							{
								listSmartObjects.Add(listId, smartObjectDefinition);
								listServiceObjects.Add(listId, serviceObject);
							}
						}
						// Choice types are matched ignoring case. A SmartObject can be in a list
						// map, the choice map and the relationship map at once.
						if (associationType.Equals("Choice", StringComparison.OrdinalIgnoreCase) || associationType.Equals("MultiChoice", StringComparison.OrdinalIgnoreCase) || associationType.Equals("OutcomeChoice", StringComparison.OrdinalIgnoreCase))
						{
							choiceAssociations.Add(smartObjectDefinition, serviceObject);
						}
						if (!string.IsNullOrEmpty(serviceObject.Metadata.ServiceElements["Relationships"].Value))
						{
							relationshipAssociations.Add(smartObjectDefinition, serviceObject);
						}
						// The flag depends on the maps filled so far, so once any choice or
						// relationship object is found, it is false for every later one. For
						// objects A (ListItem), B (Choice) and C (ListItem), A gets true and B and
						// C get false.
						this.SetSmartObjectDefaultMethods(smartObjectDefinition, smartObjectManagementServer, choiceAssociations.Count == 0 && relationshipAssociations.Count == 0);
					}
				}
				this.SetAssociations(listSmartObjects, listServiceObjects, choiceAssociations, relationshipAssociations, smartObjectManagementServer);
			}
			finally
			{
				// Clearing the locals does not change what SetAssociations already received, and
				// exceptions still propagate.
				smartObjectDefinition = null;
				serviceObject = null;
				listSmartObjects = null;
				listServiceObjects = null;
				choiceAssociations = null;
				relationshipAssociations = null;
			}
		}

		/// <summary>
		/// Returns the definition whose system name matches smartObjectSystemName ignoring case, or
		/// null if no associated name matches. Names with no SmartObject are skipped, and only the
		/// first match for each generated system name is used.
		/// </summary>
		internal SmartObjectDefinition SetSmartObjectAssociations(string smartObjectSystemName, string siteUrl, List<string> associatedServiceObjects, SmartObjectManagementServer smartObjectManagementServer)
		{
			SmartObjectDefinition result = null;
			SmartObjectDefinition smartObjectDefinition = null;
			ServiceObject serviceObject = null;
			Guid listId = Guid.Empty;
			string systemName = string.Empty;
			SmartObjectInfo smartObjectInfo = null;
			string associationType = string.Empty;
			Dictionary<Guid, SmartObjectDefinition> listSmartObjects = new Dictionary<Guid, SmartObjectDefinition>();
			Dictionary<Guid, ServiceObject> listServiceObjects = new Dictionary<Guid, ServiceObject>();
			Dictionary<SmartObjectDefinition, ServiceObject> choiceAssociations = new Dictionary<SmartObjectDefinition, ServiceObject>();
			Dictionary<SmartObjectDefinition, ServiceObject> relationshipAssociations = new Dictionary<SmartObjectDefinition, ServiceObject>();
			try
			{
				foreach (string serviceObjectName in associatedServiceObjects)
				{
					systemName = ConfigHelper.GenerateSmartObjectSystemName(siteUrl, serviceObjectName);
					SmartObjectExplorer smartObjects = smartObjectManagementServer.GetSmartObjects(systemName);
					if (smartObjects.SmartObjects.Count != 0)
					{
						smartObjectInfo = smartObjects.SmartObjects[0];
						serviceObject = ServiceObject.Create(smartObjectManagementServer.GetServiceInstanceServiceObject(smartObjectInfo.ServiceInstanceGuid, smartObjectInfo.ServiceObjectName));
						smartObjectDefinition = SmartObjectDefinition.Create(smartObjectManagementServer.GetSmartObjectDefinition(smartObjectInfo.Guid));
						listId = Guid.Parse(serviceObject.Metadata.ServiceElements["ListId"].Value);
						// Unlike the per-instance method, a repeated list id is ignored here, so
						// the first SmartObject found for a list stays in the list maps.
						if (!listSmartObjects.ContainsKey(listId) && !listServiceObjects.ContainsKey(listId))
						{
							listSmartObjects.Add(listId, smartObjectDefinition);
							listServiceObjects.Add(listId, serviceObject);
						}
						// Only the target SmartObject can enter the relationship map, and it is
						// never checked for a choice type; relationships on the other objects are
						// ignored.
						if (smartObjectSystemName.Equals(systemName, StringComparison.InvariantCultureIgnoreCase))
						{
							result = smartObjectDefinition;
							if (!string.IsNullOrEmpty(serviceObject.Metadata.ServiceElements["Relationships"].Value))
							{
								relationshipAssociations.Add(smartObjectDefinition, serviceObject);
							}
						}
						else
						{
							associationType = serviceObject.Metadata.ServiceElements["AssociationType"].Value;
							if (associationType.Equals("Choice", StringComparison.OrdinalIgnoreCase) || associationType.Equals("MultiChoice", StringComparison.OrdinalIgnoreCase) || associationType.Equals("OutcomeChoice", StringComparison.OrdinalIgnoreCase))
							{
								choiceAssociations.Add(smartObjectDefinition, serviceObject);
							}
						}
					}
				}
				// The flag is read once, after the loop, so any choice association among the other
				// objects, or relationships on the target, makes it false. If no name matched,
				// result is null when it is passed here.
				this.SetSmartObjectDefaultMethods(result, smartObjectManagementServer, choiceAssociations.Count == 0 && relationshipAssociations.Count == 0);
				this.SetAssociations(listSmartObjects, listServiceObjects, choiceAssociations, relationshipAssociations, smartObjectManagementServer);
			}
			finally
			{
				smartObjectDefinition = null;
				serviceObject = null;
				listSmartObjects = null;
				listServiceObjects = null;
				smartObjectInfo = null;
				choiceAssociations = null;
				relationshipAssociations = null;
			}
			return result;
		}
	}
}
