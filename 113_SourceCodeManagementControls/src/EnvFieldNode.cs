/*
 * Picks how an environment field node resolves a comparison result. A missing target is taken when
 * it has the same name, ignoring case, or when it compares identical. Otherwise, or when a field
 * does not derive from the miscellaneous field type, the node falls back to a default. That
 * default is the first field of its environment that is flagged IsDefault and holds a non-empty
 * FieldValue.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
	//Class is currently using specific logic for environment fields.
	internal class EnvFieldNode : ComplexTypeNode
	{
		#region Constructors

		public EnvFieldNode(ComplexType type) : base(type) { }

		#endregion //Constructors

		#region Internal Methods

		internal override void AutoResolve(ComparisonResult comparisonResult)
		{
			// Only a Missing result with a target goes through the name check. Any other status
			// resolves to the default, unless the field inherits from "Miscellaneous Field" in the
			// environment settings namespace; in that case nothing is chosen here.
			if (comparisonResult.Status == ComparisonResultStatus.Missing && comparisonResult.Target != null)
			{
				if (this.UnderlyingItem.Name.Equals(((INamedItem)comparisonResult.Target).Name, StringComparison.OrdinalIgnoreCase) || comparisonResult.ComparisonStatus == ComparisonStatus.Identical)
				{
					UseTarget(comparisonResult.Target);
					return;
				}
				else if (comparisonResult.Status != ComparisonResultStatus.Valid)
				{
					// Reached for a missing target whose name differs and which is not identical.
					UseDefault();
					return;
				}
			}
			else if (!((ComplexType)this.UnderlyingItem).IsInheritedFrom("Miscellaneous Field", "urn:SourceCode/EnvironmentSettings"))
				UseDefault();
		}

		private void UseDefault()
		{
			string envTypeName = ((ComplexType)this.UnderlyingItem).BaseType.Name;
			// A wildcard name in the fields namespace, paired with a reference to the environment
			// type named by this field's base type, is queried with All flags.
			TypeRef collectionTypeRef = new TypeRef("*", "urn:SourceCode/EnvironmentSettings/Fields", new TypeRef(envTypeName, "urn:SourceCode/EnvironmentSettings", null));
			var results = Model.CompareContext.FindItems(QueryItemOptions.CreateInclude(collectionTypeRef, QueryItemOptionFlags.All)).Result;
			if (results != null)
				foreach (var i in results)
				{
					ComplexType t = (ComplexType)Model.CompareContext.GetItem(GetItemOptions.CreateInclude(i, GetOptionFlags.GetMembers)).Result;
					if (t != null)
					{
						string a = t.GetMember<Property>("IsDefault").GetValue();
						string b = t.GetMember<Property>("FieldValue").GetValue();
						// bool.Parse throws when IsDefault is not "true" or "false" text (any
						// case), which ends the search. The first qualifying field wins and the
						// loop stops.
						if (bool.Parse(a) && !string.IsNullOrEmpty(b))
						{
							UseTarget(t.GetReference());
							break;
						}
					}
				}
		}
		#endregion Internal Methods
	}
}
