/*
 * Keeps a package's dependencies unique by file path, compared without regard to case.
 * Dependencies can be looked up by position, or by path with a linear scan.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Framework.Deployment
{
	public sealed class DeploymentPackageDependencyCollection : System.Collections.CollectionBase 
	{
		internal DeploymentPackageDependencyCollection()
		{
		}

		public void Add(DeploymentPackageDependency dependency)
		{
			// A dependency whose path is already present is skipped without error, so adding the
			// same file twice leaves one entry.
			if (!Contains(dependency.DependencyFile))
			{
				InnerList.Add(dependency);
			}
		}

		public void Remove(DeploymentPackageDependency dependency)
		{
			InnerList.Remove(dependency);
		}

		public DeploymentPackageDependency this[int index]
		{
			get 
			{
				return (DeploymentPackageDependency)List[index]; 
			}
		}

		public DeploymentPackageDependency this[string assemblyFile]
		{
			get 
			{
				foreach (DeploymentPackageDependency dependency in List)
				{
					if (string.Compare(dependency.DependencyFile, assemblyFile, StringComparison.OrdinalIgnoreCase) == 0)
					{
						return dependency;
					}
				}
                // Null means no match, and Contains(string) relies on this.
                return null;
			}
		}

		public bool Contains(DeploymentPackageDependency dependency)
		{
			return this.List.Contains(dependency); 
		}

		public bool Contains(string assemblyFile)
		{
			return (this[assemblyFile] != null); 
		}
	}
}
