/*
 * Lets management callers create, read, update and delete OAuth resource types, type parameters,
 * resources, resource values and token replacement values, and read or remove tokens. The five
 * simple classes mirror the SourceCode.Security.OAuth types, and each has an internal Convert that
 * copies its fields into the library type. Each ManagementService method gets an OAuthManagement
 * from GetBaseAPIServer and scopes its Connection in a using block. It then converts any argument
 * and forwards the call, turning list results into arrays. Adding a resource also gives it one
 * value per parameter of its type, removing a resource first removes its values, and updates look
 * up the stored record before replacing it.
 */
using System;
using System.Linq;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Properties;

// ReSharper disable once CheckNamespace
namespace SourceCode.SmartObjects.Services.K2Management.Security.OAuth
{
    /// <summary>
    /// Caller-side shape of a token replacement value; only three of its five properties reach the
    /// server, see Convert.
    /// </summary>
    public class OAuthTokenReplacementValue
    {
        public string ParameterName { get; set; }
        public bool ReplaceAlways { get; set; }
        public Guid ResourceID { get; set; }
        public string ResourceName { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Copies only ResourceID, ParameterName and Value into a new library object; ReplaceAlways
        /// and ResourceName are not carried over, so the resource is identified by ResourceID
        /// alone. A null argument throws NullReferenceException at the first property read.
        /// </summary>
        internal static SourceCode.Security.OAuth.OAuthTokenReplacementValue Convert(OAuthTokenReplacementValue OAuthTokenReplacementValue)
        {
            return new SourceCode.Security.OAuth.OAuthTokenReplacementValue
            {
                ResourceID = OAuthTokenReplacementValue.ResourceID,
                ParameterName = OAuthTokenReplacementValue.ParameterName,
                Value = OAuthTokenReplacementValue.Value
            };
        }
    }

    /// <summary>
    /// Caller-side shape of an OAuth resource; ResourceType names the type whose parameters
    /// AddOAuthResource uses to seed the resource's values.
    /// </summary>
    public class OAuthResource
    {
        public string AuthorizationEndpoint { get; set; }
        public Guid ResourceID { get; set; }
        public string ResourceName { get; set; }
        public string ResourceType { get; set; }
        public string TokenEndpoint { get; set; }
        public bool UseHostServerAuthorizationEndpoint { get; set; }
        public string MetadataEndpoint { get; set; }
        public string RefreshTokenEndpoint { get; set; }

        /// <summary>
        /// Copies every property except ResourceID into a new library object; ResourceID is handled
        /// separately below.
        /// </summary>
        internal static SourceCode.Security.OAuth.OAuthResource Convert(OAuthResource OAuthResource)
        {
            var resource = new SourceCode.Security.OAuth.OAuthResource
            {
                ResourceName = OAuthResource.ResourceName,
                ResourceType = OAuthResource.ResourceType,
                AuthorizationEndpoint = OAuthResource.AuthorizationEndpoint,
                TokenEndpoint = OAuthResource.TokenEndpoint,
                UseHostServerAuthorizationEndpoint = OAuthResource.UseHostServerAuthorizationEndpoint,
                RefreshTokenEndpoint = OAuthResource.RefreshTokenEndpoint,
                MetadataEndpoint = OAuthResource.MetadataEndpoint
            };
            // Guid.Empty is never copied, so a resource sent without an ID keeps whatever ID the
            // library object had after construction, while a set ID, as UpdateOAuthResource needs,
            // is passed through.
            if (OAuthResource.ResourceID != Guid.Empty) resource.ResourceID = OAuthResource.ResourceID;
            return resource;
        }
    }

