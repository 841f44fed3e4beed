using System;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Types
{
	/// <summary>
	/// Marked Serializable; the numeric values depend on member order.
	/// </summary>
	[Serializable]
	public enum MethodType
	{
		Read,
		List,
		Execute,
		Update,
		Delete,
		Create,
		Save,
		// Last, so the numbers of the others stay.
		MetaData,
		// The names the SmartBox broker gives these methods.
		create = Create,
		read = Read,
		update = Update,
		delete = Delete,
		list = List,
		// A partial update; its own number, after the others.
		Patch = 8
	}
}
