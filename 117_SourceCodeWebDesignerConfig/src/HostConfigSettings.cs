/*
 * Internal class with nothing but a public parameterless constructor.
 */
namespace SourceCode.WebDesigner.Config
{
	internal class HostConfigSettings
	{
		#region Constructors

		public HostConfigSettings()
		{
		}

		#endregion
	}
}
