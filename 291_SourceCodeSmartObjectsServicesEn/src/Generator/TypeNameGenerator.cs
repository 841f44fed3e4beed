using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Schema;
using NJsonSchema;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using JsonSchema4Sword = NJsonSchema.JsonSchema4;
using JsonSchemaSword = Newtonsoft.Json.Schema.JsonSchema;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
	/// <summary>
	/// Class TypeNameGenerator.
	/// Analyzes model names and generates relevant identifiers
	/// </summary>
	public static class TypeNameGenerator
    {
		/// <summary>
		/// Generates the name.
		/// </summary>
		/// <param name="schema">The schema.</param>
		/// <returns>System.String.</returns>
		/// <exception cref="System.ArgumentNullException">schema</exception>
		[Obsolete("Use GenerateName(JsonSchema4) instead)", error: true)]
		public static string GenerateName(JsonSchemaSword schema)
        {
            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }

            if (!string.IsNullOrWhiteSpace(schema.Title))
            {
                return schema.Title.ToSafeName();
            }

            return GenerateMd5Name(schema.ToString());
		}

		/// <summary>
		/// Generates the name.
		/// </summary>
		/// <param name="schema">The schema.</param>
		/// <returns>System.String.</returns>
		/// <exception cref="System.ArgumentNullException">schema</exception>
		public static string GenerateName(JsonSchema4Sword schema)
        {
            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }

            if (!string.IsNullOrWhiteSpace(schema.Title))
            {
                return schema.Title.ToSafeName();
            }

            return GenerateMd5Name(schema.ToString());
		}

		/// <summary>
		/// Generates the MD5 name.
		/// </summary>
		/// <param name="nameSeed">The name seed.</param>
		/// <returns>System.String.</returns>
		public static string GenerateMd5Name(string nameSeed)
        {
            // Encoding.Default is the machine's ANSI code page, so a seed with non-ASCII
            // characters can hash differently on machines with other code pages.
            var bytes = Encoding.Default.GetBytes(nameSeed);
            // The hash only makes a stable, repeatable name from the seed; the same seed always
            // yields the same name, and 16 hash bytes give 32 hex characters after the prefix.
            var md5 = MD5.Create();
            var end = md5.ComputeHash(bytes);
            var sb = new StringBuilder();

            sb.Append("UnknownType_");

            foreach (var b in end)
            {
                sb.AppendFormat("{0:x2}", b);
            }

            return sb.ToString();
        }

		/// <summary>
		/// Trims the type name identifier.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns><c>true</c> if name has ID prefix, <c>false</c> otherwise</returns>
		public static bool TrimIdentifierPrefix(ref string name)
        {
            // Empty or blank input counts as already trimmed and returns true, unlike
            // TrimIdentifier, which returns false for it.
            if (string.IsNullOrWhiteSpace(name))
            {
                return true;
            }

            // Only a leading, case-sensitive prefix is removed here; TrimIdentifier removes every
            // occurrence anywhere in the name.
            if (!name.StartsWith("k2RESTidentifier_", StringComparison.Ordinal))
            {
                return false;
            }

            name = name.Substring("k2RESTidentifier_".Length);
            return true;
        }

		/// <summary>
		/// Trims the type name identifier.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns><c>true</c> if <paramref name="name"/> has ID prefix, <c>false</c> otherwise</returns>
		public static bool TrimIdentifier(ref string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            if (!name.Contains("k2RESTidentifier_"))
            {
                return false;
            }

            name = name.Replace("k2RESTidentifier_", string.Empty);
            return true;
        }

		/// <summary>
		/// Appends ID prefix to type name when and where appropriate
		/// 1. Convert the type name to a safe name.
		/// 2. Append a 'k2RESTidentifier_' prefix.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>System.String.</returns>
		public static string GetSafeIdentifierName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            // Array suffixes are kept out of ToSafeName so the brackets survive; for example "My
            // Type[][]" keeps "[][]" and only "My Type" is made safe.
            if (name.EndsWith("[]", StringComparison.Ordinal))
            {
                var eblessName = TrimArrayBrackets(name);
                name = eblessName.ToSafeName() + name.Substring(eblessName.Length);
            }
            else
            {
                name = name.ToSafeName();
            }

            return "k2RESTidentifier_" + name;
        }

		/// <summary>
		/// Trims the array brackets after type name.
		/// </summary>
		/// <param name="typeName">Name of the type.</param>
		/// <returns>System.String.</returns>
		public static string TrimArrayBrackets(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName))
            {
                return typeName;
            }

            if (!typeName.EndsWith("[]", StringComparison.Ordinal))
            {
                return typeName;
            }

            var i = typeName.Length - 1;
            // Steps back two characters per "[]" pair from the end; i stops on the last character
            // before the brackets, or at -1 when the name is nothing but pairs.
            for (; i >= 0; i--, i--)
            {
                // Stops at the first position that does not end a "[]" pair, so "a[]b[]" loses
                // only its final "[]".
                if (typeName[i] != ']' || i - 1 < 0 || typeName[i - 1] != '[')
                {
                    break;
                }
            }

            // For "Foo[][]", i ends at 2, so the result is "Foo"; for "[]", i ends at -1 and the
            // result is empty.
            var eblessName = typeName.Substring(0, i + 1);
            return eblessName;
        }
    }
}
