/*
 * Serves an AJAX request for user profile details. A request from a user whose identity reports
 * not authenticated is rejected with HTTP 403. Otherwise the JSON in the "data" form field is
 * deserialized into a UserLoadRequest and handed to UserLoader. The result is written back as JSON
 * with response caching turned off.
 */
using System.Web;
using System.Web.Script.Serialization;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Management;
using SourceCode.Forms.Controls.Web.ControlPack.Common;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
	[ClientAjaxHandler("SourceCode.Forms.ControlPack.UserProfileLoader.sdk")]
	public class UserLoaderhandler : IHttpHandler
	{
		/// <summary>
		/// Returning false means ASP.NET does not reuse this handler instance across requests.
		/// </summary>
		public bool IsReusable
		{
			get
			{
				return false;
			}
		}

		public void ProcessRequest(HttpContext context)
		{
            if (context?.User?.Identity?.IsAuthenticated == false)
            {
                throw new HttpException(403, "AnonymousAccessNotAllowed");
            }
            var json = new JavaScriptSerializer();
            var parameters = context.Request.Form;
            
            // A missing "data" field reaches the deserializer as null.
            var request = json.Deserialize<UserLoadRequest>(parameters["data"]);
            var loader = new UserLoader();
            UserLoadResponse response = loader.LoadUsersDetails(request);

            context.Response.SetNoCaching();
          
            context.Response.Write(json.Serialize(response));
		}
	}
}
