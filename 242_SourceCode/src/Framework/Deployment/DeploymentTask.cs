using System;

namespace SourceCode.Framework.Deployment
{
	/// <summary>
	/// Represents a deployment task.
	/// </summary>
	/// <remarks>See Also
	/// <seealso cref="DeploymentTarget" />
	/// </remarks>
	public sealed class DeploymentTask : IDisposable
	{
		#region Member Variables

		private DeploymentTaskResourceCollection _resources;
		private Guid _taskGuid;
		private string _text;
		private string _description;
		private string _assemblyFile;
		private string _type;
		private string _metaData;
		private int _executionOrder;
		private DeploymentTarget _deploymentTarget;
		private DeploymentTaskPropertyCollection _properties;
		#endregion

		#region Object Code
		/// <summary>
		/// Initializes a new instance of the <see cref="DeploymentTask"/> class.
		/// </summary>
		public DeploymentTask()
		{
			// Every task gets a fresh GUID, which a caller may overwrite through TaskGuid.
			_taskGuid = Guid.NewGuid();
			_resources = new DeploymentTaskResourceCollection();
			_metaData = string.Empty;
			_properties = new DeploymentTaskPropertyCollection();
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the properties.
		/// </summary>
		/// <value>The properties.</value>
		public DeploymentTaskPropertyCollection Properties
		{
			get { return _properties; }
		}
		/// <summary>
		/// Gets the deployment target.
		/// </summary>
		/// <value>The deployment target.</value>
		public DeploymentTarget DeploymentTarget
		{
			get { return _deploymentTarget; }
			internal set { _deploymentTarget = value; }
		}

		/// <summary>
		/// Gets or sets the task GUID.
		/// </summary>
		/// <value>The task GUID.</value>
		public Guid TaskGuid
		{
			get { return _taskGuid; }
			set { _taskGuid = value; }
		}

		/// <summary>
		/// Gets or sets the execution order.
		/// </summary>
		/// <value>The execution order.</value>
		public int ExecutionOrder
		{
			get { return _executionOrder; }
			set { _executionOrder = value; }
		}

		/// <summary>
		/// Gets or sets the meta data.
		/// </summary>
		/// <value>The meta data.</value>
		public string MetaData
		{
			get { return _metaData; }
			set { _metaData = value; }
		}

		/// <summary>
		/// Gets or sets the text.
		/// </summary>
		/// <value>The text.</value>
		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// Gets the resources.
		/// </summary>
		/// <value>The resources.</value>
		public DeploymentTaskResourceCollection Resources
		{
			get { return _resources; }
		}

		/// <summary>
		/// Gets or sets the assembly file.
		/// </summary>
		/// <value>The assembly file.</value>
		public string AssemblyFile
		{
			get { return _assemblyFile; }
			set { _assemblyFile = value; }
		}

		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		public string Type
		{
			get { return _type; }
			set { _type = value; }
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// Each resource and property is disposed before its collection is cleared, so values
			// shared elsewhere are disposed too.
			if (_resources != null)
			{
				foreach (DeploymentTaskResource resource in _resources)
				{
					resource.Dispose();
				}
				_resources.Clear();
			}
			if (_properties != null)
			{
				foreach (DeploymentTaskProperty property in _properties)
				{
					property.Dispose();
				}
				_properties.Clear();
			}
			_properties = null;
			_text = null;
			_description = null;
			_resources = null;
			_assemblyFile = null;
			_type = null;
			_metaData = null;
			_deploymentTarget = null;
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
