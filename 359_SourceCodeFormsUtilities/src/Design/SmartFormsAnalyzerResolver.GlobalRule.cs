using System;

namespace SourceCode.Forms.Utilities.Design
{
	public partial class SmartFormsAnalyzerResolver
	{
		/// <summary>
		/// Where a rule's action or condition points: a view instance, a sub form and the view
		/// instance inside that sub form; empty means the definition being analyzed itself.
		/// </summary>
		internal struct GlobalRule : IEquatable<GlobalRule>
		{
			public static readonly GlobalRule None = new GlobalRule();

			public GlobalRule(Guid instanceGuid, Guid subFormGuid, Guid subFormInstanceGuid)
			{
				InstanceGuid = instanceGuid;
				SubFormGuid = subFormGuid;
				SubFormInstanceGuid = subFormInstanceGuid;
			}

			public Guid InstanceGuid { get; set; }

			public Guid SubFormGuid { get; set; }

			public Guid SubFormInstanceGuid { get; set; }

			public bool IsEmpty()
			{
				return InstanceGuid == Guid.Empty && SubFormGuid == Guid.Empty && SubFormInstanceGuid == Guid.Empty;
			}

			/// <summary>
			/// The guids that are set, outermost first: the reference context key of what the rule points at.
			/// </summary>
			public Guid[] ToPath()
			{
				var path = new System.Collections.Generic.List<Guid>(3);
				if (InstanceGuid != Guid.Empty)
					path.Add(InstanceGuid);
				if (SubFormGuid != Guid.Empty)
					path.Add(SubFormGuid);
				if (SubFormInstanceGuid != Guid.Empty)
					path.Add(SubFormInstanceGuid);
				return path.ToArray();
			}

			public bool Equals(GlobalRule other)
			{
				return InstanceGuid == other.InstanceGuid && SubFormGuid == other.SubFormGuid && SubFormInstanceGuid == other.SubFormInstanceGuid;
			}

			public override bool Equals(object obj)
			{
				return obj is GlobalRule && Equals((GlobalRule)obj);
			}

			public override int GetHashCode()
			{
				return InstanceGuid.GetHashCode() ^ (SubFormGuid.GetHashCode() * 31) ^ (SubFormInstanceGuid.GetHashCode() * 17);
			}
		}

		/// <summary>
		/// The reference a global rule resolves to, and the usage item added under it at the level the rule names.
		/// </summary>
		internal sealed class GlobalRuleRefInfo
		{
			public Reference Target { get; set; }

			public ReferenceItem InstanceRefItem { get; set; }

			public ReferenceItem SubFormRefItem { get; set; }

			public ReferenceItem SubFormInstanceRefItem { get; set; }
		}
	}
}
