/*
 * Declares what an extender supplies: a sequence of ComplexType base types, two hooks taking a
 * shred context, PoObject and options, and an alteration hook.
 */
using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;
using System.Collections.Generic;

namespace SourceCode.Runtime.Services.PersistableObjects
{
	public interface IPoExtender
	{
		IEnumerable<ComplexType> BaseTypes
		{
			get;
		}
		void BeforeShredChildren( PoShredContext context, PoObject obj, GetItemOptions getOptions );
		PoShredInformation GetShredInformation( PoShredContext context, PoObject obj, GetItemOptions getOptions );
		void Alter( PoAlterInformation alterInfo );
	}
}
