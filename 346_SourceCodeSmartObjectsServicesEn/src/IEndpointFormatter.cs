/*
 * Declares a formatter that turns values into strings and back for a given Type and resolves type
 * names.
 */
using System;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.Endpoints.Common
{
	public interface IEndpointFormatter
	{
		bool AddNonSerializable {get;}
		Assembly Assembly {get;}

		object Deserialize(string value, Type type);
		Type GetResolvedType(string typeName);
		string Serialize(object value, Type type);
	}
}
