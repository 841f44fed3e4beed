/*
 * Holds a resolved value with its type and list kind. The constructor sets every field and the
 * properties only read them, so the fields never change after construction.
 */
using System;

namespace SourceCode.Framework.Data
{
	/// <summary>
	/// A resolved value handed to a resolver's property maps.
	/// </summary>
	public class ResolvedValue : IResolvedValue
	{
		private object _value;
		private Type _valueType;
		private bool _isList;
		private ListType _listType;

		public ResolvedValue(object value, Type valueType, bool isList, ListType listType)
		{
			_value = value;
			_valueType = valueType;
			_isList = isList;
			_listType = listType;
		}

		public object Value
		{
			get { return _value; }
		}

		public Type ValueType
		{
			get { return _valueType; }
		}

		public bool IsList
		{
			get { return _isList; }
		}

		public ListType ListType
		{
			get { return _listType; }
		}
	}
}
