/*
 * Detects a request path segment that starts with "apps-", ignoring case, and turns it into a
 * redirect. GetAppsSegmentIndex finds the first such segment, TryCreate splits out the data type
 * and an optional following guid segment, and RedirectUri builds the target on the original
 * scheme, host and port.
 */
using System;
using System.Linq;

namespace SourceCode.Forms.Apps.Models
{
	public class AppsRequest
	{
		private const string AppsRequestPath = "apps-";

		public AppsRequest(Uri requestUri, string dataType, string guid)
		{
			if (requestUri == null)
			{
				throw new ArgumentNullException(nameof(requestUri));
			}

			if (string.IsNullOrEmpty(dataType))
			{
				throw new ArgumentNullException(nameof(dataType));
			}

			this.OriginalRequestUri = requestUri;
			this.DataType = dataType;
			this.Guid = guid;
		}

		public string DataType { get; }

		public string Guid { get; }

		public Uri OriginalRequestUri { get; }

		public static bool IsAppsRequest(Uri requestUri)
		{
			return GetAppsSegmentIndex(requestUri) >= 0;
		}

		public static bool TryCreate(Uri uri, out AppsRequest result)
		{
			int index = GetAppsSegmentIndex(uri);

			if (index < 0)
			{
				result = null;
				return false;
			}

			// For segments "/", "apps-form/", "123/" the index is 1, giving data type "form" and
			// guid "123"; text after a second hyphen is dropped.
			string dataType = uri.Segments.ElementAt(index).Split('-')[1].TrimEnd('/');
			// With no next segment the guid is null, so RedirectUri builds a new-item fragment
			// instead of an edit one.
			string guid = uri.Segments.ElementAtOrDefault(index + 1)?.TrimEnd('/');

			result = new AppsRequest(uri, dataType, guid);

			return true;
		}

		public string RedirectUri(string path)
		{
			string fragment;
			if (!string.IsNullOrEmpty(this.Guid))
			{
				fragment = $"catid=2&action=edit&datatype={this.DataType}&guid={this.Guid}";
			}
			else
			{
				fragment = $"catid=2&action=new&datatype={this.DataType}";
			}

			UriBuilder builder = new UriBuilder
			{
				Scheme = this.OriginalRequestUri.Scheme,
				Host = this.OriginalRequestUri.Host,
				Port = this.OriginalRequestUri.Port,
				Path = path,
				Fragment = fragment
			};

			if (string.IsNullOrEmpty(this.OriginalRequestUri.Query))
			{
				builder.Query = "header=false&app=true";
			}
			else
			{
				// Substring(1) drops the leading "?", so "?x=1" becomes
				// "x=1&header=false&app=true".
				builder.Query = this.OriginalRequestUri.Query.Substring(1) + "&header=false&app=true";
			}

			return builder.Uri.OriginalString;
		}

		private static int GetAppsSegmentIndex(Uri requestUri)
		{
			// A null URI ends the loop at once, so -1 is returned.
			for (int i = 0; i < requestUri?.Segments.Length; i++)
			{
				if (requestUri.Segments[i].IndexOf(AppsRequestPath, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return i;
				}
			}

			return -1;
		}
	}
}
