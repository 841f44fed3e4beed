/*
 * Handles link requests over HTTP and answers in JSON. Parameters come from the form body on POST
 * or the query string on GET, and the method parameter picks one of four operations: load a link,
 * save it, fetch its category, or generate a unique system name. Saving and name generation run
 * the same name checks against the static character regex before they contact the server through
 * ConnectionClass. Any exception thrown by an operation is caught once in ProcessRequest and
 * written back as an error payload.
 */
using System;
using System.Collections.Specialized;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using SourceCode.Framework.Serialization;
using SourceCode.Forms.Authoring;
using ForgeAppFramework = SourceCode.Forms.AppFramework;
using ForgeUtilities = SourceCode.Forms.Utilities;
using ForgeManagement = SourceCode.Forms.Management;
using DesignerControls = SourceCode.Forms.Controls.Web;
using ForgeRuntime = SourceCode.Forms.Runtime;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Designers.WebUIDesigner.Links;
using SourceCode.Forms.Management.ObjectModel;
using SourceCode.SmartObjects.Management;
using static SourceCode.Forms.Designers.WebUIDesigner.Links.LinkUtilites;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using ExceptionHandler = SourceCode.Forms.AppFramework.ExceptionHandler;

namespace SourceCode.Forms.Links
{
	/// <summary>
	/// Summary description for AJAXCall
	/// </summary>
	[ValidateAntiXSRFToken]
	internal sealed class AJAXCall : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
	{

		/// <summary>
		/// Returning false makes ASP.NET create a new handler instance for each request instead of
		/// reusing one.
		/// </summary>
		public bool IsReusable
		{
			get
			{
				return false;
			}
		}

		public void ProcessRequest(HttpContext httpContext)
		{
			httpContext.Response.NoCache();
			httpContext.Response.ContentType = "application/json";
			NameValueCollection queryString = null;
			HttpRequest request = httpContext.Request;
			// The parameter names are the same for both verbs, so a client can send them in the
			// body or in the URL.
			switch (request.HttpMethod)
			{
				case "POST":
					queryString = request.Form;
					break;
				case "GET":
					queryString = request.QueryString;
					break;
			}

			var method = queryString["method"];
			string response = null;
			try
			{
				Guid guid;
				switch (method)
				{
					case "load":
						// A missing or malformed guid makes the Guid constructor throw, and the
						// catch below turns that into an error response.
						guid = new Guid(queryString["guid"]);
						response = LoadLink(guid);
						break;
					case "save":
						var definition = queryString["definition"];
						response = SaveLink(definition);
						break;
					case "getcategory":
						guid = new Guid(queryString["guid"]);
						response = GetCategoryInfoForLink(guid);
						break;
					case "getUniqueSystemName":
						var displayName = queryString["displayName"];
						response = GetUniqueSystemName(displayName);
						break;
				}
			}
			catch (Exception ex)
			{
				// The error payload replaces any result, and the content type is switched from
				// JSON to text/xml to match it.
				response = ExceptionHandler.BuildError(ex, null, LoggingCategoryType.LinkManagement, true, LogType.All);
				httpContext.Response.ContentType = "text/xml";
			}
			// A method value that matches no case leaves response null, so the client receives the
			// default {"success":true} object.
			httpContext.Response.Write(response ?? new JObject(new JProperty("success", true)).ToString());
		}

		/// <summary>
		/// The _display name regex
		/// </summary>
		private static readonly Regex _displayNameRegex = new Regex(@"[*()\:""\\,.<>/?|]", RegexOptions.Compiled);

		/// <summary>
		/// load the specified link from manager
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		private string LoadLink(Guid guid)
		{
			using (var manager = ConnectionClass.GetFormsManager())
			{
				// Starting empty means a link that is not found and a link whose JSON is empty
				// both reach the same error below.
				string result = string.Empty;
				var link = manager.GetLink(guid);
				if (link != null)
				{
					result = link.ToJson();
				}

				if (string.IsNullOrEmpty(result))
				{
					// The Type and Source entries pass resource text to the error handler, and the
					// manager is still disposed as the throw leaves the using block.
					var exception = new ForgeManagement.CustomException(Resources.ExceptionHandler.HyperLinkError);
					exception.Data["Type"] = Resources.ExceptionHandler.HyperLinkErrorType;
					exception.Data["Source"] = Resources.ExceptionHandler.HyperLinkErrorSource;
					throw exception;
				}
				return result;
			}
		}

