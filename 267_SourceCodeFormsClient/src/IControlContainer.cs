/*
 * Exposes a container's controls, platform name and system flag.
 */
namespace SourceCode.Forms.Client
{
	internal interface IControlContainer
	{
		ControlCollection Controls { get; }
		string Platform { get; }
		bool IsSystem { get; }
	}
}
