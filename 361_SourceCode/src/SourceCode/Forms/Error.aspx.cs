/*
 * Renders the error page for the server's last exception, after removing any gzip or deflate
 * filter from the response. Page_Load takes the inner exception when there is one and derives a
 * header, message and stack trace according to the exception kind. Request headers or form fields
 * named errMessage, errTitle and errDetail can then override that text. All of it is HTML-encoded,
 * then newlines become breaks before the literals are filled. _pageHeader must be set before
 * GetResource is called for the title.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO.Compression;

namespace SourceCode.Forms
{
	public partial class Error : AppFramework.BasePage
	{
		private const string HTML_BREAK = "<br/>";
		/// <summary>
		/// Empty unless a custom exception supplies a "Type" entry, in which case GetResource
		/// returns it as the header.
		/// </summary>
		private string _pageHeader = string.Empty;

		private const string portPrefix = "Port: ";
		private const string RedactedString = "*Redacted*";

		protected void Page_Load(object sender, EventArgs e)
		{
			// Discards anything the failing page wrote before the error content.
			Response.Clear();

			try
			{
				//remove compression stream from response filter
				RemoveCompressionStreams();

				var message = string.Empty;
				var stackTrace = string.Empty;

				Guid incidentId;
				var serverException = Server.GetLastError();

				Management.CustomException customEx = null;
				// Build incident
				if (serverException != null)
				{
					serverException = AppFramework.ExceptionHandler.BuildErrorException(serverException, out incidentId);
					// The custom exception may be the handler's result itself or one level down.
					customEx = (serverException as Management.CustomException) ?? (serverException.InnerException as Management.CustomException);
				}

				// Null when the server holds no error.
				var innerException = serverException == null ? null : serverException.InnerException ?? serverException;

				if (customEx != null)
				{
					// Custom exceptions carry display text in Data: "Type" for the header,
					// "Source" for the message (falling back to Message) and "Description" for the
					// detail.
					_pageHeader = innerException.Data["Type"] == null ? string.Empty : innerException.Data["Type"].ToString();
					message = innerException.Data["Source"] == null ? innerException.Message : innerException.Data["Source"].ToString();
					stackTrace = innerException.Data["Description"] == null ? string.Empty : innerException.Data["Description"].ToString();
					IsCustomException.Value = "true";
				}
				else if (innerException is ViewStateException)
				{
					var vsex = innerException as ViewStateException;
					var remoteAddress = vsex.RemoteAddress;
					var remotePort = vsex.RemotePort;

					// Masks the client address and port, e.g. "Port: 443" becomes "Port:
					// *Redacted*"; this branch leaves the stack trace empty.
					message = innerException.Message
					.Replace(remoteAddress, RedactedString);
					message = message.Replace(portPrefix + remotePort, string.Format("{0}{1}", portPrefix, RedactedString));
					message += innerException.InnerException == null ? string.Empty : "\r\n" + innerException.InnerException.Message.Replace(remoteAddress, RedactedString);
				}
				else if (innerException != null)
				{
					message = innerException.Message;
					message += innerException.InnerException == null ? string.Empty : HTML_BREAK + innerException.InnerException.Message;

					stackTrace = innerException.StackTrace ?? string.Empty;
					stackTrace += innerException.InnerException == null ? string.Empty : HTML_BREAK + innerException.InnerException.StackTrace;
				}

				var ex = innerException as ReflectionTypeLoadException;
				if (ex != null)
				{
					// Adds each loader exception's message and full text, since the outer message
					// does not name the failing types.
					foreach (var innerEx in ex.LoaderExceptions)
					{
						message += HTML_BREAK + innerEx.Message;
						stackTrace += @"<br/><br/>" + innerEx.ToString();
					}
				}

				var innerExceptionMessagesAndTrace = string.Empty;
				
				message = String.IsNullOrEmpty(message) ? Resources.ExceptionHandler.UnknownError : message;
				var source = innerException == null ? string.Empty : HTML_BREAK + innerException.Source;

				Func<string, string, string> getVariable = delegate(string name, string defaultValue)
				{
					// A header beats a form field and is URL-decoded, e.g. header errMessage
					// "a%20b" gives "a b"; blank values fall through to the default.
					return !string.IsNullOrWhiteSpace(Request.Headers[name]) ? HttpUtility.UrlDecode(Request.Headers[name]) : (!string.IsNullOrWhiteSpace(Request.Form[name]) ? Request.Form[name] : defaultValue);
				};

				message = getVariable("errMessage", message);
				innerExceptionMessagesAndTrace = getVariable("errTitle", string.IsNullOrEmpty(message) ? "Something went wrong" : this.GetResource("errorheader"));
				stackTrace = getVariable("errDetail", stackTrace);

				if (innerExceptionMessagesAndTrace.Equals("Error"))
				{
					innerExceptionMessagesAndTrace = Resources.ExceptionHandler.ErrorTitle;
				}

				// Encoding runs before the newline swap so the break tags it inserts stay markup.
				innerExceptionMessagesAndTrace = FixNewLines(LimitXSSRisk(innerExceptionMessagesAndTrace));
				message = FixNewLines(LimitXSSRisk(message));
				stackTrace = FixNewLines(LimitXSSRisk(stackTrace));
				source = FixNewLines(LimitXSSRisk(source));

				ErrorTitle.Text = innerExceptionMessagesAndTrace;
				ErrorHTML.Text = message;
				ErrorExcHTML.Text = stackTrace;

				ErrorExcHTMLCopy.Text = string.Format("{0}, {1}, {2}", message, source, stackTrace);

				// With no stack trace or extended detail off, details are hidden; otherwise the
				// error code and refresh link are.
				if (string.IsNullOrEmpty(stackTrace) || !AppFramework.ExceptionHandler.ExtendedExceptionDetailEnabled)
				{
					ErrorDetails.Visible = false;
					ErrorExcHTMLCopy.Visible = false;
				}
				else
				{
					ErrorCode.Visible = false;
					refreshLink.Visible = false;
				}
			}
			finally
			{
				// Runs even if building the page throws, so the error response is not cached.
				Response.Cache.SetCacheability(HttpCacheability.NoCache);
			}
		}
		public string GetResource(string item)
		{
			// Keys match case-insensitively; unknown keys yield an empty string.
			switch (item.ToLower())
			{
				case "errorheader":
					if (_pageHeader != string.Empty)
						return _pageHeader;
					else
						return Resources.ExceptionHandler.ErrorHeader;
				case "errordescription":
					return Resources.ExceptionHandler.ErrorDescription;
				case "errorexception":
					return Resources.ExceptionHandler.ErrorException;
				case "errorbutton":
					return Resources.ExceptionHandler.CopyDetailsHeaderText;
				case "errordetails":
					return Resources.ExceptionHandler.ErrorDetails;
				default:
					return string.Empty;
			}
		}

		private string FixNewLines(string value)
		{
			// Turns null into an empty string, including the null that LimitXSSRisk passes
			// through.
			return value == null ? string.Empty : value.Replace(Environment.NewLine, HTML_BREAK);
		}

		/// <summary>
		/// Remove the compression stream from response filter for various cases (GZip, Deflate)
		/// </summary>
		private void RemoveCompressionStreams()
		{
			// GZip is checked first and returns early, so at most one filter is removed; dropping
			// Content-Encoding keeps the header matching the uncompressed body.
			GZipStream gZipStream = Response.Filter as GZipStream;

			if (gZipStream != null)
			{
				Response.Filter = gZipStream.BaseStream;
				Response.Headers.Remove("Content-Encoding");
				return;
			}

			DeflateStream deflateStream = Response.Filter as DeflateStream;

			if (deflateStream != null)
			{
				Response.Filter = deflateStream.BaseStream;
				Response.Headers.Remove("Content-Encoding");
			}
		}

		internal static string LimitXSSRisk(string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;
			else
				return HttpUtility.HtmlEncode(value);
		}
	}
}
