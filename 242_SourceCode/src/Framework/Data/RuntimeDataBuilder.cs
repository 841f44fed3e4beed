using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace SourceCode.Framework.Data
{
	/// <summary>
	/// Builds runtime data: a Resolver element whose id names the resolver, whose attributes
	/// describe the value (tc is its TypeCode) and whose text is the resolver's own data, for
	/// example &lt;Resolver id="..." tc="18" isList="False" canRead="True" canWrite="True"&gt;data&lt;/Resolver&gt;.
	/// Value settings and property maps follow the text as child elements that keep their
	/// values in attributes, so the element's Value stays the data.
	/// </summary>
	public class RuntimeDataBuilder
	{
		#region Constants

		private const string ResolverElementName = "Resolver";
		private const string IdAttributeName = "id";
		private const string TypeCodeAttributeName = "tc";
		private const string TypeAttributeName = "type";
		private const string IsListAttributeName = "isList";
		private const string CanReadAttributeName = "canRead";
		private const string CanWriteAttributeName = "canWrite";
		private const string ListTypeAttributeName = "listType";
		private const string InfoElementName = "Info";
		private const string PropertyElementName = "Property";
		private const string NameAttributeName = "name";
		private const string ValueAttributeName = "value";

		internal const string PropertiesElementName = "Properties";
		internal const string LocalsElementName = "Locals";
		internal const string InputsElementName = "Inputs";
		internal const string ReturnsElementName = "Returns";

		// The type of each TypeCode, by its number; 17 is not a TypeCode.
		private static readonly Type[] _typeCodeTypes =
		{
			null, typeof(object), typeof(DBNull), typeof(bool), typeof(char), typeof(sbyte), typeof(byte),
			typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong),
			typeof(float), typeof(double), typeof(decimal), typeof(DateTime), null, typeof(string)
		};

		#endregion

		#region Fields

		private string _resolverId;
		private string _data;
		private IRuntimeDataInfo _valueInfo;
		private ISimplePropertiesProvider _simpleProperties;
		private IComplexPropertiesProvider _complexProperties;

		#endregion

		#region Constructors

		public RuntimeDataBuilder(string resolverId, string data)
			: this(resolverId, data, null)
		{
		}

		public RuntimeDataBuilder(string resolverId, string data, IRuntimeDataInfo valueInfo)
		{
			if (string.IsNullOrEmpty(resolverId))
				throw new ArgumentNullException("resolverId");

			_resolverId = resolverId;
			_data = data;
			_valueInfo = valueInfo;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Builds the runtime data of a provider from its resolver id, its value settings when it
		/// is an <see cref="IRuntimeDataInfo"/>, and its property maps. Each simple property, local
		/// and input is written as the get runtime data of its provider, each return as its set
		/// runtime data; the data itself is empty.
		/// </summary>
		public static string GetRuntimeData(IRuntimeDataProvider2 provider)
		{
			if (provider == null)
				throw new ArgumentNullException("provider");

			RuntimeDataBuilder builder = new RuntimeDataBuilder(provider.ResolverId, string.Empty, provider as IRuntimeDataInfo);
			builder._simpleProperties = provider as ISimplePropertiesProvider;
			builder._complexProperties = provider as IComplexPropertiesProvider;

			return builder.ToString();
		}

		public override string ToString()
		{
			XElement element = new XElement(ResolverElementName, new XAttribute(IdAttributeName, _resolverId));

			if (_valueInfo != null)
				WriteValueInfo(element, _valueInfo);

			// The data comes first, so it is the element's first node.
			if (!string.IsNullOrEmpty(_data))
				element.Add(new XText(_data));

			if (_valueInfo != null)
			{
				foreach (KeyValuePair<string, string> property in _valueInfo.Properties)
					element.Add(CreateProperty(InfoElementName, property.Key, property.Value));
			}

			if (_simpleProperties != null)
				WriteProperties(element, PropertiesElementName, _simpleProperties.Properties, false);

			if (_complexProperties != null)
			{
				WriteProperties(element, LocalsElementName, _complexProperties.Locals, false);
				WriteProperties(element, InputsElementName, _complexProperties.Inputs, false);
				WriteProperties(element, ReturnsElementName, _complexProperties.Returns, true);
			}

			return element.ToString(SaveOptions.DisableFormatting);
		}

		private static void WriteValueInfo(XElement element, IRuntimeDataInfo valueInfo)
		{
			Type valueType = valueInfo.ValueType ?? typeof(string);
			TypeCode typeCode = Type.GetTypeCode(valueType);

			element.Add(new XAttribute(TypeCodeAttributeName, (int)typeCode));

			// Types that the TypeCode alone does not name (arrays, enums, classes) also carry
			// their name.
			if (GetTypeOfCode(typeCode) != valueType)
			{
				string typeName = valueType.Assembly == typeof(object).Assembly ? valueType.FullName : valueType.AssemblyQualifiedName;
				element.Add(new XAttribute(TypeAttributeName, typeName));
			}

			element.Add(new XAttribute(IsListAttributeName, valueInfo.IsList.ToString()));
			element.Add(new XAttribute(CanReadAttributeName, valueInfo.CanRead.ToString()));
			element.Add(new XAttribute(CanWriteAttributeName, valueInfo.CanWrite.ToString()));

			if (valueInfo.ListType != ListType.None)
				element.Add(new XAttribute(ListTypeAttributeName, valueInfo.ListType));
		}

		/// <summary>
		/// A null provider is written without a value, so its name is still resolved (to null).
		/// </summary>
		private static void WriteProperties(XElement element, string groupName, Dictionary<string, IRuntimeDataProvider> providers, bool setData)
		{
			if (providers == null || providers.Count == 0)
				return;

			XElement group = new XElement(groupName);
			foreach (KeyValuePair<string, IRuntimeDataProvider> pair in providers)
			{
				string runtimeData = null;
				if (pair.Value != null)
					runtimeData = setData ? pair.Value.GetSetRuntimeData() : pair.Value.GetGetRuntimeData();

				group.Add(CreateProperty(PropertyElementName, pair.Key, runtimeData));
			}
			element.Add(group);
		}

		private static XElement CreateProperty(string elementName, string name, string value)
		{
			XElement property = new XElement(elementName, new XAttribute(NameAttributeName, name));
			if (value != null)
				property.Add(new XAttribute(ValueAttributeName, value));

			return property;
		}

		#endregion

		#region Reading

		/// <summary>
		/// Parses runtime data; it must be an element with a resolver id.
		/// </summary>
		internal static XElement Parse(string runtimeData)
		{
			if (string.IsNullOrEmpty(runtimeData))
				throw new ArgumentNullException("runtimeData");

			XElement element = XElement.Parse(runtimeData);
			if (string.IsNullOrEmpty(GetResolverId(element)))
				throw new ArgumentException(string.Format("The runtime data names no resolver: {0}", runtimeData), "runtimeData");

			return element;
		}

		internal static string GetResolverId(XElement element)
		{
			return (string)element.Attribute(IdAttributeName);
		}

		/// <summary>
		/// The data is the element's own text; the child elements around it are settings.
		/// </summary>
		internal static string GetData(XElement element)
		{
			StringBuilder data = new StringBuilder();
			foreach (XNode node in element.Nodes())
			{
				if (node is XText)
					data.Append(((XText)node).Value);
			}
			return data.ToString();
		}

		/// <summary>
		/// Reads the value settings; what is left out reads as a readable, writable, single
		/// string.
		/// </summary>
		internal static RuntimeDataValueInfo GetValueInfo(XElement element)
		{
			TypeCode typeCode = TypeCode.String;
			XAttribute typeCodeAttribute = element.Attribute(TypeCodeAttributeName);
			if (typeCodeAttribute != null)
				typeCode = (TypeCode)Enum.Parse(typeof(TypeCode), typeCodeAttribute.Value);

			// A type name counts only while it agrees with the TypeCode, so changing tc alone
			// changes the type.
			Type valueType = GetTypeOfCode(typeCode) ?? typeof(string);
			XAttribute typeAttribute = element.Attribute(TypeAttributeName);
			if (typeAttribute != null)
			{
				Type namedType = Type.GetType(typeAttribute.Value, false);
				if (namedType != null && Type.GetTypeCode(namedType) == typeCode)
					valueType = namedType;
			}

			// A list that names no list type is read as a collection of its values.
			bool isList = GetFlag(element, IsListAttributeName, false);
			ListType listType = isList ? ListType.Collection : ListType.None;
			XAttribute listTypeAttribute = element.Attribute(ListTypeAttributeName);
			if (listTypeAttribute != null)
				listType = (ListType)Enum.Parse(typeof(ListType), listTypeAttribute.Value);

			RuntimeDataValueInfo valueInfo = new RuntimeDataValueInfo(valueType,
				isList,
				GetFlag(element, CanWriteAttributeName, true),
				GetFlag(element, CanReadAttributeName, true),
				listType);

			foreach (XElement property in element.Elements(InfoElementName))
				valueInfo.Properties[(string)property.Attribute(NameAttributeName)] = (string)property.Attribute(ValueAttributeName);

			return valueInfo;
		}

		/// <summary>
		/// Returns the runtime data of each property in a group by name; a property written
		/// without a provider maps to null.
		/// </summary>
		internal static Dictionary<string, string> GetProperties(XElement element, string groupName)
		{
			Dictionary<string, string> properties = new Dictionary<string, string>();

			XElement group = element.Element(groupName);
			if (group != null)
			{
				foreach (XElement property in group.Elements(PropertyElementName))
					properties[(string)property.Attribute(NameAttributeName)] = (string)property.Attribute(ValueAttributeName);
			}
			return properties;
		}

		private static bool GetFlag(XElement element, string attributeName, bool defaultValue)
		{
			bool value;
			XAttribute attribute = element.Attribute(attributeName);
			if (attribute != null && bool.TryParse(attribute.Value, out value))
				return value;

			return defaultValue;
		}

		private static Type GetTypeOfCode(TypeCode typeCode)
		{
			int index = (int)typeCode;
			return index >= 0 && index < _typeCodeTypes.Length ? _typeCodeTypes[index] : null;
		}

		#endregion
	}
}
