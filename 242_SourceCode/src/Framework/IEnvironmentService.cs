using System;

namespace SourceCode.Framework
{
	/// <summary>
	/// A service registered for an environment; the container that holds it is set as its site.
	/// </summary>
	public interface IEnvironmentService
	{
		IServiceProvider Site { get; set; }
	}
}
