/*
 * Decides which installer variables hold secrets and registers the secret part of their values
 * with RedactionStore for masking. ShouldRedact classifies a token by trying the pattern table,
 * then a name-fragment test, and stores the outcome in RedactionCache. CheckVariableForRedaction
 * uses that class to choose what to register: the whole value, a decrypted password, the password
 * inside a connection string, or a password argument. The extraction helpers log failures and
 * return an empty string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using SourceCode.Install.Logging;

namespace SourceCode.Install.VariableStore
{
	public static class RedactionHelper
	{
		/// <summary>
		/// Keyed by the raw token, brackets included; once a token is cached, later changes to the
		/// pattern table do not reclassify it unless the cache is cleared.
		/// </summary>
		public static Dictionary<string, VariableRedactionType> RedactionCache = new();
		/// <summary>
		/// Patterns are tried in enumeration order and the first match wins; matching is unanchored
		/// and case-sensitive, so "SQL_PASSWORD" fails ".*PASS$" and ".*PWD" before matching
		/// ".*PASSWORD".
		/// </summary>
		private static Dictionary<string, VariableRedactionType> _redactedVariableRegularExpressions = new()
		{
			{ @".*PASS$", VariableRedactionType.Password },
			{ @".*PWD", VariableRedactionType.Password },
			{ @".*PASSWORD", VariableRedactionType.Password },
			{ @"5CE05F96-98A1-475C-9E8C-5053F057D312", VariableRedactionType.Password },
			{ @".*CONNECTIONSTRING$", VariableRedactionType.ConnectionString },
			{ @".*CONNECTIONSTRING", VariableRedactionType.ConnectionString },
			{ @".*ARGS$", VariableRedactionType.Arguments },
			{ @".*ARGS", VariableRedactionType.Arguments },
		};

		public static Dictionary<string, VariableRedactionType> RedactedVariableRegularExpressions
		{
			get => _redactedVariableRegularExpressions;
			set => _redactedVariableRegularExpressions = value;
		}

		public static void CheckVariableForRedaction(string token, string value)
		{
			// Classification is cached, so repeated tokens cost only a dictionary lookup.
			VariableRedactionType redactionType = ShouldRedact(token);
			Log.WriteDebug($"{token} redaction type: {redactionType}");

			switch (redactionType)
			{
				case VariableRedactionType.Normal:
					RedactionStore.AddRedaction(value, $"*Redacted: {token}*");
					break;

				case VariableRedactionType.Password:
					// The value may be stored encrypted; DecryptAndDecode yields the clear text,
					// or the value itself when it does not decrypt.
					RedactionStore.AddRedaction(Encryption.DecryptAndDecode(value), $"*Redacted: {token}*");
					break;

				case VariableRedactionType.ConnectionString:
					// Only the password is registered, and it is empty when none can be isolated.
					RedactionStore.AddRedaction(
						ExtractPasswordFromConnectionString(value), $"*Redacted: {token + " - PASSWORD"}*"
					);
					break;

				case VariableRedactionType.Arguments:
					RedactionStore.AddRedaction(ExtractPasswordFromArgument(value), $"*Password Redacted*");
					break;

				case VariableRedactionType.None:
					Log.WriteDebug("No need to redact");
					break;
			}
		}

		public static string ExtractPasswordFromArgument(string argumentsString)
		{
			string argsPassword = string.Empty;

			try
			{
				Log.Write("Start.");
				// Matches tokens such as /password:x, -user=y or password="a b": group 2 is the
				// name and group 3 the value, which may be double-quoted to contain spaces.
				Regex ArgumentsRegex = new("[\\/-]?((\\w+)(?:[=:](\"[^\"]+\"|[^\\s\"]+))?)(?:\\s+|$)");
				MatchCollection args = ArgumentsRegex.Matches(argumentsString);

				foreach (Match m in args)
				{
					// The name comparison ignores case and the first password argument wins;
					// surrounding quotes are trimmed, so Password="a b" yields a b.
					if (m.Groups[2].Value.Equals("password", StringComparison.InvariantCultureIgnoreCase))
					{
						argsPassword = m.Groups[3].Value.TrimStart('"').TrimEnd('"');
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(string.Format("Could not extract password from argument. Exception: {0}", ex.Message));
			}

			return argsPassword;
		}

		public static string ExtractPasswordFromConnectionString(string connectionString)
		{
			try
			{
				Log.WriteDebug("Extract password from connection string");

				if (!string.IsNullOrEmpty(connectionString))
				{
					// These markers select a plain split on ';' and take the text after the first
					// '=' of the first segment starting with "Password=", so "Password=a=b;Host=x"
					// yields "a=b".
					if (connectionString.Contains("SecurityLabelName") || connectionString.Contains("Autodiscover"))
					{
						Log.WriteDebug("CALRELIO Connection");
						string passwordSegment =
							connectionString.Split(';').FirstOrDefault(p => p.StartsWith("Password=", StringComparison.OrdinalIgnoreCase));

						if (passwordSegment != null)
						{
							return passwordSegment.Split(new[] { '=' }, 2)[1];
						}
						Log.WriteDebug("No password found in string.");
					}
					else
					{
						Log.WriteDebug("SQL Connection");
						// Other strings are parsed by SqlConnectionStringBuilder, which throws on
						// malformed input; the catch below turns that into an empty result.
						var connectStringBuilder = new SqlConnectionStringBuilder(connectionString);
						if (!string.IsNullOrEmpty(connectStringBuilder.Password))
						{
							return connectStringBuilder.Password;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteDebug(string.Format("Connection should redact but we could not isolate a password: {0}", ex));
			}

			Log.WriteDebug("No password found in the connection string.");
			return string.Empty;
		}

		public static bool IsEncryptedVariable(string variableName)
		{
			// IndexOf(...) > 0 ignores a fragment at position 0 but still matches bracketed names
			// such as "[DB_PASS]"; unlike the pattern table, matching ignores case.
			if (variableName.IndexOf("CONNECTIONSTRING", StringComparison.OrdinalIgnoreCase) > 0 ||
				variableName.IndexOf("ConnString", StringComparison.OrdinalIgnoreCase) > 0 ||
				variableName.IndexOf("PASS", StringComparison.OrdinalIgnoreCase) > 0 ||
				variableName.IndexOf("PWD", StringComparison.OrdinalIgnoreCase) > 0 ||
				variableName.IndexOf("SIGNING", StringComparison.OrdinalIgnoreCase) > 0 ||
				variableName.IndexOf("_CERT]", StringComparison.OrdinalIgnoreCase) > 0 ||
				variableName.IndexOf("ARG", StringComparison.OrdinalIgnoreCase) > 0 ||
				variableName.IndexOf("RIJNDAEL", StringComparison.OrdinalIgnoreCase) > 0
			)
			{
				return true;
			}

			return false;
		}

		public static VariableRedactionType ShouldRedact(string token)
		{
			if (!RedactionCache.ContainsKey(token))
			{
				// Patterns see the name without its outer brackets, while the cache and
				// IsEncryptedVariable use the token as given.
				string strippedToken = StripBrackets(token);
				bool found = false;

				foreach (string r in RedactedVariableRegularExpressions.Keys)
				{
					if (Regex.IsMatch(strippedToken, r))
					{
						Log.Write(string.Format("Added redaction for: {0}", token));
						RedactionCache.Add(token, RedactedVariableRegularExpressions[r]);
						found = true;
						break;
					}
				}

				if (!found)
				{
					// Tokens that match no pattern but contain a sensitive fragment are redacted
					// whole (Normal); all others need no redaction (None).
					if (IsEncryptedVariable(token))
					{
						RedactionCache.Add(token, VariableRedactionType.Normal);
					}
					else
					{
						RedactionCache.Add(token, VariableRedactionType.None);
					}
				}
			}

			return RedactionCache[token];
		}

		public static string StripBrackets(string token)
		{
			// Removes every leading and trailing bracket, so "[[X]]" becomes "X"; inner brackets
			// stay.
			return token.Trim('[', ']');
		}

		public enum VariableRedactionType
		{
			Normal,
			Password,
			ConnectionString,
			Arguments,
			None
		}
	}

}