    /// <summary>
    /// Caller-side shape of a resource type; Name is the key that UpdateOAuthResourceType and
    /// RemoveOAuthResourceType look it up by.
    /// </summary>
    public class OAuthResourceType
    {
        public string Description { get; set; }
        public string Extension { get; set; }
        public string Name { get; set; }
        public int ExpirationWarningDays { get; set; }
        public string ExpiringMessage { get; set; }
        public string InvalidMessage { get; set; }
        public int RefreshTokenExpiration { get; set; }
        public int InvalidMessageDelayMinutes { get; set; }
        public string Usage { get; set; }

        /// <summary>
        /// One-to-one copy of all nine properties into a new library object, with no defaulting or
        /// validation.
        /// </summary>
        internal static SourceCode.Security.OAuth.OAuthResourceType Convert(OAuthResourceType OAuthResourceType)
        {
            return new SourceCode.Security.OAuth.OAuthResourceType()
            {
                Name = OAuthResourceType.Name,
                Description = OAuthResourceType.Description,
                Extension = OAuthResourceType.Extension,
                ExpirationWarningDays = OAuthResourceType.ExpirationWarningDays,
                ExpiringMessage = OAuthResourceType.ExpiringMessage,
                InvalidMessage = OAuthResourceType.InvalidMessage,
                RefreshTokenExpiration = OAuthResourceType.RefreshTokenExpiration,
                InvalidMessageDelayMinutes = OAuthResourceType.InvalidMessageDelayMinutes,
                Usage = OAuthResourceType.Usage
            };
        }
    }

    /// <summary>
    /// Caller-side shape of one parameter of a resource type. The three *DefaultValue strings
    /// become the starting values of every resource later added with this type, and TypeParameterID
    /// is the first key UpdateOAuthResourceTypeParameter matches on.
    /// </summary>
    public class OAuthResourceTypeParameter
    {
        public string AuthorizationDefaultValue { get; set; }
        public bool AuthorizationRequest { get; set; }
        public bool AuthorizationResponse { get; set; }
        public string ParameterDescription { get; set; }
        public string ParameterName { get; set; }
        public string RefreshDefaultValue { get; set; }
        public bool RefreshRequest { get; set; }
        public bool Encrypted { get; set; }
        public string ResourceType { get; set; }
        public string TokenDefaultValue { get; set; }
        public bool TokenRequest { get; set; }
        public bool TokenResponse { get; set; }
        public bool UrlEncode { get; set; }
        public Guid TypeParameterID { get; set; }

        /// <summary>
        /// Copies all fourteen properties, including TypeParameterID even when it is Guid.Empty,
        /// which is why AddOAuthResourceTypeParameter assigns an ID before calling this.
        /// </summary>
        internal static SourceCode.Security.OAuth.OAuthResourceTypeParameter Convert(OAuthResourceTypeParameter OAuthResourceTypeParameter)
        {
            return new SourceCode.Security.OAuth.OAuthResourceTypeParameter
            {
                AuthorizationDefaultValue = OAuthResourceTypeParameter.AuthorizationDefaultValue,
                AuthorizationRequest = OAuthResourceTypeParameter.AuthorizationRequest,
                AuthorizationResponse = OAuthResourceTypeParameter.AuthorizationResponse,
                ParameterDescription = OAuthResourceTypeParameter.ParameterDescription,
                ParameterName = OAuthResourceTypeParameter.ParameterName,
                RefreshDefaultValue = OAuthResourceTypeParameter.RefreshDefaultValue,
                RefreshRequest = OAuthResourceTypeParameter.RefreshRequest,
                Encrypted = OAuthResourceTypeParameter.Encrypted,
                ResourceType = OAuthResourceTypeParameter.ResourceType,
                TokenDefaultValue = OAuthResourceTypeParameter.TokenDefaultValue,
                TokenRequest = OAuthResourceTypeParameter.TokenRequest,
                TokenResponse = OAuthResourceTypeParameter.TokenResponse,
                UrlEncode = OAuthResourceTypeParameter.UrlEncode,
                TypeParameterID = OAuthResourceTypeParameter.TypeParameterID
            };
        }
    }

