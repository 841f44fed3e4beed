using System;

namespace SourceCode.Framework.Deployment
{
	/// <summary>
	/// Represents a DeploymentTarget which is a unit of work.
	/// </summary>
	public sealed class DeploymentTarget : IDisposable
	{
		#region Member Variables, Constructors and Destructors
		private string _text;
		private string _description;
		private IDeployable _parent;
		private int _executionOrder;
		private bool _enabled;
		DeploymentTaskCollection _tasks;

		/// <summary>
		/// Initializes a new instance of the <see cref="DeploymentTarget" /> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		public DeploymentTarget(IDeployable parent)
		{
			_parent = parent;
			// The task collection is tied to this target so that added tasks get their
			// DeploymentTarget set.
			_tasks = new DeploymentTaskCollection(this);
			_executionOrder = 0;
			_enabled = true;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="DeploymentTarget"/> is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}
		/// <summary>
		/// Gets or sets the execution order.
		/// </summary>
		/// <value>The execution order.</value>
		/// <remarks>				
		/// Target that has a ExecutionOrder of 0 will be executed 
		/// according to the order defined in the compilation file.
		/// <para>
		/// Otherwise, the target will be executed according to its
		/// execution order.
		/// </para>
		/// </remarks>
		public int ExecutionOrder
		{
			get { return _executionOrder; }
			set { _executionOrder = value; }
		}

		/// <summary>
		/// Gets the tasks in the build target.
		/// </summary>
		/// <value>The tasks collection.</value>
		public DeploymentTaskCollection Tasks
		{
			get { return _tasks; }
		}

		/// <summary>
		/// Gets or sets the text.
		/// </summary>
		/// <value>The text.</value>
		public String Text
		{
			get { return _text; }
			set
			{
				// The new text is checked before it is stored; a bad character throws and leaves
				// the old text in place.
				int index = DeploymentPackage.LocateFirstInvalidElementNameCharacter(value);

				if (index != -1)
				{
					throw new Exception(string.Format(Resources.ErrorInvalidCharInDeploymentTargetText, value[index]));
				}

				_text = value;
			}
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public String Description
		{
			get { return _description; }
			set { _description = value; }
		}
		#endregion
		#region IDisposable Members
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// Clearing the collection only drops the tasks; it does not dispose them.
			if (_tasks != null)
				_tasks.Clear();
			_tasks = null;
			_text = null;
			_description = null;
			_parent = null;
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
