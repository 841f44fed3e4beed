using System;
using System.Xml.XPath;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.ServiceBroker
{
	public class DirectSmartPropertyCollection : List<DirectSmartProperty>, ICloneable
	{
		public DirectSmartPropertyCollection()
		{
		}

		public DirectSmartProperty this[string name]
		{
			get
			{
				foreach (DirectSmartProperty property in this)
				{
					// Case is ignored by upper-casing both names; a null name or property name
					// throws NullReferenceException.
					if (property.Name.ToUpperInvariant() == name.ToUpperInvariant())
						return property;
				}
				// Unlike the credential and broker collections, a missing name returns null here.
				return null;
			}
		}

		public object Clone()
		{
			DirectSmartPropertyCollection propertiesCopy = new DirectSmartPropertyCollection();
			foreach (DirectSmartProperty property in this)
			{
				propertiesCopy.Add((DirectSmartProperty)property.Clone());
			}
			return propertiesCopy;
		}


		public void ReadXml(XPathNavigator propertiesNavigator)
		{
			// Only property elements under a properties child of the given node are read; existing
			// items are kept, so reading twice appends.
			foreach (XPathNavigator propertyNavigator in propertiesNavigator.Select("properties/property"))
			{
				DirectSmartProperty smartProperty = new DirectSmartProperty();
				smartProperty.ReadXml(propertyNavigator);
				this.Add(smartProperty);
			}
		}	
	}

	public class DirectListMethodCollection : List<DirectListMethod>, ICloneable
	{
		public DirectListMethod this[string name]
		{
			get
			{
				foreach (DirectListMethod method in this)
				{
					if (method.Name.ToUpperInvariant() == name.ToUpperInvariant())
						return method;
				}
				return null;
			}
		}

		public object Clone()
		{
			DirectListMethodCollection methods = new DirectListMethodCollection();
			foreach (DirectListMethod method in this)
			{
				methods.Add((DirectListMethod)method.Clone());
			}
			return methods;
		}


		internal void ReadXml(XPathNavigator methodsNavigator)
		{
			// Only methods whose type attribute is exactly 'list' are read; other method types are
			// ignored.
			foreach (XPathNavigator methodNavigator in methodsNavigator.Select("methods/method[@type='list']"))
			{
				DirectListMethod listMethod = new DirectListMethod();
				listMethod.ReadXml(methodNavigator);
				this.Add(listMethod);
			}
		}

	}

	public class DirectListMethod : ICloneable
	{
		String _name;
		DirectSmartPropertyCollection _parameters = new DirectSmartPropertyCollection();
		DirectSmartPropertyCollection _returnProperties;
		bool _updated;

		public string Name
		{
			get  { return _name; }
		}

		public DirectSmartPropertyCollection Parameters
		{
			get { return _parameters; }
		}

		/// <summary>
		/// This is for efficiency that this is NOT extracted in ReadXml.  It is only needed for Listmethods
		/// for Extracting Meta Data on description and sorts.  UpdateSmartObjectMethod should be called 
		/// to reference the ReturnProperties from the main SmartObject.  This is for efficiency that the
		/// InputProperties and ReturnProperties does not get extracted for all methods, but just when Aliasing,
		/// adding Property Values and Paging
		/// 
		/// It is not needed for Create, Read, Delete or Execute and that it why we only do it for ListMethod
		/// </summary>
		public DirectSmartPropertyCollection ReturnProperties
		{
			get
			{
				if (_returnProperties == null)
					throw new Exception("Execute method UpdateSmartObjectMethod() before using ReturnProperties.  This is for efficiency that the InputProperties and ReturnProperties does not get extracted for all methods, but just when Aliasing, adding Property Values and Paging");
				return _returnProperties;
			}
		}

		public object Clone()
		{
			// The parameter and return collections are copied, so values set on the copy do not
			// reach the original; the updated flag is kept.
			DirectListMethod listMethodCopy = (DirectListMethod)this.MemberwiseClone();
			listMethodCopy._parameters = (DirectSmartPropertyCollection)_parameters.Clone();
			if (_returnProperties != null)
				listMethodCopy._returnProperties = (DirectSmartPropertyCollection)_returnProperties.Clone();
			return listMethodCopy;
		}

		public void ReadXml(XPathNavigator methodNavigator)
		{
			_name = methodNavigator.GetAttribute("name", "");
			foreach (XPathNavigator parameterNavigator in methodNavigator.Select("parameters/parameter"))
			{
				DirectSmartProperty parameter = new DirectSmartProperty();
				parameter._name = parameterNavigator.GetAttribute("name", "");
				// The type is parsed ignoring case; a missing or unknown type attribute throws
				// ArgumentException.
				parameter._type = (PropertyType)Enum.Parse(typeof(PropertyType), parameterNavigator.GetAttribute("type", ""), true);
				_parameters.Add(parameter);
			}
		}

		/// <summary>
		/// Updates a ListMethod with its ReturnProperties taken from the parent SmartObject.
		/// This is for efficiency that the InputProperties and ReturnProperties does not get extracted for all methods, but
		/// just when Aliasing, adding Property Values and Paging
		/// </summary>
		public void UpdateSmartObjectMethod(List<string> returnProperties, DirectSmartObject parentDirectSmartObject)
		{
			// Runs only once per instance; later calls with other property names are ignored, and
			// clones made afterwards count as updated too.
			if (_updated)
				return;

			_returnProperties = new DirectSmartPropertyCollection();
			foreach (string returnProperty in returnProperties)
			{
				// A name not found in the parent adds null to the collection rather than failing.
				_returnProperties.Add(parentDirectSmartObject.Properties[returnProperty]);
			}

			_updated = true;
		}
	}

	public class DirectSmartProperty : ICloneable
	{
		internal String _name;
		internal PropertyType _type;

		public string Name { get { return _name; } }
		public PropertyType Type { get { return _type; } }
		public string Value { get; set; }

		public object Clone()
		{
			// Shallow copy is enough because every field is a string or an enum value.
			DirectSmartProperty propertyCopy = (DirectSmartProperty)this.MemberwiseClone();
			return propertyCopy;
		}


		internal void ReadXml(XPathNavigator propertyNavigator)
		{
			_name = propertyNavigator.GetAttribute("name", "");
			_type = (PropertyType)Enum.Parse(typeof(PropertyType), propertyNavigator.GetAttribute("type", ""), true);
		}
	}
}
