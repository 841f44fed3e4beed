/*
 * Public class holding no settings, only a parameterless constructor.
 */
namespace SourceCode.WebDesigner.Config
{
	public class ObjectModelSettings
	{
		#region Constructors

		public ObjectModelSettings()
		{
		}

		#endregion
	}
}
