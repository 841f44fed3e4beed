namespace SourceCode.Framework
{
	/// <summary>
	/// Creates an object, by its serialization name, that cannot be created from outside its assembly.
	/// </summary>
	public delegate PersistableObject CreateNonPublicInstance(string name);
}
