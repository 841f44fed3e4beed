using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Collections;

namespace SourceCode
{
	/// <summary>
	/// An abstract base class that allows you to create an inteligent connection string builder. This builder allows you to enumerate over the keys from code, ensures all keywords are static and provides a way to query the set.
	/// </summary>
	public abstract class ConnectionStringBuilderBase : DbConnectionStringBuilder
	{
		private string[] _supportedKeywords;

		/// <summary>
		/// Must be overriden by a class.
		/// </summary>
		/// <returns>An enumerable of strings to register as keywords for this connection.</returns>
		protected abstract IEnumerable<string> GetKeywords();

		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public ConnectionStringBuilderBase()
		{
			// This virtual call runs before the derived constructor body, so GetKeywords must not
			// depend on derived instance fields.
			_supportedKeywords = GetKeywords().ToArray();
		}

		/// <summary>
		/// Initializes a new instance of this class with a specific connection string.
		/// </summary>
		/// <param name="connectionString">The connection string to seed this instance with.</param>
		public ConnectionStringBuilderBase(string connectionString)
			: this()
		{
			// An unknown keyword in the string comes back from the indexer as
			// ArgumentOutOfRangeException and is turned into a FormatException.
			try
			{
				if (!string.IsNullOrEmpty(connectionString))
					ConnectionString = connectionString;
			}
			catch (ArgumentOutOfRangeException)
			{
				throw new FormatException(string.Format(Resources.ConnectionStringInvalid, connectionString, this.GetType().Name));
			}
		}

		/// <summary>
		/// Sets the value for a key, and removes the value (if any) if it's the default value shown.
		/// </summary>
		/// <param name="key">The key to set.</param>
		/// <param name="value">The value to set the key of.</param>
		/// <param name="defaultValue">The default value.</param>
		protected void SetConvertedValue(string key, object value, object defaultValue)
		{
			// A value equal to the default is removed, so defaults never appear in the connection
			// string.
			if (value.GenericEquals(defaultValue))
			{
				if (base.ContainsKey(key))
					base.Remove(key);
			}
			else
			{
				base[key] = Convert.ToString(value);
			}
		}

		/// <summary>
		/// Sets the value for a key whose default is null, so a null value removes the key.
		/// </summary>
		protected void SetConvertedValue(string key, object value)
		{
			SetConvertedValue(key, value, null);
		}

		/// <summary>
		/// Gets a value from the specific key, or the type's default value if not found.
		/// </summary>
		protected T GetConvertedValue<T>(string key)
		{
			return GetConvertedValue(key, default(T));
		}

		/// <summary>
		/// Gets a value from the specific key, converting to the type specified by the default value.
		/// </summary>
		/// <typeparam name="T">The type to convert to.</typeparam>
		/// <param name="key">The key to find.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>The result or default value if not found.</returns>
		protected T GetConvertedValue<T>(string key, T defaultValue)
		{
			T result;
			GetConvertedValue<T>(key, defaultValue, out result);
			return result;
		}

		/// <summary>
		/// Gets a value from the specific key, converting to the type specified by the default value if the value exists.
		/// </summary>
		/// <typeparam name="T">The type to convert to.</typeparam>
		/// <param name="key">The key to find.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <param name="result">The result value.</param>
		/// <returns>True if the key exists, otherwise false.</returns>
		protected bool GetConvertedValue<T>(string key, T defaultValue, out T result)
		{
			object value;
			if (TryGetValue(key, out value))
			{
				// Stored values are assumed to be strings, because SetConvertedValue always writes
				// them as strings.
				string strValue = (string)value;
				Type srcType = typeof(T);

				// Enum names are parsed without regard to case, and numeric text is also accepted.
				if (srcType.IsEnum)
					result = (T)Enum.Parse(srcType, strValue, true);
				else
					result = (T)Convert.ChangeType(strValue, srcType, null);

				return true;
			}

			result = defaultValue;
			return false;
		}

		/// <summary>
		/// Gets the string value of this instance.
		/// </summary>
		/// <returns>The string value of this instance.</returns>
		public override string ToString()
		{
			return ConnectionString;
		}

		/// <summary>
		/// Gets the keywords supported by this builder instance.
		/// </summary>
		protected string[] Keywords
		{
			get
			{
				return _supportedKeywords;
			}
		}

		/// <summary>
		/// Gets a collection of all of the keywords supported.
		/// </summary>
		public override sealed ICollection Keys
		{
			get
			{
				// Keys lists every supported keyword, whether or not it has a value set.
				return Keywords;
			}
		}

		/// <summary>
		/// Returns whether the specifyied key exists within the builder.
		/// </summary>
		/// <param name="keyword">The keyword to check existence for.</param>
		public override sealed bool ContainsKey(string keyword)
		{
			if (keyword == null) throw new ArgumentNullException("keyword");

			// ContainsKey reports whether a keyword is supported, not whether a value is set.
			return FindKeyword(keyword) != null;
		}

		/// <summary>
		/// Returns the number of keywords supported.
		/// </summary>
		public override sealed int Count
		{
			get
			{
				// Count is the number of supported keywords, not the number of values set.
				return Keywords.Length;
			}
		}

		/// <summary>
		/// Gets or sets the value of the specific key.
		/// </summary>
		/// <param name="keyword">The key.</param>
		/// <returns>The value associated to the key, or thrown ArgumentOutOfRangeException if the key doesn't exist.</returns>
		public override sealed object this[string keyword]
		{
			get
			{
				// The keyword is normalised to the casing declared in GetKeywords before it is
				// stored.
				keyword = FindKeyword(keyword);

				if (keyword == null) throw new ArgumentOutOfRangeException("keyword");

				object value;
				base.TryGetValue(keyword, out value);
				return value;
			}
			set
			{
				keyword = FindKeyword(keyword);

				if (keyword == null) throw new ArgumentOutOfRangeException("keyword");

				base[keyword] = value;
			}
		}

		/// <summary>
		/// Gets whether the keywords can chnage or not.
		/// </summary>
		public override sealed bool IsFixedSize
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets a colleciton of values corresponding to each keyword.
		/// </summary>
		public override sealed ICollection Values
		{
			get
			{
				return base.Values;
			}
		}

		private string FindKeyword(string keyword)
		{
			if (keyword == null)
				throw new ArgumentNullException("keyword");

			foreach (string supported in Keywords)
			{
				// The match ignores case, and the first declared keyword wins when two differ only
				// in case.
				if (string.Compare(supported, keyword, true) == 0)
					return supported;
			}

			return null;
		}
	}
}