    /// <summary>
    /// Caller-side shape of one resource's value for one type parameter; lookups for update and
    /// removal use ResourceName together with ParameterName.
    /// </summary>
    public class OAuthResourceValueEx
    {
        public string AuthorizationValue { get; set; }
        public string ParameterName { get; set; }
        public string RefreshValue { get; set; }
        public Guid ResourceID { get; set; }
        public string ResourceName { get; set; }
        public string TokenValue { get; set; }
        public Guid TypeParameterID { get; set; }

        /// <summary>
        /// Copies all seven properties. The library object's ResourceType is not set here, unlike
        /// the values AddOAuthResource builds itself.
        /// </summary>
        internal static SourceCode.Security.OAuth.OAuthResourceValueEx Convert(OAuthResourceValueEx OAuthResourceValueEx)
        {
            return new SourceCode.Security.OAuth.OAuthResourceValueEx
            {
                AuthorizationValue = OAuthResourceValueEx.AuthorizationValue,
                ParameterName = OAuthResourceValueEx.ParameterName,
                RefreshValue = OAuthResourceValueEx.RefreshValue,
                ResourceID = OAuthResourceValueEx.ResourceID,
                ResourceName = OAuthResourceValueEx.ResourceName,
                TokenValue = OAuthResourceValueEx.TokenValue,
                TypeParameterID = OAuthResourceValueEx.TypeParameterID
            };
        }
    }

    /// <summary>
    /// OAuth management operations bound to OAuthManagement through the generic base. Each method
    /// disposes its Connection when the using block ends, whether it returns or throws. Where one
    /// public method calls another, such as GetOAuthResourceTypeParameters, GetOAuthResourceValues
    /// or RemoveOAuthResourceValue, the inner call runs its own GetBaseAPIServer and using block.
    /// </summary>
    public class ManagementService : K2ManagementServer<SourceCode.Security.OAuth.OAuthManagement>
    {
        public ManagementService(BrokerBase brokerBase)
            : base(brokerBase)
        {
        }

