/*
 * Extension helpers for the deployment code: typed reads from process object models, filtering
 * persistable dictionary entries by key, dictionary lookups with a fallback, and building display
 * strings. Every method is static and keeps no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.Logging;
using SourceCode.PersistableObjects.Dom;
using Resources_ = SourceCode.Runtime.Services.Workflow.Properties.Resources;

namespace SourceCode.Runtime.Services.Workflow
{
	internal static class InternalExtensions
	{
		/// <summary>
		/// Returns default(T) when the property is missing, has no value, resolves to null or holds
		/// another type, so a missing property looks the same as a stored default; asking for an
		/// int from a string value gives 0.
		/// </summary>
		public static T PropertyValue<T>(this ComplexType complexType, String propertyName)
		{
			if (complexType == null) throw new ArgumentNullException("complexType");

			var prop = complexType.GetMember<Property>(propertyName);
			if (prop == null || prop.Value == null)
				return default(T);

			var value = prop.Value.GetValueRefFromReference();

			if (value == null || value.Value == null || !(value.Value is T))
				return default(T);

			return (T)value.Value;
		}

		public static IEnumerable<PoObject> PersistableObjectDictionaryEntries(this IEnumerable<PoObject> root, string key)
		{
			// Keys are compared with string ==, which is ordinal and case-sensitive, and the Value
			// of every matching entry is selected, so duplicate keys give several results and no
			// match gives an empty sequence.
			return root
				.Properties("PersistableObjectDictionaryEntry")
				.Where(x => (string)x.PropertyValue("Key") == key)
				.Properties("Value");
		}

		public static IEnumerable<PoObject> PersistableObjectDictionaryEntry(this PoObject root, string key)
		{
			return root.Properties("PersistableObjectDictionaryEntry")
				.Where(x => (string)x.PropertyValue("Key") == key)
				.Properties("Value");
		}

		public static TValue TryGetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue @default)
		{
			TValue value;

			if (!dictionary.TryGetValue(key, out value))
				value = @default;

			return value;
		}

		public static TValue TryGetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
		{
			return dictionary.TryGetValueOrDefault(key, default(TValue));
		}

		public static string CreateNamespace(this ComplexType ct)
		{
			if (ct == null) throw new ArgumentNullException("ct");

			return new FormalNamespace(FormalNamespace.Parse(ct.Namespace), ct.Name).ToString();
		}

		/// <summary>
		/// After the loop, and holds every value but the last, joined with the comma resource, and
		/// the last value is attached with the and resource: a, b, c gives And(Comma(a, b), c). One
		/// value comes back unchanged and an empty sequence gives an empty string.
		/// </summary>
		public static string Andify(this IEnumerable<string> values)
		{
			string and = "";
			string comma = "";
			string lastvalue = "";
			foreach (var value in values)
			{
				lastvalue = value;
				and = comma;
				if (and == "")
				{
					comma = value;
				}
				else
				{
					comma = string.Format(Resources_.Deployment_Comma, and, value);
				}
			}
			if (and == "")
			{
				comma = lastvalue;
			}
			else
			{
				comma = string.Format(Resources_.Deployment_And, and, lastvalue);
			}

			return comma;
		}

		/// <summary>
		/// new Version(4, 5) gives v4.5, the form IsolatedDeploy parses back after trimming the v.
		/// </summary>
		public static string FormatedString(this Version version)
		{
			if (version == null)
				throw new ArgumentNullException("version");

			return string.Format("v{0}", version);
		}
	} // InternalExtensions
}
