/*
 * Immutable value holding one parameter's friendly name, data type and documentation text, each
 * set once by the constructor and stored exactly as passed.
 */
namespace SourceCode.ServiceObjectModel.Core.Documentation
{
	public struct FunctionParams
	{
		public readonly string FriendlyName;
		public readonly string DataType;
		public readonly string Documentation;

		public FunctionParams(string _FriendlyNames, string _DataType, string _Documentation)
		{
			this.FriendlyName = _FriendlyNames;
			this.DataType = _DataType;
			this.Documentation = _Documentation;
		}
	}
}
