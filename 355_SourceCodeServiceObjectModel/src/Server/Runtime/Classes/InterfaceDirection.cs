namespace SourceCode.ServiceObjectModel.Server.Runtime.Classes
{
	/// <summary>
	/// The direction of a method parameter; InOut equals In | Out numerically.
	/// </summary>
	public enum InterfaceDirection
	{
		In = 1,
		Out = 2,
		InOut = 3
	}
}
