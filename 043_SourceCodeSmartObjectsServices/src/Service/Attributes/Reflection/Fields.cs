/*
 * Finds the fields of a type that carry an attribute matching a sample attribute instance, caching
 * the list per type, attribute text and binding flags. Object overloads use the runtime type,
 * flagless overloads default to public instance fields, and all paths reach the four-argument Type
 * overload that does the lookup and scan.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Caching.Reflection.Utils;

namespace SourceCode.SmartObjects.Services.Service.Attributes.Reflection
{
	public class Fields
	{
		#region GetFields

		public static IEnumerator<FieldInfo> GetFields(object source, IComparable attribute, bool inhert)
		{
			return GetFields(source.GetType(), attribute, (BindingFlags.Instance | BindingFlags.Public), inhert);
		}

		public static IEnumerator<FieldInfo> GetFields(object source, IComparable attribute, BindingFlags bindingAttr, bool inhert)
		{
			return GetFields(source.GetType(), attribute, bindingAttr, inhert);
		}

		public static IEnumerator<FieldInfo> GetFields(Type type, IComparable attribute, bool inhert)
		{
			return GetFields(type, attribute, (BindingFlags.Instance | BindingFlags.Public), inhert);
		}

		public static IEnumerator<FieldInfo> GetFields(Type type, IComparable attribute, BindingFlags bindingAttr, bool inhert)
		{
			if (typeof(Attribute).IsAssignableFrom(attribute.GetType()))
			{
				List<FieldInfo> fields = new List<FieldInfo>();

				// Attribute ToString text is part of the key, so two samples with the same text
				// hit the same cached list.
				string key = string.Format(Services.ServiceSDK.Resources.ServiceLookupResource.AttributeFieldsCacheFormat, type.AssemblyQualifiedName, attribute.ToString(), bindingAttr.ToString());

				fields = SourceCode.Caching.Reflection.Utils.Caching.GetFromCache(key) as List<FieldInfo>;

				if (fields == null)
				{
					FieldInfo[] infos = type.GetFields(bindingAttr);

					if (infos != null)
					{
						fields = new List<FieldInfo>();

						foreach (FieldInfo info in infos)
						{
							// Reads attributes of the sample's runtime type; a field matches when
							// CompareTo returns 0, and the break adds it once.
							foreach (object custAttr in info.GetCustomAttributes(attribute.GetType(), inhert))
							{
								if (attribute.CompareTo(custAttr) == 0)
								{
									fields.Add(info);

									break;
								}
							}
						}
					}

					// Caches the list even when no field matched, so an empty enumerator is served
					// from cache next time.
					SourceCode.Caching.Reflection.Utils.Caching.AddToCache(key, fields);
				}

				return fields.GetEnumerator();
			}

			throw new ArgumentException("Invalid argument type attribute, valid attribute argument is of type System.Attribute");
		}

		#endregion GetFields

	}
}
