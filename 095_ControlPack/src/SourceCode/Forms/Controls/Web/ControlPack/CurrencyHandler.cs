/*
 * Two HTTP endpoints are registered for client-side AJAX calls. CurrencyHandler branches on the
 * "op" request parameter. For "getCurrencies" it reads a SmartObject list identified by a GUID and
 * writes the currency codes as a JSON-style string. For any other op it turns the request's
 * "Locale" culture into an ISO currency symbol and writes it as serialized CurrencyDetails.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;

using SourceCode.Forms.Controls.Web.SDK.Attributes;
using Newtonsoft.Json;
using System.Runtime.Serialization.Json;
using System.Globalization;
using System.IO;
using SourceCode.Forms.Controls.Web.SDK.Utilities;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
	[ClientAjaxHandler("CurrencyImage.handler")]
	public class CurrencyImageHandler : IHttpHandler
	{
		#region IHttpHandler Members

		public bool IsReusable
		{
			get { return true; }
		}

		public void ProcessRequest(HttpContext context)
		{
		}

		#endregion
	}

	[ClientAjaxHandler("Currency.handler")]
	public class CurrencyHandler : IHttpHandler
	{
		#region IHttpHandler Members

		/// <summary>
		/// Returning true lets ASP.NET reuse one instance across requests, so per-request data
		/// stays in locals.
		/// </summary>
		public bool IsReusable
		{
			get { return true; }
		}

		public void ProcessRequest(HttpContext context)
		{
			StringBuilder builder = new StringBuilder();

			// A missing or whitespace-only parameter becomes an empty string instead of null.
			string op = string.IsNullOrWhiteSpace(context.Request.Params["op"]) ? string.Empty : context.Request.Params["op"];
			string smoId = string.IsNullOrWhiteSpace(context.Request.Params["smoId"]) ? string.Empty : context.Request.Params["smoId"];
			string smoFlag = string.IsNullOrWhiteSpace(context.Request.Params["smoFlag"]) ? string.Empty : context.Request.Params["smoFlag"];
			
			string method = "GetList"; // hardcoded

			// This branch returns early, so it writes without the JSON content-type header that
			// the locale path adds.
			if (op == "getCurrencies")
			{
				string data = GetCurrencies(smoId, method, smoFlag);
				context.Response.Write(data);
				return;
			}

			try
			{
				// The culture's LCID feeds RegionInfo, so "en-US" yields "USD". A neutral culture
				// such as "en" makes RegionInfo throw, which sends control to the catch.
				CurrencyDetails details = new CurrencyDetails(new RegionInfo(new System.Globalization.CultureInfo(context.Request["Locale"]).LCID).ISOCurrencySymbol);
				DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(CurrencyDetails));

				using (MemoryStream stream = new MemoryStream())
				{
					serializer.WriteObject(stream, details);
					// The stream is rewound so ReadToEnd starts from the serialized bytes. Without
					// this it would read nothing.
					stream.Position = 0;

					using (StreamReader sr = new StreamReader(stream))
					{
						builder.Append(sr.ReadToEnd());
					}
				}
				
				context.Response.AddHeader("Content-Type", "application/json; charset=utf-8");
			}
			catch (Exception ex)
			{
				var serializerSettings = JsonSerializer.Create();
				var exception = JsonConvert.SerializeObject(new { Message = Common.ExceptionHandler.BuildErrorException(ex).Message });
			}

			// The builder is still empty if the try block failed, so the response body is then
			// empty.
			context.Response.Write(builder.ToString());
		}

		private string GetCurrencies(string id, string method, string flag = null)
		{
			string res = string.Empty;
			Guid guid = new Guid(id);

			SourceCode.SmartObjects.Client.SmartObjectClientServer server = ConnectionClass.GetSmartObjectClient();

			SourceCode.SmartObjects.Client.SmartObject obj = server.GetSmartObject(guid);

			obj.MethodToExecute = method;

			// Only the exact flag "designtimeSortByCode" sorts by Code. Null, empty or any other
			// value sorts by Name.
			if (!string.IsNullOrWhiteSpace(flag) && flag == "designtimeSortByCode")
			{
				obj.ListMethods[method].OrderBy.Add(obj.Properties["Code"], SourceCode.SmartObjects.Client.OrderByDirection.ASC);
			}else{
				obj.ListMethods[method].OrderBy.Add(obj.Properties["Name"], SourceCode.SmartObjects.Client.OrderByDirection.ASC);
			}

			SourceCode.SmartObjects.Client.SmartObjectList list = server.ExecuteList(obj);

			SourceCode.SmartObjects.Client.SmartObjectCollection items = list.SmartObjectsList;

			// With zero rows the result is an empty string, not an empty JSON object.
			if (items.Count > 0)
			{
				var output = new StringBuilder(list.SmartObjectsList.Count * 3000);
				var values = new StringBuilder(list.SmartObjectsList.Count * 3000);
				var displays = new StringBuilder(list.SmartObjectsList.Count * 3000);

				for (int i = 0; i < items.Count; i++)
				{
					// Both arrays hold Code. The trailing commas are trimmed below, so codes USD
					// and EUR give "values":["USD","EUR"].
					values.AppendFormat("\"{0}\",", items[i].Properties["Code"].Value);
					displays.AppendFormat("\"{0}\",", items[i].Properties["Code"].Value);
				}

				output.AppendFormat("{{\"values\":[{0}], \"displays\":[{1}], \"noIcons\":true,\"iconClasses\":[{2}]}}", values.ToString().TrimEnd(new char[] { ',' }), displays.ToString().TrimEnd(new char[] { ',' }), string.Empty);

				res = output.ToString();
			}

			return res;
		}

		#endregion
	}
}
