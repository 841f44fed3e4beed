using System;
using System.Globalization;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Represents a validation pattern.
	/// </summary>
	public sealed class ValidationPattern : IClientObject, IClientObjectWithGuid, IClientObjectWithName
	{
		static ValidationPatternCollection _cache;

		Guid _guid;
		string _name;
		string _pattern;
		string _message;
		string _example;
		int _flags;

		internal ValidationPattern() { }

		/// <summary>
		/// Gets the unique identifier of the validation pattern.
		/// </summary>
		public Guid Guid
		{
			get { return _guid; }
		}

		/// <summary>
		/// Gets the name of the validation pattern.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Gets the regular expression pattern.
		/// </summary>
		public string Pattern
		{
			get { return _pattern; }
		}

		/// <summary>
		/// Gets the message associated with the pattern.
		/// </summary>
		public string Message
		{
			get { return _message; }
		}

		/// <summary>
		/// Gets an example string that validates against the pattern.
		/// </summary>
		public string Example
		{
			get { return _example; }
		}

		/// <summary>
		/// Gets the flags.
		/// </summary>
		public int Flags
		{
			get { return _flags; }
		}

		internal void Load(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			_guid = ax.GetGuid();
			_name = ax.GetString();
			_pattern = ax.GetString();
			_message = ax.GetString();
			_example = ax.GetString();
			_flags = ax.GetInt32();
		}

		/// <summary>
		/// The first call fetches every pattern for the current UI culture and caches them
		/// statically. Later calls never refetch, even if the culture changes. The check-then-set
		/// is not locked, so concurrent first calls may each fetch. A missing guid returns null
		/// rather than throwing.
		/// </summary>
		internal static ValidationPattern Get(FormsClient client, Guid guid)
		{
			if (_cache == null)
			{
				var ax = new ArchiveX((byte[])client.DoSessionCall("GetValidationPatterns", CultureInfo.CurrentUICulture.Name));
				_cache = new ValidationPatternCollection();
				_cache.Load(ax);
			}

			if (_cache.Contains(guid))
				return _cache[guid];
			else
				return null;
		}

		/// <summary>
		/// This shares the same lazily filled cache as the guid overload. An unknown name returns
		/// null.
		/// </summary>
		internal static ValidationPattern Get(FormsClient client, string name)
		{
			if (_cache == null)
			{
				var ax = new ArchiveX((byte[])client.DoSessionCall("GetValidationPatterns", CultureInfo.CurrentUICulture.Name));
				_cache = new ValidationPatternCollection();
				_cache.Load(ax);
			}

			if (_cache.Contains(name))
				return _cache[name];
			else
				return null;
		}
	}
}
