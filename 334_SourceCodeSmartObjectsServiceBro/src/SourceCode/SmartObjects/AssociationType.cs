/*
 * Enumeration of four association cardinalities, numbered implicitly from zero.
 */
namespace SourceCode.SmartObjects
{
	public enum AssociationType
	{
		OneToMany,
		ManyToOne,
		ManyToMany,
		OneToOne
	}
}
