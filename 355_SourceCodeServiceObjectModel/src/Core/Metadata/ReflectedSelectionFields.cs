/*
 * A serializable ArrayList subclass that adds nothing beyond its empty constructor.
 */
using System;
using System.Collections;

namespace SourceCode.ServiceObjectModel.Core.Metadata
{
	[Serializable()]
	public class ReflectedSelectionFields : ArrayList
	{
		public ReflectedSelectionFields()
		{
		}
	}
}
