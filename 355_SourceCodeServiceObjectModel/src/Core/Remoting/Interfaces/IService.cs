namespace SourceCode.ServiceObjectModel.Core.Remoting.Interfaces
{
	/// <summary>
	/// Marks the class the code generator writes for each module of a component.
	/// </summary>
	public interface IService
	{
	}
}
