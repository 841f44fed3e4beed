/*
 * Abstract base with only a protected parameterless constructor and no members.
 */
namespace SourceCode.WebDesigner.Config
{
	public abstract class HostConfig
	{
		#region Constructors

		protected HostConfig()
		{
		}

		#endregion
	}
}
