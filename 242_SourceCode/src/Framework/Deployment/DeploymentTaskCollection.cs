using System;
using System.Collections;

namespace SourceCode.Framework.Deployment
{
	/// <summary>
	/// Represents a collection of Deployment Tasks.
	/// </summary>
	public sealed class DeploymentTaskCollection : CollectionBase
	{
		#region Member Variables
		private DeploymentTarget _deploymentTarget;
		#endregion
		#region Object Code
		/// <summary>
		/// Initializes a new instance of the <see cref="DeploymentTaskCollection"/> class.
		/// </summary>
		internal DeploymentTaskCollection(DeploymentTarget deploymentTarget)
		{
			_deploymentTarget = deploymentTarget;
		}
		#endregion

		#region CollectionBase methods
		/// <summary>
		/// Adds the specified DeploymentTask to the collection.
		/// </summary>
		/// <param name="task">The DeploymentTask to add.</param>
		public void Add(DeploymentTask task)
		{
			// The duplicate check matches both Text and Type, so a new task is rejected when its
			// text equals the type of a task already present.
			if (Contains(task.Text))
				throw new Exception(string.Format(Resources.ErrorDeploymentTaskAlreadyExist, task.Text));
			// The task is dereferenced by the check above first, so a null task throws before it
			// reaches this line.
			if (task != null)
				task.DeploymentTarget = _deploymentTarget;
			InnerList.Add(task);
		}

		/// <summary>
		/// Removes the specified DeploymentTask from the collection.
		/// </summary>
		/// <param name="task">The DeploymentTask to remove.</param>
		public void Remove(DeploymentTask task)
		{
			InnerList.Remove(task);
		}

		/// <summary>
		/// Gets the DeploymentTask at the specified index.
		/// </summary>
		public DeploymentTask this[int index]
		{
			get { return (DeploymentTask)InnerList[index]; }
		}

		/// <summary>
		/// Gets the DeploymentTask with the specified name.
		/// </summary>
		public DeploymentTask this[string name]
		{
			get
			{
				foreach (DeploymentTask task in InnerList)
				{
					// A name matches a task by its Text or by its Type, ignoring case; the first
					// match wins.
					if (string.Compare(task.Text, name, StringComparison.OrdinalIgnoreCase) == 0
						 || string.Compare(task.Type, name, StringComparison.OrdinalIgnoreCase) == 0)
						return task;
				}
				return null;
			}
		}

		/// <summary>
		/// Determines whether the specified task is in the collection.
		/// </summary>
		public bool Contains(DeploymentTask task)
		{
			return InnerList.Contains(task);
		}

		/// <summary>
		/// Determines whether a task with the specified name is in the collection.
		/// </summary>
		public bool Contains(string name)
		{
			return this[name] != null;
		}
		#endregion
	}
}
