/*
 * Turns a stored user field part into a complex type that references one user, role or group
 * identity by the name it holds, and keeps that name in step when the identity is renamed. Shred
 * reads the name and the part type, chooses the identity namespace and base type, then builds the
 * type only when the completion callback runs. Alter reacts only to a change of the "Name"
 * property and writes the new value back into the stored field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.Workflow.Design;

namespace SourceCode.Runtime.Services.Workflow.Extenders.FieldParts
{
	[WorkflowExtenderExport]
	[HandlesPoType("SourceCode.Workflow.Design.UserFieldPart", "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
	[HandlesType("UserFieldPart", "urn:SourceCode/Workflow", "FieldPart", "urn:SourceCode/Workflow")]
	internal class UserFieldPartExtender : FieldPartExtenderBase
	{
		/// <inheritdoc />
		protected override void Shred(PoShredInformation information, TypeRef typeRef)
		{
			PoShredContext context = information.PoShredContext;
			var poField = information.PoObject;
			string fqn = (string)poField
							.Properties("ValueTypePartData")
							.Select(x => x.PropertyValue("Value"))
							.FirstOrDefault();

			// With no stored name there is nothing to reference, so no type is produced.
			if (String.IsNullOrEmpty(fqn))
				return;

			// A missing UserPartType is treated as "User".
			string type = (string)poField.Properties("UserPartType")
				.Values()
					.FirstOrDefault() ?? "User";

			string searchNamespace = "urn:SourceCode/Identities/";
			TypeRef searchBaseType = new TypeRef("Identity", "urn:SourceCode/Identities");
			// For example, "Role" gives namespace "urn:SourceCode/Identities/Roles" and base type
			// Role, which derives from Identity.
			switch (type)
			{
				case "User":
					searchNamespace += "Users";
					searchBaseType = new TypeRef("User", "urn:SourceCode/Identities", searchBaseType);
					break;
				case "Role":
					searchNamespace += "Roles";
					searchBaseType = new TypeRef("Role", "urn:SourceCode/Identities", searchBaseType);
					break;
				case "Group":
					searchNamespace += "Groups";
					searchBaseType = new TypeRef("Group", "urn:SourceCode/Identities", searchBaseType);
					break;
				// Any other part type ends shredding without a type.
				default:
					return;
			}
		
			IEnumerable<PoShredInformation> piChildren = information.GetChildren();

			information.CompletesWith(_ =>
			{
				var ct = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);

				ct.ForceUpdate();

				TypeRef propTypeRef = new TypeRef(fqn, searchNamespace, searchBaseType);

				// try and retrieve an existing specialized reference and update the Required property
				TypeRef _propTypeRef = context.FindItem(propTypeRef);
				// If the context already knows this reference, the found one is added instead of
				// the new one; either way, Required is true only for roles.
				if (_propTypeRef == null)
				{
					propTypeRef.Required = type == "Role";
					ct.References.Add(propTypeRef);
				}
				else
				{
					_propTypeRef.Required = type == "Role"; 
					ct.References.Add(_propTypeRef);
				}		
				piChildren.AddTo(ct);

				return ct;
			});
		}

		/// <inheritdoc />
		public override void Alter(PoAlterInformation alterInfo)
		{
			ChangeType changeType = alterInfo.Change.Type;

			// Other change types are ignored, and base.Alter is not called here.
			if (changeType == ChangeType.PropertyChange)
			{
				PropertyChangeInstruction prChange = (PropertyChangeInstruction)alterInfo.Change;
				if (prChange.Property.Name == "Name")
					Rename(alterInfo);
			}
		}

		private void Rename(PoAlterInformation alterInfo)
		{
			PropertyChangeInstruction prChange = (PropertyChangeInstruction)alterInfo.Change;
			var poField = alterInfo.Replacement;
			// This is the same value node that Shred reads as the name, so the next shred sees the
			// new name.
			var poValue = poField.Properties("ValueTypePartData").Properties("Value").FirstOrDefault();
			poValue.Clear();
			poValue.Append(new PoValue(prChange.NewValue));
		}

		/// <inheritdoc />
		protected override TypeRef CreateBaseType()
		{
			return new TypeRef("UserFieldPart", "urn:SourceCode/Workflow", base.CreateBaseType());
		}
	}
}
