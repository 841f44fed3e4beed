using SourceCode.Security.OAuth.Common;
using System;
using System.Collections.Generic;

namespace SourceCode.Security.OAuth
{
    /// <summary>
    /// Every member forwards to RemoteSessionCall using the service name
    /// "SourceCode.Security.OAuth.OAuthManagement" and an operation name string. Both strings are
    /// matched by name, so renaming a C# method is harmless, but changing the string breaks the
    /// call. The argument order in each object array is part of that contract.
    /// </summary>
    public class OAuthManagement : SourceCode.Hosting.Client.BaseAPI.BaseAPI
    {
        #region Resource methods

        /// <summary>
        /// Get a list of all OAuth Resources.
        /// </summary>
        /// <returns>A list of all OAuth Resources.</returns>
        public List<string> GetListOfOAuthResources()
        {
            // object[0] is sent rather than null for calls without arguments. The reply must be
            // exactly a List<string>, or the cast throws an InvalidCastException.
            return (List<string>)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetListOfOAuthResources", new object[0]);
        }

        /// <summary>
        /// Get the ID of an OAuth Resource based on it's name.
        /// </summary>
        /// <param name="resourceName">The name of the OAuth Resource.</param>
        /// <returns>GUID ID of the resource.</returns>
        public Guid GetOAuthResourceID(string resourceName)
        {
            // Guid is a value type, so unboxing a null result throws a NullReferenceException
            // rather than returning Guid.Empty. Callers must not expect a null-safe miss here.
            return (Guid)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthResourceID", new object[] { resourceName });
        }

        /// <summary>
        /// Add a new OAuth Resource Type.
        /// </summary>
        /// <param name="resourceType">The OAuth Resource Type to add.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        public bool AddOAuthResourceType(OAuthResourceType resourceType)
        {
            // The (bool) cast unboxes the reply, so a null reply throws instead of meaning false.
            // The same holds for every bool-returning call in this class.
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "AddOAuthResourceType", new object[] { resourceType });
        }

        /// <summary>
        /// Gets an OAuth Resource type from it's name.
        /// </summary>
        /// <param name="name">The name of the OAuth Resource Type</param>
        /// <returns>The OAuth Resource Type or null if it was not found.</returns>
        public OAuthResourceType GetOAuthResourceType(string name)
        {
            // A reference-type cast lets a null reply through as null. This is how a missing type
            // is reported, unlike the Guid and bool calls.
            return (OAuthResourceType)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthResourceType", new object[] { name });
        }

        /// <summary>
        /// Get the resource types that are available in the CALRELIO database.
        /// </summary>
        /// <returns>A list of all OAuth Resource Types</returns>
        public List<OAuthResourceType> GetOAuthResourceTypes()
        {
            // A reply of any other list or collection type fails the cast, even if it holds
            // OAuthResourceType items.
            return (List<OAuthResourceType>)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthResourceTypes", new object[0]);
        }

