using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.BeltaTia.Model;
using SourceCode.BeltaTia.Pipeline.Http;
using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Controllers
{
    /// <summary>
    /// Identity Controller
    /// </summary>
    [AuthorizeK2]
    public class IdentityController : ApiController
    {
        /// <summary>
        /// Gets or sets the identity data provider
        /// </summary>
        /// <value>
        /// The identity data provider.
        /// </value>
        public IIdentityProvider IdentityProvider { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityController"/> class.
        /// </summary>
        /// <param name="identityProvider">The identity data provider.</param>
        public IdentityController(IIdentityProvider identityProvider)
        {
            IdentityProvider = identityProvider;
        }

        /// <summary>
        /// Gets the identities by group.
        /// </summary>
        /// <param name="host">Applies to.</param>
        /// <param name="label">The label.</param>
        /// <param name="identityFQName">The identity fqn.</param>
        /// <param name="page">partial name to search for. Defaults to empty string, i.e. all identities.</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>list of identities for a group label. Performs recursive lookup on nested Views</returns>
        [HttpGet]
        [Route("api/identity/identitiesbygroup")]
        [ActionName("IdentitiesByGroup")]
        [Description("Gets the identities by group")]
        public string GetIdentitiesByGroup(string host, string label, string identityFQName, int page, int pageSize)
        {
            // Passed straight through to the provider with no argument checks, unlike the other
            // actions.
            return IdentityProvider.GetIdentitiesByGroup(host, label, identityFQName, page, pageSize);
        }

        /// <summary>
        /// Retrieves the available security labels and the default label from Designer via CALRELIO Server
        /// </summary>
        /// <param name="host">CALRELIO Server where security labels will be fetched from.</param>
        /// <returns>The available security labels and the default label.</returns>
        [System.Web.Http.HttpGet]
        [Route("api/identity/getlabels")]
        [ActionName("GetLabels")]
        [Description("Get the available security labels and the default label")]
        public string ExecuteGetLabels(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                throw new System.ArgumentNullException("host");
            }

            return this.IdentityProvider.GetSecurityLabels(host);
        }

        /// <summary>
        /// Retrieves the identities based on the search criteria.
        /// </summary>
        /// <param name="inputs">Object containing required arguments to search the identities.</param>
        /// <returns>The identities that were a part of the search results.</returns>
        [System.Web.Http.HttpPost]
        [Route("api/identity/getidentities")]
        [ActionName("GetIdentities")]
        [Description("Get Identities")]
        public string GetIdentities(IdentitySearch inputs)
        {
            // A request with no body binds inputs as null, and this line would then throw
            // NullReferenceException.
            if (string.IsNullOrEmpty(inputs.host))
            {
                throw new System.ArgumentNullException("host");
            }

            if (string.IsNullOrEmpty(inputs.label))
            {
                throw new System.ArgumentNullException("label");
            }

            if (string.IsNullOrEmpty(inputs.partialName))
            {
                throw new System.ArgumentNullException("partialName");
            }

            // page itself is not checked; only pageSize must be positive.
            if (inputs.pageSize <= 0)
            {
                throw new System.ArgumentException("pageSize");
            }

            // typesToReturn must be a JSON array of strings such as ["User","Group"].
            var types = JsonConvert.DeserializeObject<List<string>>(inputs.typesToReturn);

            // A null or "null" typesToReturn deserializes to null, and Count then throws.
            if (types.Count == 0)
            {
                throw new System.ArgumentNullException("typesToReturnList");
            }

            return this.IdentityProvider.GetIdentities(inputs.host, inputs.label, inputs.partialName, inputs.page, inputs.pageSize, types);
        }

        /// <summary>
        /// Retrieves current user details from CALRELIO Server
        /// </summary>
        /// <returns>List of details pertaining to current user</returns>
        [HttpGet]
        [Route("api/identity/getcurrentuser")]
        [ActionName("GetCurrentUser")]
        [Description("Get details of current user")]
        public string GetCurrentUser()
        {
            // The fqn is always added, even when no user properties are found.
            var fqn = Utilities.GetContextUser(null);
            var userObj = JsonConvert.DeserializeObject<JObject>("{}");
            userObj.Add(new JProperty("fqn", fqn));

            var props = Utilities.GetUserProperties(fqn);
            foreach(var kvp in props)
            {
                // Only display name and email are exposed, matched case-insensitively and written
                // with lowercase keys.
                if (kvp.Key.Equals("displayname", System.StringComparison.InvariantCultureIgnoreCase) || kvp.Key.Equals("email", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    userObj.Add(new JProperty(kvp.Key.ToLower(), kvp.Value.ToString()));
                }

            }

            return JsonConvert.SerializeObject(userObj);
        }
    }
}
