/*
 * Serves user lookups over HTTP: one user by fully qualified name or by domain and user route
 * segments, the authenticated caller, or an OData-filtered list with a size cap. Requests for the
 * caller are answered from the forms client's user record. Every other lookup goes through the
 * identity context's user source and is mapped with User.FromApi. Both dependencies are lazy, so a
 * request only creates the one its branch touches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.OData.Query;
using SourceCode.Client.Identities;
using SourceCode.Forms.Client;
using SourceCode.Services.WebApi.Attributes;
using SourceCode.Services.WebApi.Models;

namespace SourceCode.Services.WebApi.Controllers.V1_0
{
    [K2WebApiAuthenticationFilter]
    public class UserController : ApiController, ICurrentUserFetcher
    {
        private readonly Lazy<IIdentityContext> _identityContext;
        private readonly Lazy<FormsClient> _formsClient;

        public UserController(
            Lazy<IIdentityContext> identityContext,
            Lazy<FormsClient> formsClient)
        {
            _identityContext = identityContext;
            _formsClient = formsClient;
        }

        /// <summary>
        /// Retrieves information for the current user.
        /// </summary>
        public User GetCurrentUser()
        {
            // Goes through the CURRENT branch of Get(string), which ignores case, so the lowercase
            // literal selects the caller.
            return Get("current");
        }

        /// <summary>
        /// Retrieves information for the specified user, based on the FQN.
        /// </summary>
        [Route(ApiConstants.ApiConst + "user/{domain}/{user}")]
        [Route(ApiConstants.FedConst + "user/{domain}/{user}")]
        [System.Web.Http.Description.ApiExplorerSettings(IgnoreApi = true)]
        public User Get(string domain, string user)
        {
            // Joins the route segments with a single backslash, so domain DEN and user bob become
            // DEN\bob, which then takes the normal identity lookup.
            string fqn = string.Format("{0}\\{1}", domain, user); 
            return Get(fqn);
        }

        /// <summary>
        /// Gets the user matching the specified FQN (Fully Qualified Name, "DOMAIN\user").
        /// If the user name equals "CURRENT", the name of the currently authenticated 
        /// user is used instead.
        /// Results returned from this call simply represent a snapshot of the user at the 
        /// time of invocation, their group membership is not dynamic.
        /// </summary>
        /// <param name="id">The fully qualified name (FQN) of the user.</param>
        public User Get(string id)
        {
            // The comparison ignores case, so current, Current and CURRENT all select the caller;
            // this branch never queries the identity context and never returns 404.
            if (string.Equals("CURRENT", id, StringComparison.InvariantCultureIgnoreCase))
            {
                var fcUser = _formsClient.Value.User;
                // Each entry enumerated from Properties is used as a property name and looked up
                // again on Properties for its value, giving one ExtendedProperty per entry.
                return new User
                {
                    DisplayName = fcUser.DisplayName,
                    Email = fcUser.Email,
                    Fqn = fcUser.FQN,
                    Manager = fcUser.Manager,
                    Username = fcUser.Name,
                    ExtendedProperties = new Collection<ExtendedProperty>(fcUser.Properties
                        .Select(x => new ExtendedProperty()
                        {
                            Name = x,
                            Value = fcUser.Properties[x]
                        }).ToList())
                };
            }

            // Format the username just as HostServer expects.
            id = this._identityContext.Value.Users.FormatUsername(id);

            // The FQN comparison ignores case; FirstOrDefault keeps only the first match and
            // yields null when nothing matches.
            var user = _identityContext.Value.Users.Where(x => string.Equals(x.Fqn, id, StringComparison.InvariantCultureIgnoreCase)).AsEnumerable().FirstOrDefault();
            if (user == null)
            {
                // An unknown user becomes a 404 response rather than a null body.
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            return Models.User.FromApi(user);
        }

        /// <summary>
        /// Gets a collection of users, limited to the configured maximum (the userLimit setting).
        /// Supports results being filtered via OData.
        /// </summary>
        /// <param name="queryOptions">Use to rerieve filtered results.</param>
        [Route(ApiConstants.FedConst + "user")]
        [Route(ApiConstants.ApiConst + "user")]
        public IEnumerable<User> Get(ODataQueryOptions<User> queryOptions = null)
        {
            // Convert.ToInt32 turns a missing setting into 0, which the next check replaces with
            // 15; a non-numeric value throws FormatException.
            int userLimit = Convert.ToInt32(ConfigurationManager.AppSettings["userLimit"]);
            if (userLimit < 1)
                userLimit = 15; // Just a failsafe (we don't want to accidently return all users).
            
            var query = this._identityContext.Value.Users;
            var builder = new ODataUserQueryBuilder().ForRequest(this.Request);
            // The request's OData filters are applied first and the cap second, so with userLimit
            // 15 and 40 matching users only the first 15 come back; ToList runs the query before
            // the method returns.
            return builder.Build(query)
                .Take(userLimit)
                .Select(x => Models.User.FromApi(x))
                .ToList();
        }
    }
}
