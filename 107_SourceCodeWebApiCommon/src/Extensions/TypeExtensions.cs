/*
 * Reflection helpers for types: deriving a controller name from the type name, and reading the
 * first attribute of a given type, including inherited ones.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace SourceCode.Web.Api.Common.Extensions
{
	/// <summary/>
	public static class TypeExtensions
	{
		/// <summary/>
		public static string GetControllerName(this Type type)
		{
			Requires.NotNull(type, nameof(type));
			// Every occurrence of "Controller" is removed, so "OrdersController" becomes "Orders".
			return type.Name.Replace("Controller", string.Empty);
		}
		
		/// <summary>
		/// Extends the Type object allowing direct enumeration of custom attributes
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="type"></param>
		/// <returns></returns>
		public static T GetAttribute<T>(this Type type) where T : Attribute
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			object[] attributes;
			try
			{
				// A TypeLoadException while resolving attributes is traced and reported as null,
				// the same result as when no attribute is found.
				attributes = type.GetCustomAttributes(typeof(T), true);
			}
			catch (TypeLoadException e)
			{
				Trace.WriteLine(string.Format("Failed to retrieve custom attribute '{0}' from '{1}'\n{2}", typeof(T).Name, type.Name, e));
				return null;
			}

			return attributes.OfType<T>().Any() ? attributes.FirstOrDefault() as T : null;
		}
	}
}
