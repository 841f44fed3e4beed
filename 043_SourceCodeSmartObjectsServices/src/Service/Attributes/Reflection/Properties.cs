/*
 * Finds the properties of a type that carry a given attribute. One overload matches by attribute
 * type alone and rescans each call. The others match by comparing against a sample attribute
 * instance and consult the shared reflection cache first. Object overloads use the runtime type,
 * and flagless overloads include both instance and static public properties.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Caching.Reflection.Utils;

namespace SourceCode.SmartObjects.Services.Service.Attributes.Reflection
{
	public class Properties
	{
		#region GetProperties

		/// <summary>
		/// Any attribute of attributeType counts as a match, with no value comparison. The flags
		/// are passed to reflection as given.
		/// </summary>
		public static IEnumerator<PropertyInfo> GetProperties(Type type, Type attributeType, BindingFlags bindingAttr, bool inhert)
		{
			List<PropertyInfo> properties = new List<PropertyInfo>();

			PropertyInfo[] infos = type.GetProperties(bindingAttr);

			if (infos != null)
			{
				properties = new List<PropertyInfo>();

				foreach (PropertyInfo info in infos)
				{
					object[] objs = info.GetCustomAttributes(attributeType, inhert);

					if (objs != null && objs.Length > 0)
					{
						properties.Add(info);
					}
				}
			}

			return properties.GetEnumerator();
		}

		public static IEnumerator<PropertyInfo> GetProperties(object source, IComparable attribute, bool inhert)
		{
			// Unlike the field and constructor helpers, the default flags here include Static, so
			// static properties are returned as well.
			return GetProperties(source.GetType(), attribute, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public,inhert);
		}

		public static IEnumerator<PropertyInfo> GetProperties(object source, IComparable attribute, BindingFlags bindingAttr,bool inhert)
		{
			return GetProperties(source.GetType(), attribute, bindingAttr,inhert);
		}

		public static IEnumerator<PropertyInfo> GetProperties(Type type, IComparable attribute, bool inhert)
		{
			return GetProperties(type, attribute, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public,inhert);
		}

		public static IEnumerator<PropertyInfo> GetProperties(Type type, IComparable attribute, BindingFlags bindingAttr, bool inhert)
		{
			if (typeof(Attribute).IsAssignableFrom(attribute.GetType()))
			{
				List<PropertyInfo> properties = new List<PropertyInfo>();

				// The key joins the assembly-qualified type name, the attribute's ToString text
				// and the flag names.
				string key = string.Format(Services.ServiceSDK.Resources.ServiceLookupResource.AttributePropertiesCacheFormat, type.AssemblyQualifiedName, attribute.ToString(), bindingAttr.ToString());

				properties = SourceCode.Caching.Reflection.Utils.Caching.GetFromCache(key) as List<PropertyInfo>;

				if (properties == null)
				{
					PropertyInfo[] infos = type.GetProperties(bindingAttr);

					if (infos != null)
					{
						properties = new List<PropertyInfo>();

						foreach (PropertyInfo info in infos)
						{
							// A property is kept when any attribute of the sample's runtime type
							// compares equal (CompareTo == 0); the break prevents duplicates.
							foreach (object custAttr in info.GetCustomAttributes(attribute.GetType(), inhert))
							{
								if (attribute.CompareTo(custAttr) == 0)
								{
									properties.Add(info);
									
									break;
								}
							}
						}
					}
				}

				// The enumerator walks the list found in the cache or built by the scan.
				return properties.GetEnumerator();
			}
		
			throw new ArgumentException(Services.ServiceSDK.Resources.ServiceResource.ErrorInvalidAttributeArgument);
		}
		#endregion
	}
}
