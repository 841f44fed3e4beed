/*
 * Small web API helpers: Unit wraps one item in a one-element sequence, and GetFormUrl turns a
 * task's Data into an http or https form URL, adding a SharedUser query value for openable tasks
 * allocated to another user.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using SourceCode.Client.Workflow;

namespace SourceCode.Services.WebApi
{
	public static class Utilities
	{
		public static IEnumerable<T> Unit<T>(this T item) => new[] { item };

		public static string GetFormUrl(IWorkflowTask task)
		{
			// A relative path or an ftp URI fails GetValidUri, so the method returns null.
			if (task != null && !String.IsNullOrEmpty(task.Data) && GetValidUri(task.Data, out Uri uriResult))
			{
				String pageUrl = uriResult.AbsoluteUri;

				if (CanOpen(task))
				{
					// For shared tasks out-of-office mode only
					pageUrl = DecorateForOutOfOffice(pageUrl, task.AllocatedUserFqn);
				}

				return pageUrl;
			}

			return null;
		}

		/// <summary>
		/// Only NotSet, Open and Sleep tasks get the shared-user decoration; any other status
		/// returns the plain URL.
		/// </summary>
		private static bool CanOpen(IWorkflowTask task)
		{
			return task.Status == WorkflowTaskStatus.NotSet
				|| task.Status == WorkflowTaskStatus.Open
				|| task.Status == WorkflowTaskStatus.Sleep;
		}
		private static bool GetValidUri(string url, out Uri uriResult) => 
			Uri.TryCreate(url, UriKind.Absolute, out uriResult) && 
			(uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);

		private static String DecorateForOutOfOffice(String url, String fqn)
		{
			if (!string.IsNullOrEmpty(fqn))
			{
				string fqUserName = null;
				if (fqn.Contains(":"))
				{
					// For "label:DOMAIN\bob" this keeps "DOMAIN\bob"; without a colon fqUserName
					// stays null, so the URL is decorated unless the principal's name is also
					// null.
					fqUserName = fqn.Split(':')[1];
				}

				if (IsNotCurrentUser(fqUserName))
				{
					// The whole fqn, prefix included, is escaped, so ':' becomes %3A and '\'
					// becomes %5C.
					fqn = Uri.EscapeDataString(fqn);

					// Check to see if the URL already has querystring values
					if (url.LastIndexOf('?') > 0)
					{
						url = url + @"&SharedUser=" + fqn;
					}
					else
					{
						url = url + @"?SharedUser=" + fqn;
					}
				}
			}

			return url;
		}

		private static bool IsNotCurrentUser(string allocatedUser)
		{
			// The comparison ignores case under the current culture, so "DOMAIN\Bob" counts as the
			// same user as "domain\bob".
			return !(String.Equals(Thread.CurrentPrincipal.Identity.Name, allocatedUser, StringComparison.CurrentCultureIgnoreCase));
		}
	}
}
