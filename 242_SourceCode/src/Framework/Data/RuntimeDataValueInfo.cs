/*
 * Describes a runtime data value's type, list kind, read and write access, and extra string
 * properties. Unlike ResolvedValue, every field can still be set after construction.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Framework.Data
{
	/// <summary>
	/// Describes the value behind runtime data; <see cref="RuntimeDataBuilder"/> writes it into
	/// the runtime data and the resolver reads it back as its RuntimeValueInfo.
	/// </summary>
	public class RuntimeDataValueInfo : IRuntimeDataInfo
	{
		private Type _valueType;
		private bool _isList;
		private bool _canRead;
		private bool _canWrite;
		private ListType _listType;
		private Dictionary<string, string> _properties;

		/// <summary>
		/// In both constructors canWrite comes before canRead. This overload sets ListType to None.
		/// </summary>
		public RuntimeDataValueInfo(Type valueType, bool isList, bool canWrite, bool canRead)
			: this(valueType, isList, canWrite, canRead, ListType.None)
		{
		}

		public RuntimeDataValueInfo(Type valueType, bool isList, bool canWrite, bool canRead, ListType listType)
		{
			_valueType = valueType;
			_isList = isList;
			_canWrite = canWrite;
			_canRead = canRead;
			_listType = listType;
		}

		public Type ValueType
		{
			get { return _valueType; }
			set { _valueType = value; }
		}

		public bool IsList
		{
			get { return _isList; }
			set { _isList = value; }
		}

		public bool CanRead
		{
			get { return _canRead; }
			set { _canRead = value; }
		}

		public bool CanWrite
		{
			get { return _canWrite; }
			set { _canWrite = value; }
		}

		public ListType ListType
		{
			get { return _listType; }
			set { _listType = value; }
		}

		public Dictionary<string, string> Properties
		{
			// Built on the first read and never replaced, so callers always get the same non-null
			// dictionary and fill it in place; there is no setter.
			get
			{
				if (_properties == null)
					_properties = new Dictionary<string, string>();

				return _properties;
			}
		}
	}
}
