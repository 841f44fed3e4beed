/*
 * Finds the constructors of a type that carry an attribute matching a sample attribute instance,
 * and caches the result. Overloads taking an object use its runtime type. Overloads without flags
 * default to public instance constructors. All of them end in the four-argument Type overload,
 * which checks the argument, looks in the shared reflection cache, and scans the constructors on a
 * miss.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;
using SourceCode.Caching.Reflection.Utils;

namespace SourceCode.SmartObjects.Services.Service.Attributes.Reflection
{
	public class Constructors
	{
		#region GetConstructors

		public static IEnumerator<ConstructorInfo> GetConstructors(object source, IComparable attribute, bool inhert)
		{
			return GetConstructors(source.GetType(), attribute, BindingFlags.Instance | BindingFlags.Public, inhert);
		}

		public static IEnumerator<ConstructorInfo> GetConstructors(object source, IComparable attribute, BindingFlags bindingAttr, bool inhert)
		{
			return GetConstructors(source.GetType(), attribute, bindingAttr, inhert);
		}

		public static IEnumerator<ConstructorInfo> GetConstructors(Type type, IComparable attribute, bool inhert)
		{
			return GetConstructors(type, attribute, (BindingFlags.Instance | BindingFlags.Public), inhert);
		}

		public static IEnumerator<ConstructorInfo> GetConstructors(Type type, IComparable attribute, BindingFlags bindingAttr, bool inhert)
		{
			// An argument that is not a System.Attribute falls through to the ArgumentException
			// below; a null argument fails here on GetType.
			if (typeof(Attribute).IsAssignableFrom(attribute.GetType()))
			{
				List<ConstructorInfo> constructors = new List<ConstructorInfo>();

				// The key combines type, attribute text and flags, so sample attributes whose
				// ToString text is equal share one cache entry.
				string key = string.Format(Services.ServiceSDK.Resources.ServiceLookupResource.AttributeConstructorsCahceFormat, type.AssemblyQualifiedName, attribute.ToString(), bindingAttr.ToString());

				constructors = SourceCode.Caching.Reflection.Utils.Caching.GetFromCache(key) as List<ConstructorInfo>;

				if (constructors == null)
				{
					ConstructorInfo[] infos = type.GetConstructors(bindingAttr);

					if (infos != null)
					{
						constructors = new List<ConstructorInfo>();

						foreach (ConstructorInfo constructor in infos)
						{
							// Only attributes of the sample's runtime type are read, and CompareTo
							// returning 0 decides the match.
							foreach (object custAttr in constructor.GetCustomAttributes(attribute.GetType(), inhert))
							{
								if (attribute.CompareTo(custAttr) == 0)
								{
									constructors.Add(constructor);
									// Stops at the first match so a constructor is listed once
									// even when several of its attributes match.
									break;
								}
							}
						}
					}

					// An empty result is stored too, so later calls with the same key skip the
					// scan.
					SourceCode.Caching.Reflection.Utils.Caching.AddToCache(key, constructors);
				}

				return constructors.GetEnumerator();
			}

			throw new ArgumentException(Services.ServiceSDK.Resources.ServiceResource.ErrorInvalidAttributeArgument);
		}

		#endregion GetConstructors

	}
}