        /// <summary>
        /// Adds a new oauth resource.
        /// </summary>
        /// <param name="OAuthResource">The new oauth resource.</param>
        /// <returns></returns>
        public bool AddOAuthResource(OAuthResource OAuthResource)
        {
            var baseAPIServer = GetBaseAPIServer();

            using (baseAPIServer.Connection)
            {
                // The ID this call returns is overwritten on the next line by a lookup by
                // ResourceName.
                var resourceID = baseAPIServer.AddOAuthResource(Security.OAuth.OAuthResource.Convert(OAuthResource));
                // The values below are tied to the ID found by name, so ResourceName must resolve
                // to the resource just added.
                resourceID = baseAPIServer.GetOAuthResourceID(OAuthResource.ResourceName);

                //Populate the resource value(s) from the resourcetypeparameter
                foreach (var OAuthResourceTypeParameter in GetOAuthResourceTypeParameters(OAuthResource.ResourceType))
                {
                    // One value is built for each parameter of the resource's type, seeded with
                    // that parameter's authorization, refresh and token defaults. For example, a
                    // type with three parameters leads to three AddOAuthResourceValue calls, and a
                    // type with none adds only the resource.
                    var OAuthResourceValueEx = new SourceCode.Security.OAuth.OAuthResourceValueEx
                    {
                        AuthorizationValue = OAuthResourceTypeParameter.AuthorizationDefaultValue,
                        ParameterName = OAuthResourceTypeParameter.ParameterName,
                        RefreshValue = OAuthResourceTypeParameter.RefreshDefaultValue,
                        ResourceName = OAuthResource.ResourceName,
                        TokenValue = OAuthResourceTypeParameter.TokenDefaultValue,
                        TypeParameterID = OAuthResourceTypeParameter.TypeParameterID,
                        ResourceID = resourceID,
                        ResourceType = OAuthResourceTypeParameter.ResourceType
                    };
                    // The bool results of these adds are not consulted.
                    baseAPIServer.AddOAuthResourceValue(OAuthResourceValueEx);
                }
                
                // True whenever no call above threw.
                return true;
            }
        }
        /// <summary>
        /// Adds a new oauth resource.
        /// </summary>
        /// <param name="OAuthResource">The new oauth resource.</param>
        /// <returns></returns>
        public Guid AddOAuthResource2(OAuthResource OAuthResource)
        {
            // This value is replaced by the ID the server returns for the new resource.
            var resourceId = Guid.NewGuid();
            var baseAPIServer = GetBaseAPIServer();

            using (baseAPIServer.Connection)
            {
                // Unlike AddOAuthResource, the values are tied to the ID the add call returned
                // rather than to a lookup by name, and that same ID is what the caller gets back.
                resourceId = baseAPIServer.AddOAuthResource(Security.OAuth.OAuthResource.Convert(OAuthResource));
                //Populate the resource value(s) from the resourcetypeparameter
                foreach (var OAuthResourceTypeParameter in GetOAuthResourceTypeParameters(OAuthResource.ResourceType))
                {
                    var OAuthResourceValueEx = new SourceCode.Security.OAuth.OAuthResourceValueEx
                    {
                        AuthorizationValue = OAuthResourceTypeParameter.AuthorizationDefaultValue,
                        ParameterName = OAuthResourceTypeParameter.ParameterName,
                        RefreshValue = OAuthResourceTypeParameter.RefreshDefaultValue,
                        ResourceName = OAuthResource.ResourceName,
                        TokenValue = OAuthResourceTypeParameter.TokenDefaultValue,
                        TypeParameterID = OAuthResourceTypeParameter.TypeParameterID,
                        ResourceID = resourceId,
                        ResourceType = OAuthResourceTypeParameter.ResourceType
                    };
                    baseAPIServer.AddOAuthResourceValue(OAuthResourceValueEx);
                }
                
                // The server-assigned ID, for callers that go on to update or attach data to the
                // resource.
                return resourceId;
            }
        }

        /// <summary>
        /// Adds a new oauth resource type.
        /// </summary>
        /// <param name="OAuthResourceType">The oauth resource type.</param>
        /// <returns></returns>
        public bool AddOAuthResourceType(OAuthResourceType OAuthResourceType)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // Returns the server's own result for the add.
                return baseAPIServer.AddOAuthResourceType(Security.OAuth.OAuthResourceType.Convert(OAuthResourceType));
            }
        }

        /// <summary>
        /// Adds a new oauth resource type parameter.
        /// </summary>
        /// <param name="OAuthResourceTypeParameter">The oauth resource parameter.</param>
        /// <returns></returns>
        public bool AddOAuthResourceTypeParameter(OAuthResourceTypeParameter OAuthResourceTypeParameter)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // Assign a parameter ID
                if (OAuthResourceTypeParameter.TypeParameterID == Guid.Empty) OAuthResourceTypeParameter.TypeParameterID = Guid.NewGuid();