		/// <summary>
		/// save the specified link
		/// </summary>
		/// <param name="definitionJson">definition json of the link to save</param>
		/// <returns></returns>
		private string SaveLink(string definitionJson)
		{
			string guid = "";
			var link = new Link();
			link.FromJson(definitionJson);

			// Checks run in a fixed order and stop at the first failure: empty, whitespace only,
			// over 200 characters, then forbidden characters. For example, a DisplayName of
			// "Q1.Report" passes the first three and fails only on its period.
			if (string.IsNullOrEmpty(link.DisplayName) || string.IsNullOrEmpty(link.Name))
			{
				throw new Exception(Resources.LinjaldaVex.LinkErrorEmptyName);
			}
			if (link.DisplayName.Trim() == string.Empty || link.Name.Trim() == string.Empty)
			{
				throw new Exception(Resources.LinjaldaVex.LinkErrorNameWithOnlySpaces);
			}
			// Length counts the untrimmed text, so leading and trailing spaces count toward the
			// 200-character limit.
			if (link.DisplayName.Length > 200 || link.Name.Length > 200)
			{
				throw new Exception(Resources.LinjaldaVex.LinkErrorLongName);
			}
			if (_displayNameRegex.IsMatch(link.DisplayName) || _displayNameRegex.IsMatch(link.Name))
			{
				throw new Exception(Resources.LinjaldaVex.LinkErrorNameWithInvalidCharacters);
			}

			Link saveResult = null;
			using (var manager = ConnectionClass.GetFormsManager())
			{
				saveResult = manager.SaveLink(link);

				var framework = new DesignerFramework();
				// The recent categories come from the CategoryPath of the saved result, not from
				// the submitted definition.
				framework.UpdateRecentUserCategories(saveResult.CategoryPath);
			}

			guid = saveResult.Guid.ToString();

			// The anonymous member named guid nests the id, which gives
			// {"success":true,"guid":{"guid":"..."}}.
			return JObject.FromObject(new { success = true, guid = new { guid } }).ToString();
		}

		/// <summary>
		/// returns the category info for the specified link
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		private string GetCategoryInfoForLink(Guid guid)
		{
			// Json.NET serializes whatever GetLinkCategory returns as it is, so a null category
			// becomes the text null and raises no error here.
			return JsonConvert.SerializeObject(ConnectionClass.GetCategoryHelper().GetLinkCategory(guid));
		}

		/// <summary>
		/// create the unique name of the link using display name
		/// </summary>
		/// <param name="displayName"></param>
		/// <returns></returns>
		private string GetUniqueSystemName(string displayName)
		{
			// Applies the same checks in the same order as SaveLink, but to the display name
			// alone.
			if (string.IsNullOrEmpty(displayName))
			{
				throw new Exception(Resources.LinjaldaVex.LinkErrorEmptyName);
			}
			if (displayName.Trim() == string.Empty)
			{
				throw new Exception(Resources.LinjaldaVex.LinkErrorNameWithOnlySpaces);
			}
			if (displayName.Length > 200)
			{
				throw new Exception(Resources.LinjaldaVex.LinkErrorLongName);
			}
			if (_displayNameRegex.IsMatch(displayName))
			{
				throw new Exception(Resources.LinjaldaVex.LinkErrorNameWithInvalidCharacters);
			}

			string newSystemName = string.Empty;
			using (var manager = ConnectionClass.GetFormsManager())
			{
				newSystemName = manager.GetUniqueLinkName(displayName);
			}
			// The reply echoes the validated display name next to the name the manager generated.
			return JObject.FromObject(new { success = true, name = newSystemName, displayName = displayName }).ToString();
		}
	}
}
