/*
 * Holds a control type's implementations, read from an archive by Load.
 */
using System.Collections.Generic;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// The implementations of a control type.
	/// </summary>
	internal sealed class ControlTypeImplementationCollection : List<ControlTypeImplementation>
	{
		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			Clear();
			// Reads an Int32 count, then that many implementations in order; a count of zero or
			// less leaves the list empty, since Clear has already run.
			for (int count = ax.GetInt32(); count > 0; count--)
			{
				var implementation = new ControlTypeImplementation();
				implementation.Load(ax);
				Add(implementation);
			}
		}
	}
}
