/*
 * Thin wrappers that read the custom attributes of a class, filtered by attribute type and
 * optionally including inherited ones.
 */
using System;
using System.Reflection;
using SourceCode.Caching.Reflection.Utils;

namespace SourceCode.SmartObjects.Services.Service.Attributes.Reflection
{
	public class Classes
	{

		#region GetCustomAttributes... these are repetitive stubs

		public static object[] GetCustomAttributes(object dataObj, Type attributeType, bool inhert)
		{
			// Uses the object's runtime type, so a subclass instance reports the subclass's
			// attributes.
			return GetCustomAttributes(dataObj.GetType(), attributeType, inhert);
		}

		/// <summary>
		/// Retrives the custom attributes defined on the Class
		/// </summary>
		public static object[] GetCustomAttributes(Type type, Type attributeType, bool inhert)
		{
			return type.GetCustomAttributes(attributeType, inhert);
		}
		#endregion

	}
}
