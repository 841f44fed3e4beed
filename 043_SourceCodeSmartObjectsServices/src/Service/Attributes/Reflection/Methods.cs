using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Caching.Reflection.Utils;

namespace SourceCode.SmartObjects.Services.Service.Attributes.Reflection
{
	/// <summary>
	/// Methods carrying a given attribute; default flags include static as well as instance public
	/// methods.
	/// </summary>
	public class Methods
	{
		/// <summary>
		/// The function get methods for the specified type. Returns only the methods that are
		/// flagged with the attributes specified
		/// </summary>
		/// <param name="type">
		/// The type to get the methods for
		/// </param>
		/// <param name="attributeType">
		/// The type of attribute to search for
		/// </param>
		/// <param name="bindingAttr">
		/// The binding flags for the get method
		/// </param>
		/// <param name="inhert">
		/// Set whether Inherited methods also contain the specified attribute. 
		/// Typically if the inherited method is decorated with the same attribute.
		/// </param>
		/// <returns>Return an IEnumerator containing references to the matching methods</returns>
		public static IEnumerator<MethodInfo> GetMethods(Type type,Type attributeType, BindingFlags bindingAttr,bool inhert)
		{

			List<MethodInfo> methods = new List<MethodInfo>();
			MethodInfo[] infos = type.GetMethods(bindingAttr);

			if (infos != null)
			{
				methods = new List<MethodInfo>();
				foreach (MethodInfo info in infos)
				{
					object[] objs = info.GetCustomAttributes(attributeType, inhert);

					// Any attribute of attributeType qualifies; attribute property values are not
					// compared.
					if (objs != null && objs.Length > 0)
					{
                                            methods.Add(info);
					}
				}
			}

			return methods.GetEnumerator();
		}

		public static IEnumerator<MethodInfo> GetMethods(object source, IComparable attribute, bool inhert)
		{
			return GetMethods(source.GetType(), attribute, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, inhert);
		}

		public static IEnumerator<MethodInfo> GetMethods(object source, IComparable attribute, BindingFlags bindingAttr, bool inhert)
		{
			return GetMethods(source.GetType(), attribute, bindingAttr, inhert);
		}

		public static IEnumerator<MethodInfo> GetMethods(Type type, IComparable attribute, bool inhert)
		{
			return GetMethods(type, attribute, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, inhert);
		}

		/// <summary>
		/// Matches by CompareTo on the attribute instance and caches the result per type, attribute
		/// text and binding flags.
		/// </summary>
		public static IEnumerator<MethodInfo> GetMethods(Type type, IComparable attribute, BindingFlags bindingAttr, bool inhert)
		{
			// Only attribute instances are accepted; others throw ArgumentException.
			if (typeof(Attribute).IsAssignableFrom(attribute.GetType()))
			{
				List<MethodInfo> methods = new List<MethodInfo>();

				string key = string.Format(Services.ServiceSDK.Resources.ServiceLookupResource.AttributeMethodsCacheFormat, type.AssemblyQualifiedName, attribute.ToString(), bindingAttr.ToString());

				methods = SourceCode.Caching.Reflection.Utils.Caching.GetFromCache(key) as List<MethodInfo>;

				if (methods == null)
				{
					MethodInfo[] infos = type.GetMethods(bindingAttr);

					if (infos != null)
					{
						methods = new List<MethodInfo>();

						foreach (MethodInfo info in infos)
						{
							foreach (object custAttr in info.GetCustomAttributes(attribute.GetType(), inhert))
							{
								if (attribute.CompareTo(custAttr) == 0)
								{
									methods.Add(info);

									// Break so a method with several matching attributes appears
									// once.
									break;
								}
							}
						}
					}

					// Empty lists are cached too, so later lookups return an empty enumerator
					// without reflecting.
					SourceCode.Caching.Reflection.Utils.Caching.AddToCache(key, methods);
				}

				return methods.GetEnumerator();
			}

			throw new ArgumentException("Invalid argument type attribute, valid attribute argument is of type System.Attribute");
		}

	}
}
