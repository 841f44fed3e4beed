using System;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// Loads the SmartObject definitions the analyzer resolves references against.
	/// </summary>
	public interface ISmartObjectProvider
	{
		SmartObject GetSmartObject(string name);

		SmartObject GetSmartObject(Guid guid);
	}
}
