/*
 * Exposes typed settings stored as keyword values in the base connection string, and builds
 * Microsoft Graph clients that send a bearer token from an ITokenFactory. Duration settings such
 * as "30S" are turned into TimeSpans by GetTimeSpan. One factory gets a new token on every call,
 * while the other keeps a client in GraphClient and reuses it until TokenExpiryDT comes within
 * five seconds. Both factories require Resource to be set and a non-null token factory.
 */
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace SourceCode.MessageBus.MsGraph.Connection
{
	/// <summary>
	/// The connection string builder for the Microsoft Graph destination.
	/// </summary>
	public class MsGraphConnectionStringBuilder : SourceCode.ConnectionStringBuilderBase
	{
		/// <summary>
		/// Cached client for the expiry-checking factory; it is replaced only together with
		/// TokenExpiryDT.
		/// </summary>
		private GraphServiceClient GraphClient;
		public string UserID { get => GetConvertedValue<string>("User ID", null); set => SetConvertedValue("User ID", value); }

		public string Resource { get => GetConvertedValue<string>("OAuth Resource", null); set => SetConvertedValue("OAuth Resource", value); }
		public string Audience { get => GetConvertedValue<string>("OAuth Resource Audience", null); set => SetConvertedValue("OAuth Resource Audience", value); }
		public string Delegate { get => GetConvertedValue<string>("Delegate", null); set => SetConvertedValue("Delegate", value); }
		/// <summary>
		/// Assigning null stores "30S"; the value is a number with an optional unit suffix that
		/// GetTimeSpan reads.
		/// </summary>
		public string PollInterval { get => GetConvertedValue<string>("Poll Interval", "30S"); set => SetConvertedValue("Poll Interval", value = value ?? "30S", "30S"); }
		public TimeSpan PollIntervalTime { get => GetTimeSpan(this.PollInterval, "Poll Interval"); }

		public string Timeout { get => GetConvertedValue<string>("Timeout", "120S"); set => SetConvertedValue("Timeout", value = value ?? "120S", "120S"); }
		/// <summary>
		/// Reads as -1 when the key is absent.
		/// </summary>
		public int Retries { get => GetConvertedValue<int>("Retries", -1); set => SetConvertedValue("Retries", value, -1); }
		public bool StopWorkfllow { get => GetConvertedValue<bool>("StopWorkflow", false); set => SetConvertedValue("StopWorkflow", value, false); }
		public bool SaveEmail { get => GetConvertedValue<bool>("SaveEmail", false); set => SetConvertedValue("SaveEmail", value, false); }

		public TimeSpan TimeoutTime { get => GetTimeSpan(this.Timeout, "Timeout"); }
		/// <summary>
		/// A trailing non-digit is taken as the unit: S, M, H or D, uppercase only, and a bare
		/// number means seconds. For example "5M" gives 5 minutes and "90" gives 90 seconds, while
		/// "2x" throws ArgumentOutOfRangeException naming fieldName.
		/// </summary>
		private TimeSpan GetTimeSpan(string value, string fieldName)
		{
			char suffix = 'S';
			var t = value;
			if (!char.IsDigit(t[t.Length-1]))
			{
				suffix = t[t.Length - 1];
				t = t.Substring(0, t.Length - 1);
			}
			var val = double.Parse(t);
			switch (suffix)
			{
				case 'S':
					return TimeSpan.FromSeconds(val);
				case 'M':
					return TimeSpan.FromMinutes(val);
				case 'H':
					return TimeSpan.FromHours(val);
				case 'D':
					return TimeSpan.FromDays(val);
				default:
					throw new ArgumentOutOfRangeException(fieldName);
			}
		}

		/// <summary>
		/// Starts at construction time, so the first expiry check already falls inside the refresh
		/// window.
		/// </summary>
		internal DateTime TokenExpiryDT = DateTime.UtcNow;

		/// <summary>
		/// Initializes a new instance of the <see cref="MsGraphConnectionStringBuilder"/> class.
		/// </summary>
		public MsGraphConnectionStringBuilder()
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MsGraphConnectionStringBuilder"/> class.
		/// </summary>
		/// <param name="connectionString">The connection string to build from.</param>
		public MsGraphConnectionStringBuilder(string connectionString) : base(connectionString)
		{

		}

		/// <inheritdoc/>
		protected override IEnumerable<string> GetKeywords()
		{
			// These names must match the keys used by the property accessors.
			yield return "Poll Interval";
			yield return "User ID";
			yield return "Delegate";
			yield return "Timeout";
			yield return "OAuth Resource";
			yield return "OAuth Resource Audience";
			yield return "Retries";
			yield return "StopWorkflow";
			yield return "SaveEmail";
		}

		internal GraphServiceClient GraphServiceClientFactory(ITokenFactory tokenFactory)
		{
			if (string.IsNullOrEmpty(this.Resource))
			{
				throw new Exception("No OAuth Resource provided");
			}

			if (tokenFactory == null)
			{
				throw new ArgumentNullException(nameof(tokenFactory));
			}

			// The token is fetched once here, and the returned client sends that same token for as
			// long as it is used.
			var accessToken = tokenFactory.GetAccessToken(Resource, Audience);

			var def = new GraphServiceClient(new DelegateAuthenticationProvider((requestMessage) =>
			{
				requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
				return Task.CompletedTask;
			}), null);

			return def;
		}

		internal GraphServiceClient GetGraphServiceClientWithTokenExpiryCheckFactory(ITokenFactory tokenFactory)
		{
			if (string.IsNullOrEmpty(this.Resource))
			{
				throw new Exception("No OAuth Resource provided");
			}

			if (tokenFactory == null)
			{
				throw new ArgumentNullException(nameof(tokenFactory));
			}

			// The client is rebuilt when none exists yet or the token expires within 5 seconds.
			// For example, with expiry at 12:00:00 and a call at 11:59:57, the check passes;
			// because the token has not expired yet, the call waits 5 seconds until 12:00:02 and
			// then requests a new token.
			if (DateTime.UtcNow > TokenExpiryDT.AddSeconds(-5) || GraphClient == null) // Token is within 5 seconds of expiry refresh the token
			{
				if (DateTime.UtcNow < TokenExpiryDT)
				{
					Task.Delay(5000).Wait();
				}
				var accessToken = tokenFactory.GetAccessToken(Resource, Audience, out var tokenExpiryDT);

				GraphClient = new GraphServiceClient(new DelegateAuthenticationProvider((requestMessage) =>
				{
					requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
					return Task.CompletedTask;
				}), null);
				// The new expiry is stored after the client is built, so later calls reuse
				// GraphClient until the window is reached again.
				TokenExpiryDT = tokenExpiryDT;
			}

			return GraphClient;
		}
	}
}
