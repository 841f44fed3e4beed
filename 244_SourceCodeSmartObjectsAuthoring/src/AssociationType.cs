/*
 * Lists four association kinds, OneToOne through ManyToMany, numbered from zero.
 */
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	public enum AssociationType
	{
		OneToOne,
		OneToMany,
		ManyToOne,

		ManyToMany
	}
}
