/*
 * Lets code read an object's name without knowing its type.
 */
namespace SourceCode.Forms.Client
{
	internal interface IClientObjectWithName
	{
		string Name { get; }
	}
}
