using System;

namespace SourceCode.Framework
{
	/// <summary>
	/// Attribute class used to define what development environment
	/// the controls are designed for
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class K2LicensedEnvironmentAttribute : Attribute
	{
		private LicensedEnvironments _environment;

		/// <summary>
		/// Constructor used to specify environment the controls are
		/// created for
		/// </summary>
		/// <param name="environment"></param>
		public K2LicensedEnvironmentAttribute(LicensedEnvironments environment)
		{
			_environment = environment;
		}

		/// <summary>
		/// Gets the environment the controls are created for.
		/// </summary>
		public LicensedEnvironments Environment
		{
			get { return _environment; }
		}
	}
}
