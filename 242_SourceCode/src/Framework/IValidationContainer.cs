using SourceCode.Framework.Collections;

namespace SourceCode.Framework
{
	/// <summary>
	/// An object that can validate itself and its children.
	/// </summary>
	public interface IValidationContainer
	{
		ValidationErrorCollection Validate();
	}
}
