namespace SourceCode.Hosting.Runtime.IdentityService.Interfaces
{
	/// <summary>
	/// The identity manager the identity service holds beside its role manager.
	/// </summary>
	internal interface IIdentityManager
	{
	}
}
