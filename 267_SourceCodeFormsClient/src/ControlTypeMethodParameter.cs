/*
 * A control type method's parameter whose values come only from Load, since every setter is
 * private.
 */
using System;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// A parameter of a control type method.
	/// </summary>
	public sealed class ControlTypeMethodParameter
	{
		internal ControlTypeMethodParameter()
		{
		}

		public Guid Guid { get; private set; }
		public string Name { get; private set; }
		public string DisplayName { get; private set; }
		public string Description { get; private set; }
		public bool IsRequired { get; private set; }
		public ParameterDataType DataType { get; private set; }

		internal void Load(ArchiveX ax)
		{
			// Fields are read in this fixed order, which must match the order in which the archive
			// was written.
			Guid = ax.GetGuid();
			Name = ax.GetString();
			DisplayName = ax.GetString();
			Description = ax.GetString();
			IsRequired = ax.GetBool();
			// A C# enum cast does not check that the stored number is a defined member.
			DataType = (ParameterDataType)ax.GetInt32();
		}
	}
}
