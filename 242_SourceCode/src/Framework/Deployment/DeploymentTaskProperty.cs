using System;

namespace SourceCode.Framework.Deployment
{
	/// <summary>
	/// Represents a Deployment Task Property.
	/// </summary>
	public sealed class DeploymentTaskProperty : IDisposable
	{
		#region Member Variables
		private string _name;
		private string _propertyName;
		private string _propertyValue = string.Empty;
		private PropertyValueType _valueType;
		private PropertyType _propertyType;
		#endregion

		#region Object Code
		/// <summary>
		/// Initializes a new instance of the <see cref="DeploymentTaskProperty" /> class.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="environmentPropertyName">Name of the environment property.</param>
		public DeploymentTaskProperty(string name, string environmentPropertyName)
		{
			// A task property built from an environment property name is an input variable; its
			// constant value stays empty.
			_name = name;
			_propertyName = environmentPropertyName;
			_propertyType = PropertyType.Input;
			_valueType = PropertyValueType.Variable;
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="DeploymentTaskProperty" /> class.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="propertyType">Type of the property.</param>
		/// <param name="constantValue">The constant value.</param>
		public DeploymentTaskProperty(string name, PropertyType propertyType, string constantValue)
		{
			// A constant property has an empty property name, and its value can only be set here
			// because PropertyValue has no setter.
			_name = name;
			_propertyName = string.Empty;
			_propertyType = propertyType;
			_valueType = PropertyValueType.Constant;
			_propertyValue = constantValue;
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Gets or sets the name of the property.
		/// </summary>
		/// <value>The name of the property.</value>
		public string PropertyName
		{
			get { return _propertyName; }
			set { _propertyName = value; }
		}

		/// <summary>
		/// Gets the constant property value.
		/// </summary>
		/// <value>The constant property value.</value>
		public string PropertyValue
		{
			get { return _propertyValue; }
		}

		/// <summary>
		/// Gets or sets the type of the value.
		/// </summary>
		/// <value>The type of the value.</value>
		public PropertyValueType ValueType
		{
			get { return _valueType; }
			set { _valueType = value; }
		}
		/// <summary>
		/// Gets or sets the type of the property.
		/// </summary>
		/// <value>The type of the property.</value>
		public PropertyType PropertyType
		{
			get { return _propertyType; }
			set { _propertyType = value; }
		}
		#endregion
		#region IDisposable members
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// The value is set to null, so PropertyValue reads null after disposal rather than the
			// empty default.
			_name = null;
			_propertyName = null;
			_propertyValue = null;
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
