/*
 * Keeps the environments of one package in insertion order, with names unique regardless of case.
 * Adding an environment sets its Package to the owning package, and removing it sets Package back
 * to null. Name lookups scan the list linearly.
 */
using System;
using System.Collections;

namespace SourceCode.Framework.Deployment
{
    public sealed class DeploymentEnvironmentCollection : System.Collections.CollectionBase 
    {
        DeploymentPackage _package;

		internal DeploymentEnvironmentCollection(DeploymentPackage package)
		{
            _package = package;
		}

        internal void Add(DeploymentEnvironment environment)
		{
			// The duplicate check goes through the case-insensitive name lookup, so "Test" and
			// "TEST" clash.
			if (Contains(environment.Name))
			{
                throw new Exception(string.Format(Resources.ErrorDeploymentEnvironmentAlreadyExist, environment.Name));
			}
            environment.Package = _package;
			InnerList.Add(environment);
		}

        internal void Remove(DeploymentEnvironment environment)
		{
            environment.Package = null;
			InnerList.Remove(environment);
		}

        public DeploymentEnvironment this[int index]
		{
			get 
			{
                return (DeploymentEnvironment)List[index]; 
			}
		}

        public DeploymentEnvironment this[string name]
		{
			get 
			{
				foreach (DeploymentEnvironment environemnt in List)
				{
                    if (string.Compare(environemnt.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
					{
                        return environemnt;
					}
				}
                // Null rather than an exception signals no match, and Contains(string) depends on
                // this.
                return null;
			}
		}

        public bool Contains(DeploymentEnvironment environment)
		{
			return this.List.Contains(environment); 
		}

		public bool Contains(string name)
		{
			return (this[name] != null); 
		}
	}
}
