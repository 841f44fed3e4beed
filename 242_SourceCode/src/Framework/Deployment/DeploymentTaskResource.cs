using System;

namespace SourceCode.Framework.Deployment
{
	/// <summary>
	/// Represents a resource used by a deployment task.
	/// </summary>
	public sealed class DeploymentTaskResource : IDisposable
	{
		#region Member Variables
		private string _name;
		private ResourceValueTypes _valueType;
		private object _value;
		#endregion

		#region Object Code

		/// <summary>
		/// Initializes a new instance of the <see cref="DeploymentTaskResource" /> class.
		/// </summary>
		/// <param name="name">The name of the resource.</param>
		/// <param name="valueType">The type of the resources value.</param>
		/// <param name="value">The value of the resource.</param>
		public DeploymentTaskResource(string name, ResourceValueTypes valueType, object value)
		{
			// The name is stored without a duplicate check; uniqueness is enforced only when the
			// resource is added to a DeploymentTaskResourceCollection.
			_name = name;
			_value = value;
			_valueType = valueType;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets or sets the name of the resource.
		/// </summary>
		/// <value>The name of the resource.</value>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Gets or sets the value of the resource.
		/// </summary>
		/// <value>The value of the resource.</value>
		public object Value
		{
			get { return _value; }
			set { _value = value; }
		}

		/// <summary>
		/// Gets or sets the type of the resource. 
		/// See <see cref="ResourceValueTypes" />
		/// </summary>
		/// <value>The value type identifying how the resource should be treated.</value>
		public ResourceValueTypes ValueType
		{
			get { return _valueType; }
			set { _valueType = value; }
		}
		#endregion
		#region IDisposable members
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			_name = null;
			// Disposing the resource also disposes its value when that value is disposable, so a
			// value shared with other owners must not be stored here.
			if (_value is IDisposable)
			{
				((IDisposable)_value).Dispose();
			}
			_value = null;
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
