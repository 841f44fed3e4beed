/*
 * Holds a package's resources with names unique regardless of case, and sorts them by their Group
 * string. Add throws when the name is already taken. Name lookups scan the list, and the group
 * queries build a new array on each call.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Framework.Deployment
{
    public sealed class DeploymentPackageResourceCollection : System.Collections.CollectionBase 
	{
		DeploymentPackage _package;
		
		internal DeploymentPackageResourceCollection(DeploymentPackage package)
		{
			_package = package;
		}

		public string[] Groups
		{
			get 
			{
				// Distinct groups come back in order of first appearance. This comparison is
				// case-sensitive, so "Data" and "data" give two entries.
				List<string> groups = new List<string>();
				foreach(DeploymentPackageResource resource in InnerList)
				{
					if (!groups.Contains(resource.Group)) groups.Add(resource.Group);
				}
				return groups.ToArray();
			}
		}

		public DeploymentPackageResource[] GetResourcesForGroup(ResourceGroups group)
		{
			// The enum member's name becomes the group string, so a ResourceGroups value matches
			// resources whose Group equals that name, ignoring case.
			return GetResourcesForGroup(Enum.GetName(typeof (ResourceGroups), group));
		}

		public DeploymentPackageResource[] GetResourcesForGroup(string group)
		{
			List<DeploymentPackageResource> resources = new List<DeploymentPackageResource>();
			foreach(DeploymentPackageResource resource in InnerList)
			{
				// Matching here uses the current culture, unlike the ordinal comparison in the
				// name lookups.
				if (string.Compare(resource.Group, group, StringComparison.CurrentCultureIgnoreCase) == 0)
				{
					resources.Add(resource);
				}
			}
			return resources.ToArray();
		}

		public void Add(DeploymentPackageResource resource)
		{
			if (this.Contains(resource.Name))
			{
				throw new Exception(string.Format(Resources.ErrorDeploymentResourceAlreadyExist, resource.Name));
			}
			InnerList.Add(resource);
		}

		public void Remove(DeploymentPackageResource resource)
		{
			InnerList.Remove(resource);
		}

		public DeploymentPackageResource this[int index]
		{
			get 
			{
                return (DeploymentPackageResource)List[index]; 
			}
		}

		public DeploymentPackageResource this[string name]
		{
			get 
			{
				foreach (DeploymentPackageResource resource in List)
				{
					if (string.Compare(resource.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
					{
                        return resource;
					}
				}
                return null;
			}
		}

		public bool Contains(DeploymentPackageResource resource)
		{
			return this.List.Contains(resource); 
		}

		public bool Contains(string name)
		{
			return (this[name] != null); 
		}
	}
}
