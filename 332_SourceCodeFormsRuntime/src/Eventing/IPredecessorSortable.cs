/*
 * Items expose their own definition Guid and a predecessor Guid, and build or merge references
 * from view instance and subform Guids.
 */
using System;

namespace SourceCode.Forms.Runtime.Eventing
{
	internal interface IPredecessorSortable<T>
	{
		Guid DefinitionGuid { get; }
		Guid PredecessorGuid { get; }
		Boolean IsReference { get; }
		T AsReference(Guid viewInstanceGuid, Guid subFormGuid);
		T MergeReference(T itemReferenced, Guid viewInstanceGuid, Guid subFormGuid);
	}
}
