/*
 * An HTTP module that, when the Forms.Compression.IsEnabled setting is true, hooks BeginRequest
 * and wraps the response filter in a gzip or deflate stream for matching request paths. Settings
 * are read lazily into static fields shared by every module instance. A request is left alone if
 * its path contains an excluded pattern, its request content type is excluded, or the client sends
 * no Accept-Encoding.
 */
namespace SourceCode.Forms.AppFramework
{
	using System;
	using System.Configuration;
	using System.IO;
	using System.IO.Compression;
	using System.Text.RegularExpressions;
	using System.Web;

	/// <summary>
	/// Compression Module that compress certain types of Form publishing, defaults to ashx, js, css and aspx files.
	/// </summary>
	public class CompressionModule : IHttpModule
	{
		/// <summary>
		/// Nullable so that "not yet read" differs from a read value of false.
		/// </summary>
		private static bool? _isEnabled;
		private static string[] _pathPatterns;
		private static string[] _excludedPatterns;
		private static string[] _excludedContentTypes;
		private static Regex[] _matchExpressions;
		#region Properties

		public static bool IsEnabled
		{
			get
			{
				if (!_isEnabled.HasValue)
				{
					_isEnabled = bool.Parse(ConfigurationManager.AppSettings["Forms.Compression.IsEnabled"] ?? "false");
				}

				return _isEnabled.Value;
			}
		}

		public static Regex[] MatchExpressions
		{
			get
			{
				if (_matchExpressions == null)
				{
					// Semicolon-separated patterns are lowercased before compiling; the default
					// gives three expressions.
					string[] expressions = (ConfigurationManager.AppSettings["Forms.Compression.MatchExpressions"] ?? "\\.ashx|\\.js|\\.aspx").ToLowerInvariant().Split(new char[] { ';' });
					_matchExpressions = new Regex[expressions.Length];
					for (int i = 0; i < expressions.Length; i++)
					{
						_matchExpressions[i] = new Regex(expressions[i], RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
					}
				}
				return _matchExpressions;
			}
		}

		public static string[] PathPatterns
		{
			get
			{
				if (_pathPatterns == null)
				{
					// Lowercased to match the lowercased path; an empty entry, as from a trailing
					// semicolon, is contained in every path.
					_pathPatterns = (ConfigurationManager.AppSettings["Forms.Compression.PathPatterns"] ?? ".ashx;.js;.css;.aspx").ToLowerInvariant().Split(new char[] { ';' });
				}
				return _pathPatterns;
			}
		}

		public static string[] ExcludedPatterns
		{
			get
			{
				if (_excludedPatterns == null)
				{
					_excludedPatterns = (ConfigurationManager.AppSettings["Forms.Compression.ExcludedPatterns"] ?? "File.ashx").ToLowerInvariant().Split(new char[] { ';' });
				}
				return _excludedPatterns;
			}
		}

		public static string[] ExcludedContentTypes
		{
			get
			{
				if (_excludedContentTypes == null)
				{
					// Compared with the request's content type, ignoring case.
					_excludedContentTypes = (ConfigurationManager.AppSettings["Forms.Compression.ExcludedContentTypes"] ?? "text/javascript").ToLowerInvariant().Split(new char[] { ';' });
				}
				return _excludedContentTypes;
			}
		}
		#endregion

		#region IHttpModule Members

		void IHttpModule.Dispose()
		{
		}

		void IHttpModule.Init(HttpApplication context)
		{
			// When disabled, no handler is attached, so requests pay no cost.
			if (IsEnabled)
			{
				context.BeginRequest += new System.EventHandler(context_BeginRequest);
			}
		} 
		#endregion

		private void context_BeginRequest(object sender, EventArgs e)
		{
			var context = (HttpApplication)sender;
			var request = context.Request;
			var response = context.Response;

			string mime = request.ContentType;
			// The query string is cut off, so "/a.aspx?x=.js" is tested as "/a.aspx".
			string path = request.RawUrl.ToLower();

			int iQsM = path.IndexOf("?");
			if (iQsM > 0)
				path = path.Substring(0, iQsM);

			// Exclusions run first and override path patterns: the default "file.ashx" skips
			// "/x/file.ashx" although ".ashx" matches.
			foreach (var item in ExcludedPatterns)
			{
				if (path.Contains(item))
				{
					//Strict not matching routine
					return;
				}
			}

			foreach (var item in ExcludedContentTypes)
			{
				if (mime.Equals(item, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
			}

			foreach (var item in PathPatterns)
			{
				if (path.Contains(item))
				{
					var encodings = request.Headers.Get("Accept-Encoding");
					if (string.IsNullOrEmpty(encodings))
					{
						return;
					}
					
					encodings = encodings.ToLower();
					// The compressing stream wraps the current filter, so earlier filters still
					// run.
					Stream stream = response.Filter;
					// Gzip wins when both are offered; "*" alone selects gzip; a header naming
					// neither leaves the response uncompressed.
					if (encodings.Contains("gzip") || encodings == "*")
					{
						response.Filter = new GZipStream(stream, CompressionMode.Compress);
						response.AppendHeader("Content-Encoding", "gzip");
					}
					else if (encodings.Contains("deflate"))
					{
						response.Filter = new DeflateStream(stream, CompressionMode.Compress);
						response.AppendHeader("Content-Encoding", "deflate");
					}
					// Stops after the first matching pattern so only one compression filter is
					// applied.
					break;
				}
			}
			return;
		}
	}
}