                // The ID assignment above writes into the caller's object, so after return the
                // caller holds the ID the parameter was stored with. This is the key
                // UpdateOAuthResourceTypeParameter matches first.
                return baseAPIServer.AddOAuthResourceTypeParameter(Security.OAuth.OAuthResourceTypeParameter.Convert(OAuthResourceTypeParameter));
            }
        }

        /// <summary>
        /// Adds a new oauth resource value
        /// </summary>
        /// <param name="OAuthResourceValueEx">The oauth resource value.</param>
        /// <returns></returns>
        public bool AddOAuthResourceValue(OAuthResourceValueEx OAuthResourceValueEx)
        {
            var baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // Adds one value exactly as given; unlike AddOAuthResource, no defaults are filled
                // in from the type parameter.
                return baseAPIServer.AddOAuthResourceValue(Security.OAuth.OAuthResourceValueEx.Convert(OAuthResourceValueEx));
            }
        }

        /// <summary>
        /// Adds a new oauth token replacement value
        /// </summary>
        /// <param name="OAuthTokenReplacementValue">The oauth token replacement value.</param>
        /// <returns></returns>
        public bool AddOAuthTokenReplacementValue(OAuthTokenReplacementValue OAuthTokenReplacementValue)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // Only ResourceID, ParameterName and Value reach the server, as Convert drops the
                // other two properties.
                return baseAPIServer.AddOAuthTokenReplacementValue(Security.OAuth.OAuthTokenReplacementValue.Convert(OAuthTokenReplacementValue));
            }
        }

        /// <summary>
        /// Gets a OAuth resource.
        /// </summary>
        /// <param name="ResourceName">Name of the resource.</param>
        /// <returns></returns>
        public SourceCode.Security.OAuth.OAuthResource GetOAuthResource(string ResourceName)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // Looks up by name and returns the library type, not this file's caller-side
                // class.
                return baseAPIServer.GetOAuthResource(ResourceName);
            }
        }

        /// <summary>
        /// Gets a OAuth resource by its resource type.
        /// </summary>
        /// <param name="ResourceTypeName">The unique name of the resource type.</param>
        /// <param name="ClientId">The Client Id.</param>
        /// <param name="ClientSecret">The Client Secret.</param>
        /// <returns></returns>
        public SourceCode.Security.OAuth.OAuthResource GetOAuthResource(string ResourceTypeName, string ClientId, string ClientSecret)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            // Null arguments become empty strings so the server call always gets non-null strings;
            // for example, ("MyType", null, null) is sent as ("MyType", "", "").
            if (ResourceTypeName == null)
                ResourceTypeName = string.Empty;

            if (ClientId == null)
                ClientId = string.Empty;

            if (ClientSecret == null)
                ClientSecret = string.Empty;

            using (baseAPIServer.Connection)
            {
                return baseAPIServer.GetOAuthResource(ResourceTypeName, ClientId, ClientSecret);
            }
        }

        /// <summary>
        /// Returns all OAuth resources.
        /// </summary>
        /// <returns></returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)] // This is to return ALL resource and types.
        public SourceCode.Security.OAuth.OAuthResource[] GetOAuthResources()
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // ToArray enumerates the whole result while the connection is still open, before
                // the using block disposes it.
                return baseAPIServer.GetOAuthResources().ToArray();
            }
        }

        /// <summary>
        /// Returns all OAuth resources by resource type.
        /// </summary>
        /// <param name="ResourceType">The resource type OR resource manager name.</param>
        /// <returns></returns>
        public SourceCode.Security.OAuth.OAuthResource[] GetOAuthResources(string ResourceType)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // Same as the parameterless overload but narrowed by ResourceType, and it does not
                // carry that overload's access attribute.
                return baseAPIServer.GetOAuthResources(ResourceType).ToArray();
            }
        }

        /// <summary>
        /// Gets a oauth resource type parameters.
        /// </summary>
        /// <param name="ResourceType">Type of the resource.</param>
        /// <returns></returns>
        public SourceCode.Security.OAuth.OAuthResourceTypeParameter[] GetOAuthResourceTypeParameters(string ResourceType)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // AddOAuthResource and AddOAuthResource2 also call this to get the parameters to
                // seed values from.
                return baseAPIServer.GetOAuthResourceTypeParameters(ResourceType).ToArray();
            }
        }

        /// <summary>
        /// Returns all OAuth resource types.
        /// </summary>
        /// <returns></returns>
        public SourceCode.Security.OAuth.OAuthResourceType[] GetOAuthResourceTypes()
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                return baseAPIServer.GetOAuthResourceTypes().ToArray();
            }
        }

        /// <summary>
        /// Gets a oauth resource value
        /// </summary>
        /// <param name="ResourceName">Name of the resource.</param>
        /// <returns></returns>
        public SourceCode.Security.OAuth.OAuthResourceValueEx[] GetOAuthResourceValues(string ResourceName)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // Also used by RemoveOAuthResource to find the values to delete first.
                return baseAPIServer.GetOAuthResourceValues(ResourceName).ToArray();
            }
        }

        /// <summary>
        /// Gets a oauth token replacement value.
        /// </summary>
        /// <param name="ResourceName">Name of the resource.</param>
        /// <returns></returns>
        public SourceCode.Security.OAuth.OAuthTokenReplacementValue[] GetOAuthTokenReplacementValues(string ResourceName)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // Keyed by resource name, while UpdateOAuthTokenReplacementValue starts from a
                // resource ID and resolves the name itself.
                return baseAPIServer.GetOAuthTokenReplacementValues(ResourceName).ToArray();
            }
        }

        /// <summary>
        /// Returns a list of all OAuth tokens.
        /// </summary>
        /// <returns></returns>
        /// <remarks>The Control of Access to this method/function is Handled by the Host Server and not the host admin broker as we have done for other methods/functions.</remarks>
        public SourceCode.Security.OAuth.OAuthTokenEx[] GetOAuthTokens()
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                return baseAPIServer.GetOAuthTokens().ToArray();
            }
        }

        /// <summary>
        /// Removes a OAuth resource.
        /// </summary>
        /// <param name="ResourceName">Name of the resource.</param>
        /// <returns></returns>
        public bool RemoveOAuthResource(string ResourceName)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // The resource's values are fetched and removed one at a time by resource name and
                // parameter name, before the resource itself; a resource with no values skips the
                // loop.
                var ovs = GetOAuthResourceValues(ResourceName);
                foreach (var ov in ovs)
                {
                    RemoveOAuthResourceValue(ov.ResourceName, ov.ParameterName);
                }
                // Only the result of removing the resource is returned; the per-value removal
                // results are not consulted.
                return baseAPIServer.RemoveOAuthResource(ResourceName);
            }
        }

        /// <summary>
        /// Removes a OAuth resource type.
        /// </summary>
        /// <param name="Name">The OAuth resource type name.</param>
        /// <returns></returns>
        public bool RemoveOAuthResourceType(string Name)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // Passes the name straight through and returns the server's result.
                return baseAPIServer.RemoveOAuthResourceType(Name);
            }
        }

        /// <summary>
        /// Removes a OAuth resource type parameter.
        /// </summary>
        /// <param name="ResourceType">The resource type.</param>
        /// <param name="Name">The OAuth resource type parameter name.</param>
        /// <returns></returns>
        public bool RemoveOAuthResourceTypeParameter(string ResourceType, string Name)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // A parameter is identified by its resource type plus its name.
                return baseAPIServer.RemoveOAuthResourceTypeParameter(ResourceType, Name);
            }
        }

        /// <summary>
        /// Removes a OAuth resource value.
        /// </summary>
        /// <param name="ResourceName">Name of the resource.</param>
        /// <param name="ParameterName">Name of the parameter.</param>
        /// <returns></returns>
        public bool RemoveOAuthResourceValue(string ResourceName, string ParameterName)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                return baseAPIServer.RemoveOAuthResourceValue(ResourceName, ParameterName);
            }
        }

        /// <summary>
        /// Removes a OAuth token.
        /// </summary>
        /// <param name="ResourceID">The resource unique identifier.</param>
        /// <param name="CredentialID">The credential unique identifier.</param>
        /// <returns></returns>
        public bool RemoveOAuthToken(Guid ResourceID, Guid CredentialID)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // A two-argument call binds to this overload rather than to the optional-parameter
                // one, because C# prefers the candidate that needs no default arguments; the
                // audience sent is empty.
                return baseAPIServer.RemoveOAuthToken(ResourceID, CredentialID, string.Empty);
            }
        }

        /// <summary>
        /// Removes a OAuth token.
        /// </summary>
        /// <param name="ResourceID">The resource unique identifier.</param>
        /// <param name="CredentialID">The credential unique identifier.</param>
        /// <param name="ResourceAudience">The resource audience.</param>
        /// <returns></returns>
        public bool RemoveOAuthToken(Guid ResourceID, Guid CredentialID, string ResourceAudience = null)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // A null audience is sent as an empty string, so passing null gives the same
                // server call as the two-argument overload.
                return ResourceAudience != null
                    ? baseAPIServer.RemoveOAuthToken(ResourceID, CredentialID, ResourceAudience)
                    : baseAPIServer.RemoveOAuthToken(ResourceID, CredentialID, string.Empty);
            }
        }

        /// <summary>
        /// Removes a OAuth token replacement value.
        /// </summary>
        /// <param name="ResourceName">Name of the resource.</param>
        /// <param name="ParameterName">Name of the parameter.</param>
        /// <returns></returns>
        public bool RemoveOAuthTokenReplacementValue(string ResourceName, string ParameterName)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                return baseAPIServer.RemoveOAuthTokenReplacementValue(ResourceName, ParameterName);
            }
        }

        /// <summary>
        /// Updates a OAuth resource.
        /// </summary>
        /// <param name="OAuthResource">The updated resource.</param>
        /// <returns></returns>
        public bool UpdateOAuthResource(OAuthResource OAuthResource)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // The stored resource is found by ResourceID, so the argument must carry the
                // existing ID while other fields, including ResourceName, may change; an unknown
                // ID returns false.
                var oldResource = baseAPIServer.GetOAuthResource(OAuthResource.ResourceID);
                if (oldResource == null)
                    return false;

                // The server's result is not consulted; true is returned once the old resource was
                // found.
                baseAPIServer.UpdateOAuthResource(oldResource,
                    Security.OAuth.OAuthResource.Convert(OAuthResource));
                return true;
            }
        }

        /// <summary>
        /// Updates a OAuth resource type.
        /// </summary>
        /// <param name="OldName">The current name, to find what needs to be updated.</param>
        /// <param name="OAuthResourceType">The updated resource type.</param>
        /// <returns></returns>
        public bool UpdateOAuthResourceType(string OldName, OAuthResourceType OAuthResourceType)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // Lookup by OldName is what allows a rename, for example OldName "A" with a new
                // Name of "B"; a missing type short-circuits to false without calling the update.
                var oldResource = baseAPIServer.GetOAuthResourceType(OldName);
                return oldResource != null && baseAPIServer.UpdateOAuthResourceType(oldResource, Security.OAuth.OAuthResourceType.Convert(OAuthResourceType));
            }
        }

        /// <summary>
        /// Updates a OAuth resource type parameter.
        /// </summary>
        /// <param name="OAuthResourceTypeParameter">The OAuth resource type parameter.</param>
        /// <param name="OldParameterName">Old parameter name.</param>
        /// <returns></returns>
        public bool UpdateOAuthResourceTypeParameter(
            OAuthResourceTypeParameter OAuthResourceTypeParameter,
            string OldParameterName = null)
        {
            // Both argument checks run before any server object is obtained. Only a null
            // ResourceType is rejected; an empty string passes through.
            if (OAuthResourceTypeParameter == null)
                throw new ArgumentNullException(nameof(OAuthResourceTypeParameter));

            var type = OAuthResourceTypeParameter.ResourceType;
            if (type == null) throw new Exception(Resources.ErrorResourceTypeEmpty);

            var baseAPIServer = GetBaseAPIServer();

            using (baseAPIServer.Connection)
            {
                // Lookup precedence is TypeParameterID, then OldParameterName, then the new
                // ParameterName, and only the first applicable branch runs. For example, with an
                // empty ID, OldParameterName "scope" and ParameterName "scopes", the parameter is
                // found as "scope" and renamed. A non-empty ID that matches nothing does not fall
                // back to the names.
                SourceCode.Security.OAuth.OAuthResourceTypeParameter OAuthResourceTypeParameterToUpdate = null;
                if (OAuthResourceTypeParameter.TypeParameterID != Guid.Empty)
                {
                    // Reads all parameters of the type and takes the first one with a matching ID.
                    OAuthResourceTypeParameterToUpdate = baseAPIServer.GetOAuthResourceTypeParameters(type).FirstOrDefault(x => x.TypeParameterID == OAuthResourceTypeParameter.TypeParameterID);
                }
                else if (OldParameterName != null)
                {
                    OAuthResourceTypeParameterToUpdate =
                        baseAPIServer.GetOAuthResourceTypeParameter(type, OldParameterName);
                }
                else if (OAuthResourceTypeParameter.ParameterName != null)
                {
                    OAuthResourceTypeParameterToUpdate = baseAPIServer.GetOAuthResourceTypeParameter(type, OAuthResourceTypeParameter.ParameterName);
                }

                // Unlike the other update methods, a missing record throws here instead of
                // returning false.
                if (OAuthResourceTypeParameterToUpdate == null)
                {
                    throw new Exception(Resources.ErrorResourceTypeParameterNotFound);
                }
                // The result is the server's update result.
                return OAuthResourceTypeParameterToUpdate != null &&
                       baseAPIServer.UpdateOAuthResourceTypeParameter(OAuthResourceTypeParameterToUpdate,
                           Security.OAuth.OAuthResourceTypeParameter.Convert(OAuthResourceTypeParameter));
            }
        }

        /// <summary>
        /// Updates a OAuth resource value.
        /// </summary>
        /// <param name="OAuthResourceValueEx">The updated resource value.</param>
        /// <returns></returns>
        public bool UpdateOAuthResourceValue(OAuthResourceValueEx OAuthResourceValueEx)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // The stored value is found by ResourceName and ParameterName, so neither can be
                // changed through this method; a missing value returns false.
                var oldResource = baseAPIServer.GetOAuthResourceValue(OAuthResourceValueEx.ResourceName, OAuthResourceValueEx.ParameterName);
                return oldResource != null && baseAPIServer.UpdateOAuthResourceValue(oldResource, Security.OAuth.OAuthResourceValueEx.Convert(OAuthResourceValueEx));
            }
        }

        /// <summary>
        /// Updates a OAuth token replacement value.
        /// </summary>
        /// <param name="OAuthTokenReplacementValue">The updated resource value.</param>
        /// <returns></returns>
        public bool UpdateOAuthTokenReplacementValue(OAuthTokenReplacementValue OAuthTokenReplacementValue)
        {
            SourceCode.Security.OAuth.OAuthManagement baseAPIServer = GetBaseAPIServer();
            using (baseAPIServer.Connection)
            {
                // The resource is found by ID to get its name, because replacement values are
                // keyed by resource name and parameter name; an unknown ID returns false.
                var resource = baseAPIServer.GetOAuthResource(OAuthTokenReplacementValue.ResourceID);
                if (resource == null)
                    return false;
                // Uses the stored resource's name, not the argument's ResourceName, which Convert
                // does not send anyway.
                var oldOAuthTokenReplacementValue = baseAPIServer.GetOAuthTokenReplacementValue(resource.ResourceName,OAuthTokenReplacementValue.ParameterName);

                // False when no replacement value exists for that name pair; otherwise the
                // server's update result.
                return oldOAuthTokenReplacementValue != null && baseAPIServer.UpdateOAuthTokenReplacementValue(oldOAuthTokenReplacementValue, Security.OAuth.OAuthTokenReplacementValue.Convert(OAuthTokenReplacementValue));
            }
        }
    }
}
