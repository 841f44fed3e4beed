using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using SourceCode.Clients;
using SourceCode.ComponentModel;
using Property = SourceCode.ComponentModel.Property;
using SourceCode.ComponentModel.Design;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.HostClientAPI;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Design;

namespace SourceCode.Runtime.Services.Workflow.Extenders.FieldParts
{
	[WorkflowExtenderExport]
	[HandlesPoType("SourceCode.Workflow.Design.SmartObjectFieldPart", "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
	[HandlesPoType("SourceCode.Workflow.Design.ComplexTypeReferenceFieldPart", "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
	[HandlesType("SmartObjectFieldPart", "urn:SourceCode/Workflow", "FieldPart", "urn:SourceCode/Workflow")]
	internal class SmartObjectFieldPartExtender : FieldPartExtenderBase
	{
		private static readonly FormalNamespace SmartObjectInstanceNs = new FormalNamespace("urn:SourceCode/SmartObjects/SmartObject");

		[Import(typeof(IServerMarshaling))]
		internal IServerMarshaling _serverMarshaling;
		internal string testConnectionString = null;

		/// <inheritdoc />
		protected override void Shred(PoShredInformation information, TypeRef typeRef)
		{
			PoShredContext context = information.PoShredContext;
			PoObject poField = information.PoObject;

			// Without a Guid on the field part nothing is shredded, so no model entry or
			// references are produced for it.
			if (!poField.Guid.HasValue) return; // lock target instances by Guids

			PoObject poProperties = poField.Property("Properties");
			if (poProperties == null) return;

			PoObject poLocals = poProperties.Property("Locals");
			if (poLocals == null) return;

			string name = (string)GetDictionaryValue(poLocals, "Name");
			Guid? guid = (Guid?)GetDictionaryValue(poLocals, "Guid");
			// MethodType wins when present; otherwise an IsList value of exactly "True" picks
			// "list" and anything else, including a missing entry, picks "read".
			string defaultType = (string)GetDictionaryValue(poLocals, "IsList") == "True" ? "list" : "read";
			var methodType = (string)GetDictionaryValue(poLocals, "MethodType") ?? defaultType;
			var methodName = (string)GetDictionaryValue(poLocals, "MethodName");
			// Only the first Server entry is used; a missing one stops shredding, since the Server
			// member below needs it as its root.
			PoObject poField_Server = GetDictionaryEntries(poLocals, "Server").FirstOrDefault();
			if (String.IsNullOrEmpty(name)
				|| String.IsNullOrEmpty(methodType)
				|| poField_Server == null)
				return;

			// Children are read now, outside the deferred callback, so the callback works on the
			// children as they stand at this point.
			IEnumerable<PoShredInformation> piChildren = information.GetChildren();

			// The body runs later through CompletesWith, so FindItem below sees the context at
			// completion time rather than now.
			information.CompletesWith(si =>
			{
				var ct = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
				ct.DisplayName = "SmartObject Wizard";
				ct.ForceUpdate();
				string childns = ct.CreateNamespace();

				// ctFNS is the SmartObject instance namespace for this name; FNS adds a Properties
				// atom and is what input and return properties are referenced under.
				FormalNamespace ctFNS = new FormalNamespace(SmartObjectInstanceNs, name);

				var mtr = new TypeRef(name, SmartObjectInstanceNs.ToString(), new TypeRef("SmartObject", "urn:SourceCode/SmartObjects"));

				//Under certain circumstances (the kind that presumably ONLY have a GUID, but not a Folder/Name)
				//We'd rather Re-Find the guid in the context, and see if it gives us a complextype pointer
				//as an exaples, in an event handler, the default SmartObjectName will not yield the item
				//but the GUID will. 
				if (si.PoShredContext.FindItem(mtr) == null && guid.HasValue)
				{
					// Add guid reference
					ValueRef valRef = new ValueRef(guid.Value);
					// The wildcard type name "*" lets the GUID property lookup match any
					// SmartObject, so a field stored only by Guid can still find its target.
					PropertyRef propRef = new PropertyRef((RefBase)new TypeRef("*", "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects")),"GUID", new TypeRef(DataType.Guid), valRef);
					propRef = si.PoShredContext.FindItem(propRef);

					if (propRef != null && propRef.Target is TypeRef targetMTR)
					{
						//notice we're swapping these refrences 
						mtr = targetMTR;
						// name, ctFNS and FNS follow the resolved type, so property references
						// use the namespace of the resolved name.
						name = mtr.Name;
						//and redo the FNS 
						ctFNS = new FormalNamespace(SmartObjectInstanceNs, name);
					}
					//Otherwise, we leave the original mtr so the system will "find the target" 
					//The "next time we compile the shape".
				}
				FormalNamespace FNS = new FormalNamespace(ctFNS, new FormalNamespaceAtom("Properties"));

				// Add reference to method
				if (!string.IsNullOrEmpty(methodName))
				{
					FormalNamespace methodsNs = new FormalNamespace(ctFNS, "Methods");
					// The return type lives under Methods/methodName/ReturnType; for method "Load"
					// of SmartObject "X" it sits under X's namespace plus Methods.Load plus
					// ReturnType.
					FormalNamespace returnTypeFNS = new FormalNamespace(new FormalNamespace(ctFNS, new FormalNamespaceAtom("Methods", methodName)), "ReturnType");
					var returnType = new TypeRef(methodType, returnTypeFNS.ToString());
					var mtrr = new MethodRef(mtr, methodName, methodsNs.ToString(), returnType);
					ct.References.Add(mtrr);
				}
				else
				{
					// With no method name the field refers to the SmartObject type itself instead
					// of a method on it.
					ct.References.Add(mtr);
				}
				ComplexType attrs = new ComplexType("Server", childns, new TypeRef("K2Field", "urn:SourceCode/Workflow"));
				ct.Members.Add(attrs);
				foreach (var piChild in piChildren)
				{
					// A child goes to Server only if it lies under the Server entry; children
					// under Inputs or Returns are picked up by AssignChildren instead.
					if (piChild.PoObject.IsUnder(poField_Server))
						piChild.AddTo(attrs);
				}

				// inputs - for .XML the "parts" for ValueTypePart are actually attached to the parent entry instead of the "value" property
				var poField_Inputs = poProperties.Property("Inputs");
				if (poField_Inputs != null)
				{
					ComplexType inputs = new ComplexType("Inputs", childns, new TypeRef("Inputs", "urn:SourceCode/Workflow", new TypeRef("K2Field", "urn:SourceCode/Workflow")));
					ct.Members.Add(inputs);
					AssignChildren(piChildren, poField_Inputs, inputs);
					AddPropertiesToReferences(poField_Inputs, mtr, ct, FNS);
				}

				// outputs
				var poField_Outputs = poProperties.Property("Returns");
				if (poField_Outputs != null)
				{
					ComplexType outputs = new ComplexType("Returns", childns, new TypeRef("Returns", "urn:SourceCode/Workflow", new TypeRef("K2Field", "urn:SourceCode/Workflow")));
					ct.Members.Add(outputs);
					AssignChildren(piChildren, poField_Outputs, outputs);
					AddPropertiesToReferences(poField_Outputs, mtr, ct, FNS);
				}

				return ct;
			});
		}

		/// <summary>Removes properties like .Content, .Link, .XML expressions for Rich Text, Boolean and HyperLink Flags</summary>
		/// <param name="propName"></param>
		/// <returns></returns>
		private string RemoveComplexTypeProperties(string propName, out string suffix)
		{
			// When no known suffix matches, suffix stays empty and the name comes back unchanged.
			suffix = string.Empty;
			// .XML
			if (propName.EndsWith(".XML"))
			{
				// remove .XML
				propName = propName.Remove(propName.LastIndexOf(".XML"));
				// Only the first matching suffix in this order is stripped, so "A.Link.XML"
				// becomes "A.Link" with suffix ".XML".
				suffix = ".XML";
			}
			// FileName
			else if (propName.EndsWith(".FileName"))
			{
				// remove FileName
				propName = propName.Remove(propName.LastIndexOf(".FileName"));
				suffix = ".FileName";
			}
			// Content
			else if (propName.EndsWith(".Content"))
			{
				// remove Content
				propName = propName.Remove(propName.LastIndexOf(".Content"));
				suffix = ".Content";
			}
			// Display
			else if (propName.EndsWith(".Display"))
			{
				// remove .Display
				propName = propName.Remove(propName.LastIndexOf(".Display"));
				suffix = ".Display";
			}
			// Link
			else if (propName.EndsWith(".Link"))
			{
				// remove .Link
				propName = propName.Remove(propName.LastIndexOf(".Link"));
				suffix = ".Link";
			}
			return propName;
		}

		private void AssignChildren(IEnumerable<PoShredInformation> children, PoObject dictionary, ComplexType target)
		{
			// Entry containers share the namespace of the Inputs or Returns type they are added
			// to.
			string namespc = target.CreateNamespace();
			var entries = dictionary.Properties("PersistableObjectDictionaryEntry");
			foreach (var entry in entries)
			{
				// A container is created lazily, so a dictionary entry with no children adds no
				// member.
				var container = (ComplexType)null;
				foreach (var child in children)
				{
					if (child.PoObject.IsUnder(entry))
					{
						if (container == null)
						{
							// The container is named after the entry's Key, giving one member per
							// key with its children.
							container = new ComplexType((string)entry.PropertyValue("Key"), namespc, new TypeRef("PersistableObjectDictionaryEntry", "urn:SourceCode/Workflow", new TypeRef("K2Field", "urn:SourceCode/Workflow")));
							target.Members.Add(container);
						}
						child.AddTo(container);			
					}
				}
			}
		}


		/// <summary>
		/// Adds to the field part a reference to each SmartObject property that an entry of its inputs
		/// or returns names, without the suffix of a property expression, so that a rename of the
		/// property reaches the entry (see <see cref="AlterSmoProperties"/>).
		/// </summary>
		private void AddPropertiesToReferences(PoObject dictionary, TypeRef smartObject, ComplexType target, FormalNamespace propertiesNamespace)
		{
			foreach (var entry in dictionary.Properties("PersistableObjectDictionaryEntry"))
			{
				var propName = (string)entry.Properties("Value").Properties("Name").Values().FirstOrDefault();
				if (string.IsNullOrEmpty(propName))
					continue;

				string suffix;
				propName = RemoveComplexTypeProperties(propName, out suffix);
				if (!target.References.OfType<PropertyRef>().Any(x => x.Name == propName))
					target.References.Add(new PropertyRef(smartObject, propName, propertiesNamespace.ToString(), new TypeRef(DataType.Object)));
			}
		}

		internal void AlterSmoProperties(IEnumerable<PoObject> poObjects, PropertyChangeInstruction prChange)
		{
			// inputs - for .XML the "parts" for ValueTypePart are actually attached to the parent entry instead of the "value" property
			foreach (var poInput in poObjects)
			{
				var poInputValue = poInput.Properties("Value").Properties("Name").FirstOrDefault();
				if (poInputValue != null)
				{
					var propInputValue = (string)poInputValue.Values().FirstOrDefault();
					string suffix;
					// Matching is done on the bare property name, so "Old.XML" matches a rename of
					// "Old" and is stored as "New.XML", keeping the suffix.
					var propInputValueTrimmed = RemoveComplexTypeProperties(propInputValue, out suffix);
					// A change with no old value never matches, so nothing is rewritten.
					if (prChange.OldValue != null && propInputValueTrimmed == prChange.OldValue.ToString())
					{
						// update value
						poInputValue.Clear();
						poInputValue.Append(prChange.NewValue + suffix);
					}
				}
			}
		}

		/// <inheritdoc />
		public override void Alter(PoAlterInformation alterInfo)
		{
			PoAlterContext context = alterInfo.AlterContext;
			// The parent complex type is needed only for a forced reload, to find the SmartObject
			// through its method reference.
			ComplexType oldCt = alterInfo.ChangedItem.GetParentOfType<ComplexType>();
			TypeRef smoTypeRef = alterInfo.ChangedItem as TypeRef;
			if (smoTypeRef == null)
			{
				// Handle externally triggered Biz Rule SmartObject name changes
				Property prop = alterInfo.ChangedItem as Property;
				if (prop == null)
				{
					if (alterInfo.ChangedItem is PropertyRef)
					{
						PropertyChangeInstruction prChange = alterInfo.Change as PropertyChangeInstruction;
						if (prChange != null)
						{
							// update fieldpart inputs if it was a parameter rename
							var poInputs = alterInfo.Replacement.Properties("Properties").Properties("Inputs").Properties("PersistableObjectDictionaryEntry");
							AlterSmoProperties(poInputs, prChange);

							// update fieldpart returns if it was a parameter rename, unlikely but add anyway
							var poReturns = alterInfo.Replacement.Properties("Properties").Properties("Returns").Properties("PersistableObjectDictionaryEntry");
							AlterSmoProperties(poReturns, prChange);
						}

					}
				}
				else if (prop.IsForcedUpdate())
				{
					// Handle explicity use of "Reload latest version from server" 
					smoTypeRef = oldCt.References.OfType<MethodRef>().Select(x => x.Target).OfType<TypeRef>().FirstOrDefault();
				}
			}

			// Only SmartObject types rewrite the stored Name, Guid and DisplayName; any other
			// change goes straight to the base handler.
			if (smoTypeRef != null && smoTypeRef.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
			{
				PoObject properties = alterInfo.Replacement.Properties("Properties").Properties("Locals").FirstOrDefault();
				if (properties != null)
				{
					ComplexType smoCt = context.GetComplexType(GetItemOptions.Create(smoTypeRef));
					if (smoCt != null)
					{
						string smoNamespace = smoCt.CreateNamespace();
						Property propGuid = smoCt.GetMember<Property>("Guid", smoNamespace);
						if (propGuid != null)
						{
							// The stored values are rewritten only when the loaded SmartObject
							// yields a Guid value.
							if (propGuid.Value.GetValueTypeFromReference<Guid>() is Guid g)
							{
								PoObject dictNameValue = properties
									.PersistableObjectDictionaryEntry("Name")
										.Properties("Value")
											.Properties("Parts")
												.Properties("ValueTypePart")
													.Properties("Value").FirstOrDefault();
								PoObject dictGuidValue = properties
									.PersistableObjectDictionaryEntry("Guid")
										.Properties("Value")
											.Properties("Parts")
												.Properties("ValueTypePart")
													.Properties("Value").FirstOrDefault();
								PoObject dictDisplayValue = properties
									.PersistableObjectDictionaryEntry("DisplayName")
										.Properties("Value")
											.Properties("Parts")
												.Properties("ValueTypePart")
													.Properties("Value").FirstOrDefault();
								// The Name entry is assumed present; Guid and DisplayName are
								// checked since they may be absent from the stored field.
								dictNameValue.Clear();
								dictNameValue.Append(new PoValue(smoTypeRef.Name));
								if (dictGuidValue != null)
								{
									dictGuidValue.Clear();
									// "D" format writes the Guid as 32 hex digits with hyphens and no
									// braces.
									dictGuidValue.Append(new PoValue(g.ToString("D")));
								}
								if (dictDisplayValue != null)
								{
									dictDisplayValue.Clear();
									dictDisplayValue.Append(new PoValue(smoCt.DisplayName));
								}
							}
						}
					}
				}
			}

			base.Alter(alterInfo);
		}

		/// <inheritdoc />
		protected override TypeRef CreateBaseType()
		{
			return new TypeRef("SmartObjectFieldPart", "urn:SourceCode/Workflow", base.CreateBaseType());
		}

		#region Private Helper Methods

		private static IEnumerable<PoObject> GetDictionaryEntries(PoObject obj, string name)
		{
			// Key match is exact and case-sensitive; every entry with that key is returned.
			return obj.Properties("PersistableObjectDictionaryEntry").Where(x => (string)x.PropertyValue("Key") == name);
		}

		private static IEnumerable<PoObject> GetDictionaryEntryValues(PoObject obj, string name)
		{
			return GetDictionaryEntries(obj, name).Properties("Value").Properties("Value").Properties("Parts");
		}

		private static PoValue GetDictionaryValue(PoObject obj, string name)
		{
			return GetDictionaryEntryValues(obj, name).Properties("ValueTypePart").Properties("Value").Values().FirstOrDefault();
		}

		//read connection string
		private string GetSessionConnnectionString()
		{
			// A non-empty testConnectionString bypasses the server session lookup.
			if (string.IsNullOrEmpty(testConnectionString))
			{
				return _serverMarshaling.GetSecurityManagerContext().GetSessionConnectionString(_serverMarshaling.GetSessionManagerContext().CurrentSessionCookie);
			}
			return testConnectionString;
		}
		#endregion
	}
}
