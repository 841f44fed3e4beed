using System;
using System.Collections;

namespace SourceCode.Framework.Deployment
{
	/// <summary>
	/// Represents a collection of Deployment Targets.
	/// </summary>
	public sealed class DeploymentTargetCollection : CollectionBase
	{
		#region Object Code
		/// <summary>
		/// Initializes a new instance of the <see cref="DeploymentTargetCollection"/> class.
		/// </summary>
		internal DeploymentTargetCollection()
		{
		}
		#endregion

		#region CollectionBase methods
		/// <summary>
		/// Adds the specified DeploymentTarget to the collection.
		/// </summary>
		/// <param name="target">The DeploymentTarget to add.</param>
		public void Add(DeploymentTarget target)
		{
			// Target names must be unique ignoring case; a target with null text matches another
			// target whose text is also null.
			if (Contains(target.Text))
				throw new Exception(string.Format(Resources.ErrorDeploymentTargetAlreadyExist, target.Text));
			InnerList.Add(target);
		}

		/// <summary>
		/// Removes the specified DeploymentTarget from the collection.
		/// </summary>
		/// <param name="target">The DeploymentTarget to remove.</param>
		public void Remove(DeploymentTarget target)
		{
			InnerList.Remove(target);
		}

		/// <summary>
		/// Gets the DeploymentTarget at the specified index.
		/// </summary>
		public DeploymentTarget this[int index]
		{
			get { return (DeploymentTarget)InnerList[index]; }
		}

		/// <summary>
		/// Gets the DeploymentTarget with the specified name.
		/// </summary>
		public DeploymentTarget this[string name]
		{
			get
			{
				foreach (DeploymentTarget target in InnerList)
				{
					// Lookup ignores case and returns the first matching target, or null.
					if (string.Compare(target.Text, name, StringComparison.OrdinalIgnoreCase) == 0)
						return target;
				}
				return null;
			}
		}

		/// <summary>
		/// Determines whether the specified target is in the collection.
		/// </summary>
		public bool Contains(DeploymentTarget target)
		{
			return InnerList.Contains(target);
		}

		/// <summary>
		/// Determines whether a target with the specified name is in the collection.
		/// </summary>
		public bool Contains(string name)
		{
			return this[name] != null;
		}
		#endregion

	}
}
