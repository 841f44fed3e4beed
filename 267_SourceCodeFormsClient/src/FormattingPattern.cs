using System;
using System.Diagnostics;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// A named formatting pattern with its variants for each culture.
	/// </summary>
	[DebuggerDisplay("Name={Name}, Guid={Guid}")]
	public sealed class FormattingPattern : IClientObject
	{
		internal FormattingPattern()
		{
			Instances = new FormattingPatternInstanceCollection();
		}

		public Guid Guid { get; private set; }

		public string Name { get; private set; }

		public FormattingPatternInstanceCollection Instances { get; private set; }

		/// <summary>
		/// The Guid and name, then the instances, as the server writes them.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			Guid = ax.GetGuid();
			Name = ax.GetString();
			Instances.Load(ax);
		}
	}
}
