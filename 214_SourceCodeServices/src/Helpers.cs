using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using SourceCode.Services.DataContracts;

namespace SourceCode.Services
{
	/// <summary>
	/// Extension and support helpers shared by the service implementations.
	/// </summary>
	internal static class Helpers
	{
		/// <summary>
		/// Wraps any exception in a typed fault so the client gets the exception's message as the
		/// reason and a Failure as the detail.
		/// </summary>
		public static FaultException<Failure> CreateFailure(this Exception ex)
		{
			return new FaultException<Failure>(new Failure(ex), new FaultReason(ex.Message));
		}

		#region Singleton helpers
		/// <summary>Get or create a value that lives for the duration of the current operation.</summary>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <param name="memberField">The member field to check for null and initialize.</param>
		/// <param name="sentinel">The member field to store the Current operation for caching.</param>
		/// <param name="ctor">A callback for initializing the member field.</param>
		/// <returns>The initialized member field, or prior initialized if the operation context
		/// wasn't changed yet since the last call.</returns>
		public static TValue GetOperationSingleton<TValue>(ref TValue memberField, ref OperationContext sentinel, Func<TValue> ctor)
		{
			// The cached value is rebuilt whenever the current operation differs from the one
			// stored in the sentinel, so a value never carries over to another request. When there
			// is no current operation, the sentinel is null and the value is rebuilt on every
			// call.
			if (sentinel == null || sentinel != OperationContext.Current)
			{
				sentinel = OperationContext.Current;
				memberField = ctor();
			}

			return memberField;
		}
		#endregion

		#region Rest support helpers
		/// <summary>
		/// Determines whether the specified <paramref name="context"/> is for a REST request.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <returns></returns>
		public static bool IsRestRequest(this OperationContext context)
		{
			// With no operation context, the request is never treated as REST.
			if (context == null) return false;
			// A REST request is one whose message has neither addressing nor a SOAP envelope.
			return context.RequestContext.RequestMessage.Version.Addressing == AddressingVersion.None
				&& context.RequestContext.RequestMessage.Version.Envelope == EnvelopeVersion.None;
		}

		public static string Unescape(string escaped)
		{
			// Escaped names are only decoded for REST requests; other callers get the input back
			// as is.
			if (!IsRestRequest(OperationContext.Current)) return escaped;
			return UnescapeAlways(escaped);
		}

		/// <summary>
		/// Decodes "_S_" to '/', "_B_" to '\', "_C_" to ':' and "_U_" to '_'. For example,
		/// "a_Sb_S_c" becomes "a_Sb/c". Any other sequence after '_' is copied through unchanged.
		/// </summary>
		public static string UnescapeAlways(string escaped)
		{
			// Null and empty input are returned as is.
			if (string.IsNullOrEmpty(escaped)) return escaped;

			// 0 is plain text, 1 follows '_', and 2 to 5 follow "_S", "_B", "_C" and "_U", waiting
			// for the closing '_'.
			int state = 0;
			var result = new StringBuilder(escaped.Length);
			foreach (char current in escaped)
			{
				switch (state)
				{
					case 0:
						if (current == '_') state = 1;
						else result.Append(current);
						break;
					case 1:
						switch (current)
						{
							case 'C':
								state = 4;
								break;
							case 'S':
								state = 2;
								break;
							case 'B':
								state = 3;
								break;
							case 'U':
								state = 5;
								break;
							default:
								result.AppendFormat("_{0}", current);
								state = 0;
								break;
						}
						break;
					case 2:
						if (current == '_') result.Append('/');
						else result.Append("_S" + current);
						state = 0;
						break;
					case 3:
						if (current == '_') result.Append('\\');
						else result.Append("_B" + current);
						state = 0;
						break;
					case 4:
						if (current == '_') result.Append(':');
						else result.Append("_C" + current);
						state = 0;
						break;
					case 5:
						if (current == '_') result.Append('_');
						else result.Append("_U" + current);
						state = 0;
						break;
					default: continue;
				}
			}
			// An escape cut off at the end of the input is dropped, so "ab_" and "ab_S" both yield
			// "ab".
			return result.ToString();
		}
		#endregion
	}
}