        /// <summary>
        /// Update an OAuth Resource Type.
        /// </summary>
        /// <param name="oldResourceType">The Resource Type to change.</param>
        /// <param name="newResourceType">The new Resource Type to update to. Cannot be null.</param>
        /// <returns>True if sucessful, False if not</returns>
        public bool UpdateOAuthResourceType(OAuthResourceType oldResourceType, OAuthResourceType newResourceType)
        {
            // Both arguments are sent in old-then-new order. There is no null substitution here,
            // unlike the resource update, so a null is sent as a null array entry.
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "UpdateOAuthResourceType", new object[] { oldResourceType, newResourceType });
        }

        /// <summary>
        /// Remove an OAuth Resource Type.
        /// </summary>
        /// <param name="name">The name of the OAuth Resource Type to remove</param>
        /// <returns>True if sucessful, False if not</returns>
        public bool RemoveOAuthResourceType(string name)
        {
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "RemoveOAuthResourceType", new object[] { name });
        }
        #endregion

        #region Resource Type Parameter methods
        /// <summary>
        /// Add a new OAuth Resource Type Parameter
        /// </summary>
        /// <param name="parameter">The parameter to add</param>
        /// <returns>True if sucessful, False if not</returns>
        public bool AddOAuthResourceTypeParameter(OAuthResourceTypeParameter parameter)
        {
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "AddOAuthResourceTypeParameter", new object[] { parameter });
        }

        /// <summary>
        /// Get an OAuth Resource Type Parameter belonging to a resource type based on it's name
        /// </summary>
        /// <param name="resourceType">The name of the resource type</param>
        /// <param name="parameterName">The name of the parameter</param>
        /// <returns>The parameter or null if it was not found</returns>
        public OAuthResourceTypeParameter GetOAuthResourceTypeParameter(string resourceType, string parameterName)
        {
            // A null reply passes through the cast, so a missing parameter comes back as null.
            return (OAuthResourceTypeParameter)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthResourceTypeParameter", new object[] { resourceType, parameterName });
        }

        /// <summary>
        /// Get all the parameters belonging to an OAuth Resource Type
        /// </summary>
        /// <param name="resourceType">The name of the resource type</param>
        /// <returns>A list of parameters, or null if the resource type was not found</returns>
        public List<OAuthResourceTypeParameter> GetOAuthResourceTypeParameters(string resourceType)
        {
            // A null reply passes through the cast, so the caller must check for null before
            // enumerating.
            return (List<OAuthResourceTypeParameter>)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthResourceTypeParameters", new object[] { resourceType });
        }

        /// <summary>
        /// Update an existing OAuth Resource Type Parameter
        /// </summary>
        /// <param name="oldParameter">The OAuth Resource Type Parameter to replace</param>
        /// <param name="newParameter">The new OAuth Resource Type Parameter</param>
        /// <returns>True if sucessful, False if not</returns>
        public bool UpdateOAuthResourceTypeParameter(OAuthResourceTypeParameter oldParameter, OAuthResourceTypeParameter newParameter)
        {
            // The arguments are sent old then new. There is no null flags array here, unlike the
            // resource and value updates.
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "UpdateOAuthResourceTypeParameter", new object[] { oldParameter, newParameter });
        }

        /// <summary>
        /// Remove an OAuth Resource Type Parameter
        /// </summary>
        /// <param name="resourceType">The name of the resource type</param>
        /// <param name="parameterName">The name of the parameter to remove</param>
        /// <returns>True if sucessful, False if not</returns>
        public bool RemoveOAuthResourceTypeParameter(string resourceType, string parameterName)
        {
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "RemoveOAuthResourceTypeParameter", new object[] { resourceType, parameterName });
        }
        #endregion

        #region Resource methods
        /// <summary>
        /// Add a new OAuth Resource
        /// </summary>
        /// <param name="resource">The resource to add</param>
        /// <returns>The GUID ID of the new resource, or an empty GUID if the add failed</returns>
        public Guid AddOAuthResource(OAuthResource resource)
        {
             // The result is unboxed to Guid, so a null reply throws. A failed add reaches the
             // caller as Guid.Empty only if the server sends that value explicitly.
             return (Guid)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "AddOAuthResource", new object[] { resource });
        }


        /// <summary>
        /// Get an OAuth Resource from it's ID
        /// </summary>
        /// <param name="resourceID">The GUID ID of the resource</param>
        /// <returns>The OAuth Resource, or null if not found</returns>
        public OAuthResource GetOAuthResource(Guid resourceID)
        {
            return (OAuthResource)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthResource", new object[] { resourceID });
        }

        /// <summary>
        /// Get an OAuth Resource from it's name
        /// </summary>
        /// <param name="resourceName">The name of the resource</param>
        /// <returns>The OAuth Resource, or null if not found</returns>
        public OAuthResource GetOAuthResource(string resourceName)
        {
            // This uses the same operation name as the Guid overload above. Only the argument's
            // runtime type and count tell the two apart. A null name still binds to this overload
            // at compile time, because Guid cannot be null.
            return (OAuthResource)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthResource", new object[] { resourceName });
        }

        /// <summary>
        /// Get an OAuth Resource from it's ResourceTypeName, ClientID, ClientSecret
        /// </summary>
        /// <param name="ResourceTypeName">The typename of the resource type</param>
        /// <param name="ClientId">The Client Identifier</param>
        /// <param name="ClientSecret">The Client Secret</param>
        /// <returns>The OAuth Resource, or null if not found</returns>
        public OAuthResource GetOAuthResource(string ResourceTypeName, string ClientId, string ClientSecret)
        {
            // This is a third overload of the same operation, picked out by its three string
            // arguments. Keep the argument order as type name, client id, then secret.
            return (OAuthResource)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthResource", new object[] { ResourceTypeName, ClientId, ClientSecret});
        }

        /// <summary>
        /// Get all the OAuth Resources in CALRELIO
        /// </summary>
        /// <returns>A list of all the OAuth Resources, or null if none were found</returns>
        public List<OAuthResource> GetOAuthResources()
        {
            // This may return null instead of an empty list, so check before enumerating.
            return (List<OAuthResource>)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthResources", new object[0]);
        }


        /// <summary>
        /// Get all the OAuth Resources for validation in CALRELIO
        /// </summary>
        /// <returns>A list of all the OAuth Resources for validation, or null if none were found</returns>
        public List<OAuthResource> GetOAuthResourcesForValidation()
        {
            return (List<OAuthResource>)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthResourcesForValidation", new object[0]);
        }

        /// <summary>
        /// Gets all the Resources of a given type in CALRELIO
        /// </summary>
        /// <param name="resourceTypeName">The name of the Resource Type to match</param>
        /// <returns>A list of all the OAuth Resources, or null if none were found</returns>
        public List<OAuthResource> GetOAuthResources(string resourceTypeName)
        {
            // This shares the operation name with the parameterless GetOAuthResources. The single
            // string argument is what selects the filtered form.
            return (List<OAuthResource>)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthResources", new object[] { resourceTypeName });
        }

        /// <summary>
        /// Updates an OAuth Resource
        /// </summary>
        /// <param name="oldResource">The OAuth Resource to replace</param>
        /// <param name="newResource">The new OAuth Resource. Cannot be null.</param>
        /// <returns>The GUID ID of the updated resource</returns>
        public Guid UpdateOAuthResource(OAuthResource oldResource, OAuthResource newResource)
        {
            // A null oldResource is replaced by an empty OAuthResource so that the argument array
            // never holds a null entry. The bool array flags which arguments were really null:
            // index 0 is oldResource and index 1 is newResource. The flags must stay in the same
            // order as the arguments, or the receiving side will read the wrong one as missing.
            // newResource is still passed as it stands, so a null there shows up both in the array
            // and in its flag.
            return (Guid)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "UpdateOAuthResource",
                new object[] { oldResource ?? new OAuthResource(), newResource },
                new bool[] { oldResource == null, newResource == null });
        }

        /// <summary>
        /// Removes an OAuth Resource
        /// </summary>
        /// <param name="resourceName">The name of the resource</param>
        /// <returns>True of sucessful, False if not</returns>
        public bool RemoveOAuthResource(string resourceName)
        {
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "RemoveOAuthResource", new object[] { resourceName });
        }
        #endregion

        #region Resource Value methods
        /// <summary>
        /// Add a new OAuth Resource Value
        /// </summary>
        /// <param name="resourceValue">The value to add</param>
        /// <returns>True if sucessful, False if not</returns>
        public bool AddOAuthResourceValue(OAuthResourceValueEx resourceValue)
        {
            // Like the other adds, a null bool reply throws on unboxing.
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "AddOAuthResourceValue", new object[] { resourceValue });
        }

        /// <summary>
        /// Gets an OAuth Resource Value based on the resource it belongs to and its name
        /// </summary>
        /// <param name="resourceName">The name of the resource</param>
        /// <param name="parameterName">The name of the resource type parameter to match</param>
        /// <returns>The OAuth Resource Value or null if not found</returns>
        public OAuthResourceValueEx GetOAuthResourceValue(string resourceName, string parameterName)
        {
            // A missing value comes back as null through the reference cast.
            return (OAuthResourceValueEx)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthResourceValue", new object[] { resourceName, parameterName });
        }

        /// <summary>
        /// Get all the values belonging to an OAuth Resource
        /// </summary>
        /// <param name="resourceName">The name of the OAuth Resource</param>
        /// <returns>A list of the values belonging to the resource</returns>
        public List<OAuthResourceValueEx> GetOAuthResourceValues(string resourceName)
        {
            return (List<OAuthResourceValueEx>)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthResourceValues", new object[] { resourceName });
        }

        /// <summary>
        /// Update an OAuth Resource Value belonging to an OAuth Resource
        /// </summary>
        /// <param name="oldResourceValue">The OAuth Resource Value to replace</param>
        /// <param name="newResourceValue">The new OAuth Resource Value. Cannot be null</param>
        /// <returns>True if sucessful, False if not</returns>
        public bool UpdateOAuthResourceValue(OAuthResourceValueEx oldResourceValue, OAuthResourceValueEx newResourceValue)
        {
            // Same pattern as UpdateOAuthResource. A null oldResourceValue becomes an empty
            // OAuthResourceValueEx, and the bool array marks which of the two arguments were null,
            // in argument order. Adding a third argument here would need a third flag in the same
            // position.
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "UpdateOAuthResourceValue",
                new object[] { oldResourceValue ?? new OAuthResourceValueEx(), newResourceValue },
                new bool[] { oldResourceValue == null, newResourceValue == null, });
        }

        /// <summary>
        /// Remove an OAuth Resource Value belonging to an OAuth Resource Type
        /// </summary>
        /// <param name="resourceName">The name of the OAuth Resource</param>
        /// <param name="parameterName">The name of the parameter to remove</param>
        /// <returns>True if sucessful, False if not</returns>
        public bool RemoveOAuthResourceValue(string resourceName, string parameterName)
        {
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "RemoveOAuthResourceValue", new object[] { resourceName, parameterName });
        }
        #endregion
        #region Session methods
        /// <summary>
        /// Adds a new session state.
        /// </summary>
        /// <param name="state">The state data.</param>
        /// <returns>The id of the new session.</returns>
        public Guid AddOAuthSessionState(OAuthSessionState state)
        {
            // The reply is unboxed to Guid, so a null reply throws.
            return (Guid)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "AddOAuthSessionState", new object[] { state });
        }

        /// <summary>
        /// Adds a new session state with a specific session id.
        /// </summary>
        /// <param name="state">The state data.</param>
        /// <param name="sessionId">The session id.</param>
        public void AddOAuthSessionState(OAuthSessionState state, Guid sessionId)
        {
            // This shares its operation name with the one-argument overload. The extra Guid
            // argument selects the form with a caller-chosen id, and any reply is discarded.
            RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "AddOAuthSessionState", new object[] { state, sessionId });
        }

        /// <summary>
        /// Gets the session state for a session id.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <returns>The session state.</returns>
        public OAuthSessionState GetOAuthSessionState(Guid sessionId)
        {
            // A null reply passes through, so an unknown session id can surface as null.
            return (OAuthSessionState)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthSessionState", new object[] { sessionId });
        }

        /// <summary>
        /// Deletes the specified session state.
        /// </summary>
        /// <param name="sessionId">The session id of the state to delete.</param>
        public void DeleteOAuthSessionState(Guid sessionId)
        {
            // Any reply is discarded, so a missing session id is not reported through a return
            // value.
            RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "DeleteOAuthSessionState", new object[] { sessionId });
        }
        #endregion

        #region Token Replacement methods
        /// <summary>
        /// Add a new OAuth Resource Token Replacement Value
        /// </summary>
        /// <param name="oAuthTokenReplacementValue">The value to add</param>
        /// <returns>True if sucessful, False if not</returns>
        public bool AddOAuthTokenReplacementValue(OAuthTokenReplacementValue oAuthTokenReplacementValue)
        {
            // A null bool reply throws on unboxing instead of counting as failure.
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "AddOAuthTokenReplacementValue", new object[] { oAuthTokenReplacementValue });
        }

        /// <summary>
        /// Gets an OAuth Replacement Value based on the resource it belongs to and its name
        /// </summary>
        /// <param name="resourceName">The name of the resource</param>
        /// <param name="parameterName">The name of the resource type parameter to match</param>
        /// <returns>The OAuth Resource Replacement Value or null if not found</returns>
        public OAuthTokenReplacementValue GetOAuthTokenReplacementValue(string resourceName, string parameterName)
        {
            return (OAuthTokenReplacementValue)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthTokenReplacementValue", new object[] { resourceName, parameterName });
        }

        /// <summary>
        /// Get all the token replacement values belonging to an OAuth Resource
        /// </summary>
        /// <param name="resourceName">The name of the OAuth Resource</param>
        /// <returns>A list of the values belonging to the resource</returns>
        public List<OAuthTokenReplacementValue> GetOAuthTokenReplacementValues(string resourceName)
        {
            return (List<OAuthTokenReplacementValue>)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthTokenReplacementValues", new object[] { resourceName });
        }

        /// <summary>
        /// Remove an OAuth Resource Token Replacement Value belonging to an OAuth Resource Type
        /// </summary>
        /// <param name="resourceName">The name of the OAuth Resource</param>
        /// <param name="parameterName">The name of the parameter to remove</param>
        /// <returns>True if sucessful, False if not</returns>
        public bool RemoveOAuthTokenReplacementValue(string resourceName, string parameterName)
        {
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "RemoveOAuthTokenReplacementValue", new object[] { resourceName, parameterName });
        }

        /// <summary>
        /// Update an OAuth Resource Token Replacement Value belonging to an OAuth Resource
        /// </summary>
        /// <param name="oldValue">The OAuth Resource Token Replacement Value to replace</param>
        /// <param name="newValue">The new OAuth Resource Token Replacement Value. Cannot be null</param>
        /// <returns>True if sucessful, False if not</returns>
        public bool UpdateOAuthTokenReplacementValue(OAuthTokenReplacementValue oldValue, OAuthTokenReplacementValue newValue)
        {
            // Same null-substitution pattern. A missing oldValue is sent as an empty
            // OAuthTokenReplacementValue, with its flag at index 0 set to true. newValue's flag is
            // at index 1. Keep both arrays the same length and order.
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "UpdateOAuthTokenReplacementValue",
                new object[] { oldValue ?? new OAuthTokenReplacementValue(), newValue },
                new bool[] { oldValue == null, newValue == null, });
        }
        #endregion
        #region Token methods

        /// <summary>
        /// Gets all the OAuth Collaboration Tokens in the CALRELIO database in the system.
        /// </summary>
        /// <returns>A list of the OAuth Collaboration Tokens</returns>
        public List<OAuthTokenEx> GetOAuthTokens()
        {
            // The reply must be exactly a List<OAuthTokenEx>, or the cast throws.
            return (List<OAuthTokenEx>)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthTokens", new object[0]);
        }

        /// <summary>
        /// Gets all the OAuth App Only Tokens in the CALRELIO database in the system.
        /// </summary>
        /// <returns>A list of the OAuth App Only Tokens</returns>
        public List<OAuthTokenEx> GetOAuthAppOnlyTokens()
        {
            // This uses the same element type as GetOAuthTokens. Only the operation name separates
            // app-only tokens from the other tokens.
            return (List<OAuthTokenEx>)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthAppOnlyTokens", new object[0]);
        }

        /// <summary>
        /// Remove an OAuth Collaboration Token from the CALRELIO database for a given user.
        /// </summary>
        /// <param name="resourceID">The GUID ID of the OAuth Resource.</param>
        /// <param name="credentialID">The GUID ID of the user.</param>
        /// <param name="resourceAudience">The audience of the OAuth Resource.</param>
        /// <returns>True if the delete was sucessful, False if not</returns>
        public bool RemoveOAuthToken(Guid resourceID, Guid credentialID, string resourceAudience = "")
        {
            // resourceAudience defaults to an empty string, never null, so the array always
            // carries three non-null entries unless a caller passes null explicitly.
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "RemoveOAuthToken", new object[] { resourceID, credentialID, resourceAudience });
        }

        /// <summary>
        /// Remove all OAuth Collaboration tokens from the CALRELIO database for a given resource.
        /// </summary>
        /// <param name="resourceID">The GUID ID of the OAuth Resource.</param>
        /// <returns>True if the delete was sucessful, False if not</returns>
        public bool RemoveOAuthTokens(Guid resourceID)
        {
            // This removes by resource id alone, covering every user's token for that resource in
            // a single call.
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "RemoveOAuthTokens", new object[] { resourceID });
        }

        /// <summary>
        /// Remove all OAuth Collaboration tokens from the CALRELIO database that has a resource audience that corresponds to the parameter.
        /// </summary>
        /// <param name="resourceAudience">The audience of the OAuth Resource.</param>
        /// <returns>True if the delete was sucessful, False if not</returns>
        public bool RemoveOAuthTokensByResourceAudience(string resourceAudience)
        {
            // This matches on audience across all resources, not on a single resource id.
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "RemoveOAuthTokensByResourceAudience", new object[] { resourceAudience });
        }

        /// <summary>
        /// Removes all claim identities by the resource audience.
        /// </summary>
        /// <param name="resourceAudience">The resource audience.</param>
        /// <returns>True if the delete was successful.</returns>
        public bool RemoveOAuthIdentitiesByResourceAudience(string resourceAudience)
        {
            // This has the same audience-only scope as RemoveOAuthTokensByResourceAudience, but it
            // targets identities rather than tokens.
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "RemoveOAuthIdentitiesByResourceAudience", new object[] { resourceAudience });
        }

        /// <summary>
        /// Remove an OAuth App Only Token from the CALRELIO database for a given resource.
        /// </summary>
        /// <param name="resourceID">The GUID ID of the OAuth Resource.</param>
        /// <returns>True if the delete was sucessful, False if not</returns>
        public bool RemoveOAuthAppOnlyToken(Guid resourceID)
        {
            // Passing an empty string matches the default audience used by RemoveOAuthToken. Both
            // overloads therefore hit the same remote operation with two arguments.
            return RemoveOAuthAppOnlyToken(resourceID, "");
        }

        /// <summary>
        /// Remove an OAuth App Only Token from the CALRELIO database for a given resource.
        /// </summary>
        /// <param name="resourceID">The GUID ID of the OAuth Resource.</param>
        /// <param name="resourceAudience">The audience of the OAuth Resource.</param>
        /// <returns>True if the delete was sucessful, False if not</returns>
        public bool RemoveOAuthAppOnlyToken(Guid resourceID, string resourceAudience)
        {
            // Two arguments are always sent. The parameterless-audience overload supplies an empty
            // string.
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "RemoveOAuthAppOnlyToken", new object[] { resourceID, resourceAudience });
        }

        /// <summary>
        /// Remove all OAuth App Only Tokens from the CALRELIO database for a given resource.
        /// </summary>
        /// <param name="resourceID">The GUID ID of the OAuth Resource.</param>
        /// <returns>True if the delete was sucessful, False if not</returns>
        public bool RemoveOAuthAppOnlyTokens(Guid resourceID)
        {
            // The plural form takes only the resource id, with no audience argument.
            return (bool)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "RemoveOAuthAppOnlyTokens", new object[] { resourceID });
        }
        #endregion

        /// <summary>
        /// Performs the OAuth token exchange and sends the user back to their destination site upon success.
        /// </summary>
        /// <param name="authCode">The authorization code.</param>
        /// <param name="state">The state which identifies the session and contains return information.</param>
        public void DoOAuthTokenExchange(string authCode, string state)
        {
            // This returns nothing. Success or failure of the exchange is visible only through
            // exceptions raised by RemoteSessionCall.
            RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "DoOAuthTokenExchange", new object[] { authCode, state });
        }

        /// <summary>
        /// Gets the SharePoint High Trust Issuer Id for this CALRELIO Server.
        /// </summary>
        /// <returns>String if valid issuer id else null</returns>
        public string GetSharePointHighTrustIssuerId()
        {
            // A null reply is passed straight through, which is how the absence of an issuer id is
            // reported.
            return (string)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetSharePointHighTrustIssuerId", new object[0]);
        }

        /// <summary>
        /// Gets the current host server token endpoint.
        /// </summary>
        /// <returns>String if the endpoint exists else NULL</returns>
        public string GetHostServerTokenEndpoint()
        {
            // A null reply is passed straight through when no endpoint exists.
            return (string)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetHostServerTokenEndpoint", new object[0]);
        }

        /// <summary>
        /// Gets the signing certificate's public key.
        /// </summary>
        /// <returns>String.</returns>
        public string GetK2SigningCertificatePublicKey()
        {
            // The key is returned as a string exactly as the server sends it. No parsing or
            // validation happens here.
            return (string)RemoteSessionCall("SourceCode.Security.OAuth.OAuthManagement", "GetK2SigningCertificatePublicKey", new object[0]);
        }
    }
}
