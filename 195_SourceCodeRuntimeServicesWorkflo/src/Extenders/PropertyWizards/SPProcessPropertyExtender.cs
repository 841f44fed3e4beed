/*
 * Maps a SharePoint integration property wizard object to a complex type and back. Shred reads the
 * object's settings, then in a completion callback builds members that reference the workflow
 * settings list, the host server environment field, the event receiver URL and the list
 * SmartObject. Alter resolves those references and writes the values back into the replacement
 * object's properties, through SetPropertyValue helpers that add, replace or remove a single child
 * value. Alter looks members up by the names Shred gives them, so the two must stay in step.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.Runtime.Services.PersistableObjects.ShredExtenders;
using SourceCode.Runtime.Services.Workflow.Extenders.FieldParts;

namespace SourceCode.Runtime.Services.Workflow.Extenders.PropertyWizards
{
	[WorkflowExtenderExport]
	[HandlesPoType("SourceCode.Workflow.Design.SharePoint15.ProcessDefinition.SPProcessPropertyWizardDefinition", "SourceCode.Workflow.Design.SharePoint15.ProcessDefinition, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
	[Runtime.Services.Extensibility.HandlesType("SP15Integration", "urn:SourceCode/Workflow", "PropertyWizard", "urn:SourceCode/Workflow")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instantiated automatically via reflection.")]
	public class SPProcessPropertyExtender : PropertyExtenderBase
	{
		/// <summary>
		/// Shared base type for every workflow settings list reference built by Shred.
		/// </summary>
		private readonly static TypeRef WorkflowSettingItemTypeBase = new TypeRef("WorkflowSetting", "urn:SourceCode/SharePoint");

		protected override void Shred(PoShredInformation information, TypeRef typeRef)
		{
			var context = information.PoShredContext;
			var poObject = information.PoObject;
			if (!poObject.Guid.HasValue)
				return;
			var siteUrl = (string)poObject.PropertyValue("SharePointSiteURL");
			var receiverUrl = (string)poObject.PropertyValue("SharePointEventReceiverURL");
			var siteListSettingID = (Guid?)poObject.PropertyValue("SharePointWorkflowSettingsId");
			var connectionString = (string)poObject.PropertyValue("HostServerConnectionString");
			var smartFormsUrl = (string)poObject.PropertyValue("SmartFormsURL");
			var editForm = (string)poObject.PropertyValue("SharePointEditFormUrl");
			var folio = (string)poObject.PropertyValue("Folio");
			var isDocLib = ((int?)poObject.PropertyValue("IsDocLib") ?? 0) > 0;
			var siteListID = (Guid?)poObject.PropertyValue("SharePointListID");
			var listSmartObjectSystemName = (string)poObject.PropertyValue("ListSmartObjectSystemName");
			// Gathered before the callback and added to the complex type after all the named
			// members.
			var children = information.GetChildren();
			information.CompletesWith(
				ifo =>
				{
					var ct = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
					var fns = ct.CreateNamespace();
					if (null == siteUrl)
						return null; // no site URL - cannot create member or reference.

					var uri = new Uri(siteUrl);
					var hostUrl = uri.IsDefaultPort ? String.Format(CultureInfo.InvariantCulture, "{0}://{1}", uri.Scheme, uri.Host) : String.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}", uri.Scheme, uri.Host, uri.Port);
					// The items namespace is qualified first by the host and then by the site's
					// absolute path, giving the base for both settings list lookups below.
					var ns1 = new FormalNamespace(new FormalNamespace("urn:SourceCode/SharePoint/Items", hostUrl).ToString(), uri.AbsolutePath).ToString();
					// The first try uses the "*" atom in place of a list ID; the fallback below
					// puts the SharePoint list ID there instead.
					var settingsListNs = new FormalNamespace(ns1, "*", new FormalNamespaceAtom("WFSetting"));
					var settingsListTr = new TypeRef(ProcessExtender.Name, settingsListNs.ToString(), WorkflowSettingItemTypeBase);
					settingsListTr = ifo.PoShredContext.FindItem(settingsListTr); // may yet find it...
					if (null == settingsListTr)
					{
						// we fall back to this because we cannot find the currently saved setting, we guess the settings list based on the item.
						settingsListNs = new FormalNamespace(ns1, siteListID.ToString(), new FormalNamespaceAtom("WFSetting"));
						settingsListTr = new TypeRef(ProcessExtender.Name, settingsListNs.ToString(), WorkflowSettingItemTypeBase);
					}
					ct.ForceUpdate(); // if our ComplexType's id does not change, we will care about updates to the ref, and it will not get saved.
					// After the fallback the reference is always set, so this member is always
					// added.
					if (null != settingsListTr)
					{
						var memberCt = new ComplexType("WorkflowSettingsList", fns, new TypeRef("K2Field", "urn:SourceCode/Workflow"));
						ct.Members.Add(memberCt);
						memberCt.References.Add(settingsListTr);
					}
					// Null when no environment field part matches the connection string, in which
					// case no HostServerConnection member is created.
					var dbServerTr = ArtifactLibraryFieldPartExtender.SearchForEnvironmentFieldPart(ifo.PoShredContext, connectionString, "SmartObject Server");
					if (null != dbServerTr)
					{
						var memberCt = new ComplexType("HostServerConnection", fns, new TypeRef("K2Field", "urn:SourceCode/Workflow"));
						ct.Members.Add(memberCt);
						memberCt.References.Add(dbServerTr);
					}
					// Only a receiver URL ending in the fixed service path is mapped. Its
					// references are the host part, as an environment field part or a literal,
					// followed by the path literal, and Alter joins them back together.
					if (receiverUrl != null && receiverUrl.EndsWith("/SP15EventService/RemoteEventService.svc"))
					{
						var memberCt = new ComplexType("ReceiverUrl", fns, new TypeRef("K2Field", "urn:SourceCode/Workflow"));
						ct.Members.Add(memberCt);
						var rcvUri = new Uri(receiverUrl);
						var rcvUrl = rcvUri.IsDefaultPort ? String.Format(CultureInfo.InvariantCulture, "{0}://{1}", rcvUri.Scheme, rcvUri.Host) : String.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}", rcvUri.Scheme, rcvUri.Host, rcvUri.Port);
						var sfe = ArtifactLibraryFieldPartExtender.SearchForEnvironmentFieldPart(ifo.PoShredContext, rcvUrl, "Web Service URL");
						if (null != sfe)
							memberCt.References.Add(sfe);
						else
							memberCt.References.Add(new ValueRef(rcvUrl));
						memberCt.References.Add(new ValueRef("/SP15EventService/RemoteEventService.svc"));
					}

					// The reference is named after the system name, which Alter reads back from
					// the first reference's Name.
					if (!String.IsNullOrEmpty(listSmartObjectSystemName))
					{
						var lsoTr = new TypeRef(listSmartObjectSystemName, "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects"));
						var lsoMember = new ComplexType("ListSmartObject", fns, new TypeRef("K2Field", "urn:SourceCode/Workflow"));
						ct.Members.Add(lsoMember);
						lsoMember.References.Add(lsoTr);
					}
					children.AddTo(ct);
					return ct;
				});
		}

		/// <summary>
		/// Each member found in the changed item's parent complex type has its referenced item
		/// resolved, and the results are written into the replacement object; a missing member
		/// leaves its related properties untouched.
		/// </summary>
		public override void Alter(PoAlterInformation alterInfo)
		{
			// We only care about properties that are forced to update
			if (alterInfo.ChangedItem.IsForcedUpdate())
			{
				// We only care about 'altering' complex types that we force updated
				var changedComplexType = alterInfo.ChangedItem.GetParentOfType<ComplexType>();

				// The replacement object represents the 'root' PoObject types for both the HostServerConnectionString and SharePointWorkflowSettingsId properties
				var replacementPoObject = alterInfo.Replacement;

				var workflowSettingsList = changedComplexType.GetMember<ComplexType>("WorkflowSettingsList", null);
				if (workflowSettingsList != null)
				{
					var workflowSettingsTypeRef = workflowSettingsList.References.OfType<TypeRef>().FirstOrDefault();
					if (workflowSettingsTypeRef != null)
					{
						// The member only holds the reference, so the settings list item is
						// fetched from the alter context. If that item is null, the helpers remove
						// string properties and write defaults for value types.
						workflowSettingsList = alterInfo.AlterContext.GetItem<ComplexType>(workflowSettingsTypeRef);
						// A true return means the string read gave null and the property was
						// removed, so the value is read again as a Guid, which as a value type is
						// always written back.
						if (SetPropertyValue<string>(replacementPoObject, "SharePointWorkflowSettingsId", workflowSettingsList, "ListSettingId"))
							SetPropertyValue<Guid>(replacementPoObject, "SharePointWorkflowSettingsId", workflowSettingsList, "ListSettingId");
						if (SetPropertyValue<string>(replacementPoObject, "SharePointListID", workflowSettingsList, "ListID"))
							SetPropertyValue<Guid>(replacementPoObject, "SharePointListID", workflowSettingsList, "ListID");
						SetPropertyValue<string>(replacementPoObject, "SharePointSiteURL", workflowSettingsList, "SiteURL");
						SetPropertyValue<string>(replacementPoObject, "ListSmartObjectSystemName", workflowSettingsList, "SmartObjectName");
						SetPropertyValue<bool>(replacementPoObject, "IsDocLib", workflowSettingsList, "IsDocumentLibrary");
						SetPropertyValue<string>(replacementPoObject, "SharePointEditFormUrl", workflowSettingsList, "EditFormURL");
						SetPropertyValue<string>(replacementPoObject, "Folio", workflowSettingsList, "Folio");
					}
				}

				var hostServerConnection = changedComplexType.GetMember<ComplexType>("HostServerConnection", null);
				if (hostServerConnection != null)
				{
					var hostServerConnectionTypeRef = hostServerConnection.References.OfType<TypeRef>().FirstOrDefault();
					if (hostServerConnectionTypeRef != null)
					{
						hostServerConnection = alterInfo.AlterContext.GetItem<ComplexType>(hostServerConnectionTypeRef);

						SetPropertyValue<string>(replacementPoObject, "HostServerConnectionString", hostServerConnection, "FieldValue");
					}
				}

				var receiverUrlComplexType = changedComplexType.GetMember<ComplexType>("ReceiverUrl", null);
				if (receiverUrlComplexType != null)
				{
					var sbReceiverUrl = new StringBuilder();
					foreach (var value in receiverUrlComplexType.References.Select(x => GetValue(alterInfo.AlterContext, x, "FieldValue")))
					{
						if (value != null)
							sbReceiverUrl.AppendFormat(CultureInfo.InvariantCulture, "{0}", value);
					}

					var receiverUrl = replacementPoObject.Property("SharePointEventReceiverURL");
					if (receiverUrl == null)
					{
						receiverUrl = new PoObject("SharePointEventReceiverURL", null, null);
						replacementPoObject.Append(receiverUrl);
					}
					// Clearing first makes the rebuilt URL replace the old value; an empty string
					// is stored when nothing resolved.
					receiverUrl.Clear();
					receiverUrl.Append(new PoValue(sbReceiverUrl.ToString()));
				}

				var listSmartObjectComplexType = changedComplexType.GetMember<ComplexType>("ListSmartObject", null);
				if (listSmartObjectComplexType != null && listSmartObjectComplexType.References.Count > 0)
				{
					var listSmartObjectTypeRef = listSmartObjectComplexType.References[0].Name;
					SetPropertyValue(replacementPoObject, "ListSmartObjectSystemName", listSmartObjectTypeRef);
				}
			}
		}

		/// <summary>
		/// A literal value reference yields its value directly. A type reference is resolved to a
		/// complex type in the context and the named property is read from it. Anything else, or an
		/// unresolved type, yields null.
		/// </summary>
		private object GetValue(PoContextBase context, RefBase refBase, string propertyName)
		{
			var valueRef = refBase.GetValueRefFromReference();
			if (valueRef == null)
			{
				var typeRef = refBase as TypeRef;
				if (typeRef != null)
				{
					var memberCt = context.GetItem<ComplexType>(typeRef);
					if (memberCt != null)
						return memberCt.PropertyValue<object>(propertyName);
				}
				return null;
			}
			return valueRef.Value;
		}

		/// <summary>
		/// Copies one property from a complex type into a single PoValue child of dest. A null
		/// result removes the destination property and returns true; otherwise the property is
		/// created if absent, emptied and filled, and false is returned. For a value type T the
		/// result is never null, so a null source writes default(T).
		/// </summary>
		private bool SetPropertyValue<T>(PoObject dest, string destProperty, ComplexType source, string sourceProperty)
		{
			var destPo = dest.Property(destProperty);
			var result = source == null ? default(T) : source.PropertyValue<T>(sourceProperty);
			if (result == null)
			{
				if (null != destPo)
					destPo.Parent.RemoveChild(destPo);
				return true;
			}
			if (null == destPo)
			{
				destPo = new PoObject(destProperty, null, null);
				dest.Append(destPo);
			}
			destPo.Clear();
			destPo.Append(new PoValue(result));
			return false;
		}

		/// <summary>
		/// Applies the same add, replace or remove rule as the overload above to a value supplied
		/// directly.
		/// </summary>
		private bool SetPropertyValue<T>(PoObject dest, string destProperty, T value)
		{
			var destPo = dest.Property(destProperty);
			if (value == null)
			{
				if (null != destPo)
					destPo.Parent.RemoveChild(destPo);
				return true;
			}
			if (null == destPo)
			{
				destPo = new PoObject(destProperty, null, null);
				dest.Append(destPo);
			}
			destPo.Clear();
			destPo.Append(new PoValue(value));
			return false;
		}

		protected override TypeRef CreateBaseType()
		{
			// Chains the SP15Integration type onto the base class's base type, so the wizard type
			// keeps that ancestry.
			return new TypeRef("SP15Integration", "urn:SourceCode/Workflow", base.CreateBaseType());
		}
	}
}
