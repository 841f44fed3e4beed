using System;
using System.Collections;

namespace SourceCode.Framework.Deployment
{
	/// <summary>
	/// Represents a collection of Deployment Task Resources.
	/// </summary>
	public sealed class DeploymentTaskResourceCollection : CollectionBase
	{
		#region Object Code
		/// <summary>
		/// Initializes a new instance of the <see cref="DeploymentTaskResourceCollection"/> class.
		/// </summary>
		internal DeploymentTaskResourceCollection()
		{
		}
		#endregion

		#region CollectionBase methods
		/// <summary>
		/// Adds the specified DeploymentTaskResource to the collection.
		/// </summary>
		/// <param name="resource">The resource to add.</param>
		public void Add(DeploymentTaskResource resource)
		{
			// Names are compared case-insensitively, so "Config" and "config" count as duplicates;
			// a null resource throws before anything is added.
			if (Contains(resource.Name))
				throw new Exception(string.Format(Resources.ErrorDeploymentResourceAlreadyExist, resource.Name));
			InnerList.Add(resource);
		}

		/// <summary>
		/// Removes the specified DeploymentTaskResource from the collection.
		/// </summary>
		/// <param name="resource">The resource to remove.</param>
		public void Remove(DeploymentTaskResource resource)
		{
			// Removal is by reference, not by name.
			InnerList.Remove(resource);
		}

		/// <summary>
		/// Gets the DeploymentTaskResource at the specified index.
		/// </summary>
		public DeploymentTaskResource this[int index]
		{
			get { return (DeploymentTaskResource)InnerList[index]; }
		}

		/// <summary>
		/// Gets the DeploymentTaskResource with the specified name.
		/// </summary>
		public DeploymentTaskResource this[string name]
		{
			get
			{
				// A linear scan that returns the first match ignoring case, or null when no
				// resource has that name.
				foreach (DeploymentTaskResource resource in InnerList)
				{
					if (string.Compare(resource.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
						return resource;
				}
				return null;
			}
		}

		/// <summary>
		/// Determines whether the specified resource is in the collection.
		/// </summary>
		/// <param name="resource">The resource.</param>
		/// <returns>
		/// 	<c>true</c> if the specified resource is in the collection; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(DeploymentTaskResource resource)
		{
			return InnerList.Contains(resource);
		}

		/// <summary>
		/// Determines whether a resource with the specified name is in the collection.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>
		/// 	<c>true</c> if a resource with the specified name is in the collection; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(string name)
		{
			return this[name] != null;
		}
		#endregion

	}
}
