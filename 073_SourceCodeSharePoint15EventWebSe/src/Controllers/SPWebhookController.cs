using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

using Newtonsoft.Json;

using SourceCode.SharePoint15.Event.WebService.Helpers;
using SourceCode.SharePoint15.Event.WebService.Models;
using SourceCode.SharePoint15.Utilities;

namespace SourceCode.SharePoint15.Event.WebService.Controllers
{
	public class SPWebhookController : ApiController
	{
		private const string ExecutingAssembly = "SourceCode.SharePoint15.Event.WebService";
		private const string ExecutingClass = "SourceCode.SharePoint15.Event.WebService.SPWebhookController";

		IEventHubHelper eventHubHelper;

		public string _hostServerConnectionString = string.Empty;

		public SPWebhookController()
		{
			eventHubHelper = new EventHubHelper();
		}

		public SPWebhookController(IEventHubHelper p_eventHubHelper)
		{
			eventHubHelper = p_eventHubHelper;
		}

		// SharePoint WebHook callback
		// Incoming notifications
		[HttpPost]
		public HttpResponseMessage HandleRequest()
		{
			HttpResponseMessage resp = new HttpResponseMessage(HttpStatusCode.BadRequest);
			var traceWriter = Configuration.Services.GetTraceWriter();
			string respMessage = string.Empty;
			var subscriptions = new List<string>();

			using (Logger logger = new Logger())
			{
				LogMessage(logger, "Called SPWebhookController", LogType.Information, "SPWebhooks");
			}

			// First, check if this is coming from the SharePoint webhook infrastructure while it is trying to validate a new or refresh webhook subscription.
			var parameters = HttpUtility.ParseQueryString(Request.RequestUri.Query);
			if (parameters.AllKeys.Contains("validationtoken"))
			{
				// According to the validation process documentation for a SharePoint webhook subscription validation 
				// process this is a request from SharePoint with a query string parameter called "validationtoken". All I need to do is to return 
				// back the validation token from SharePoint back to the webhook endpoint to complete the validation.
				resp = new HttpResponseMessage(HttpStatusCode.OK);
				respMessage = parameters.GetValues("validationtoken")[0].ToString();
				resp.Content = new StringContent(respMessage);
				using (Logger logger = new Logger())
				{
					LogMessage(logger, String.Format("Received validation token: {0}", respMessage), LogType.Information, "SPWebhooks");
				}
				// This is the end of the validation process and validation token is returned in this response. All done
				return resp;
			}

			// This is not a request from SharePoint webhook infrastructure trying to validate an endpoint, 
			// this sample expects that this http post should include a JSON serialized content accourding to 
			// the webhook notification json format.
			var content = Request.Content.ReadAsStringAsync().Result;
			if (!String.IsNullOrEmpty(content))
			{
				IEnumerable<SPWebhookNotification> notificationList = null;

				try
				{
					SPWebhookContent notifications = JsonConvert.DeserializeObject<SPWebhookContent>(content);
					notificationList = notifications?.Value?.Where(n => n != null).ToList();
				}
				catch (JsonException jsonException)
				{
					using (Logger logger = new Logger())
					{
						LogMessageError(logger, String.Format("JSON deserialization error: {0}", jsonException.InnerException), jsonException.InnerException ?? jsonException, LogType.Error, "SPWebhooks");
					}

					return resp;
				}

				// Got notifications parsed succesfully
				if (notificationList != null && notificationList.Any())
				{
					foreach (SPWebhookNotification notification in notificationList)
					{
						Task.Factory.StartNew(() =>
						{
							// Get notification content from resource (i.e. get changes)
							Guid listId = new Guid(notification.Resource);

							//get list url
							ListSubscription listSubscription = eventHubHelper.GetSharePointListSubscription(listId);

							// Only the subscription stored for the list may start its process.
							if (string.IsNullOrEmpty(listSubscription.SubscriptionId) || !string.Equals(notification.SubscriptionId, listSubscription.SubscriptionId, StringComparison.OrdinalIgnoreCase))
							{
								return;
							}

							//start process to dispatch event into eventbus
							eventHubHelper.StartProcess(listId, listSubscription.SiteURL, listSubscription.ListDisplayName);
						});
					}

					resp = new HttpResponseMessage(HttpStatusCode.OK);
				}
			}
			return resp;
		}

		// Utility methods to split handling logic and keep it short.
		private void LogMessage(Logger logger, string message, LogType logtype, string methodName)
		{
			switch (logtype)
			{
				case LogType.Information:
					logger.LogInformation(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, message, message, message);
					break;
				case LogType.Warning:
					logger.LogWarning(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, message);
					break;
			}
		}

		private void LogMessageError(Logger logger, string message, Exception exception, LogType logtype, string methodName)
		{
			switch (logtype)
			{
				case LogType.Error:
					logger.LogError(LogSourceTypes.K2SharePointWorkflowIntegration, ExecutingAssembly, ExecutingClass, methodName, exception, message);
					break;
			}
		}
	}
}
