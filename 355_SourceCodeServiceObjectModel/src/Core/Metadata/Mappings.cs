/*
 * Keeps a named, XML-serializable list of Mapping objects and answers lookups on the target side
 * of each mapping. The one-argument GetByFunctionNameTo builds a new filtered list for a target
 * function name. The two finer overloads scan that list and return the first mapping whose target
 * parameter, and field or lack of field, also match. Contains is overridden to compare the six
 * from and to names instead of object identity, so a separate Mapping object with the same
 * endpoints counts as present.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace SourceCode.ServiceObjectModel.Core.Metadata
{
	[Serializable()]
	public class Mappings : ArrayList
	{
		private string _name;

		[XmlAttribute("Name")]
		public string Name
		{
			get{ return _name;}
			set{ _name = value;}
		}

		public Mapping GetByFunctionNameTo(string ToName, string ParameterName, string FieldName)
		{
			foreach (Mapping _Mapping in GetByFunctionNameTo(ToName))
			{
				if (_Mapping.ToFunction.ParameterName == ParameterName && _Mapping.ToFunction.FieldName == FieldName)
					return _Mapping;
			}

			return null;
		}

		public Mapping GetByFunctionNameTo(string ToName, string ParameterName)
		{
			foreach (Mapping _Mapping in GetByFunctionNameTo(ToName))
			{
				// FieldName must be null here, so field-level mappings on the same parameter are
				// skipped and only a whole-parameter mapping is returned.
				if (_Mapping.ToFunction.ParameterName == ParameterName && _Mapping.ToFunction.FieldName == null)
					return _Mapping;
			}

			return null;
		}

		public Mappings GetByFunctionNameTo(string ToName)
		{
			Mappings mappings = new Mappings();
			foreach (Mapping _Mapping  in this)
			{
				if (_Mapping.ToFunction.FunctionName == ToName)
				{
					mappings.Add(_Mapping);
				}
			}

			return mappings;
		}

		public override bool Contains(object item)
		{
			Mapping itemMapping = item as Mapping;
			// Items that are not Mapping objects, including null, fall through to false.
			if (itemMapping != null)
			{
				foreach (Mapping _Mapping  in this)
				{
					//	Check if mapping settings are identical to the checking item
					if ((_Mapping.FromFunction.FunctionName == itemMapping.FromFunction.FunctionName) && 
                        (_Mapping.FromFunction.ParameterName == itemMapping.FromFunction.ParameterName) &&
						(_Mapping.FromFunction.FieldName == itemMapping.FromFunction.FieldName) &&
						(_Mapping.ToFunction.FunctionName == itemMapping.ToFunction.FunctionName) &&
						(_Mapping.ToFunction.ParameterName == itemMapping.ToFunction.ParameterName) &&
						(_Mapping.ToFunction.FieldName == itemMapping.ToFunction.FieldName))
						return true;
				}
			}

			return false;
		}
	}
}
