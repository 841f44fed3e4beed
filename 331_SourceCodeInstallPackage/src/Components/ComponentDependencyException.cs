using System;
using System.Collections.Generic;

namespace SourceCode.Install.Package.Components
{
	/// <summary>
	/// A component chosen to install whose components, or their dependencies, are not met.
	/// </summary>
	public class ComponentDependencyException : Exception
	{
		public ComponentDependencyException(string message, List<Component> components, List<ComponentDependency> dependencies)
			: base(message)
		{
			Components = components;
			Dependencies = dependencies;
		}

		public List<Component> Components { get; }

		public List<ComponentDependency> Dependencies { get; }
	}
}
