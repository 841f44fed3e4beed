/*
 * Reads, saves and removes the current user's favorites through two injected providers, one for
 * reads and one for changes, exchanging JSON with the client. Every action is behind
 * [AuthorizeK2]. The write actions reject invalid bound models with HTTP 400 before touching the
 * providers.
 */
#region Using Statements

using System.Net;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;
using SourceCode.BeltaTia.Model.Favorites;
using SourceCode.BeltaTia.Pipeline.Http;
using SourceCode.WebDesigner.Interfaces.Providers;
using System.ComponentModel;

#endregion

namespace SourceCode.BeltaTia.Controllers
{
    [AuthorizeK2]
    public class FavoritesController : ApiController
    {
        public FavoritesController(IUserOptionsDataProvider userOptionsDataProvider, IUserOptionsManagementProvider userOptionsManagementProvider)
        {
            UserOptionsDataProvider = userOptionsDataProvider;
            UserOptionsManagementProvider = userOptionsManagementProvider;
        } 
        
        public IUserOptionsDataProvider UserOptionsDataProvider
        {
            get; set;
        }

        public IUserOptionsManagementProvider UserOptionsManagementProvider
        {
            get; set;
        }

        /// <summary>
        /// Gets the favorite configuration for the
        /// current user
        /// </summary>
        /// <param name="host">Host server</param>
        /// <returns>JSON representation</returns>
        [HttpGet]
        [Route("api/favorites/getuserfavorites")]
        [ActionName("GetUserFavorites")]
        [Description("Gets the favorites configuration for the current user")]
        public string GetUserFavorites(string host)
        {
            // host must be non-empty even though the provider call below takes no arguments.
            if(string.IsNullOrEmpty(host))
            {
                throw new System.ArgumentNullException("host");
            }
            // NullValueHandling.Ignore drops null properties from the JSON instead of writing them
            // as null.
            return JsonConvert.SerializeObject(UserOptionsDataProvider.GetUserFavorites(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore});
        }

        /// <summary>
        /// Saves the favorite configuration for the
        /// current user
        /// </summary>
        /// <param name="item">Favorite data model to save</param>
        /// <returns>Returns an empty string</returns>
        [HttpPost]
        [Route("api/favorites/saveuserfavorites")]
        [ActionName("SaveUserFavorites")]
        [Description("Saves the favorites configuration for the current user")]
        public string SaveUserFavorites(HostConfig item)
        {
            // ModelState reflects binding and validation of the posted HostConfig; any failure
            // ends the request with 400 Bad Request.
            if (!ModelState.IsValid)
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            // Only the Config part of the posted model is passed on, and the action returns an
            // empty string on success.
            UserOptionsManagementProvider.SaveUserFavorites(item.Config);
            return string.Empty;
        }

        /// <summary>
        /// Removes the favorite from the
        /// current user's configuration
        /// </summary>
        /// <param name="item">Unique identifier representing a favorite</param>
        /// <returns>Empty string</returns>
        [HttpPost]
        [Route("api/favorites/removeuserfavorite")]
        [ActionName("RemoveUserFavorite")]
        [Description("Removes the favorite from the current user's configuration")]
        public string RemoveUserFavorite(HostUniqueIdentifier item)
        {
            if (!ModelState.IsValid)
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            // UniqueIdentifier arrives as a string. int.Parse turns "42" into 42 and throws
            // FormatException for non-numeric text or OverflowException beyond the Int32 range.
            int id = int.Parse(item.UniqueIdentifier);
            UserOptionsManagementProvider.RemoveUserFavorite(id);
            return string.Empty;
        }
    }
}
