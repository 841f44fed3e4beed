/*
 * Finds the references a smart wizard's XML definition makes, by reading its page controls, events
 * and SmartObject mappings and matching them with entries in the wizard's persisted "myfields" and
 * "gridfields" dictionaries. Each discovered reference becomes an item whose UniqueName is built
 * from a prefix plus indexes and names, with up to four associations recording the resolved value
 * and the XML or dictionary source it came from. DiscoverControls handles controls that return a
 * reference, and DiscoverSmartObjectMappings handles mappings reached from used events. Both are
 * lazy iterators, so no XML or dictionary lookup runs until the caller enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;

namespace SourceCode.Runtime.Services.SmartWizards
{
	public class SmartWizardReferredItem
	{
		public string UniqueName
		{
			get;
			private set;
		}

		public RefBase Reference
		{
			get;
			set;
		}

		public SmartWizardReferredAssociation Primary
		{
			get;
			private set;
		}

		public SmartWizardReferredAssociation Secondary
		{
			get;
			private set;
		}

		public SmartWizardReferredAssociation Tertiary
		{
			get;
			private set;
		}

		public SmartWizardReferredAssociation Field
		{
			get;
			private set;
		}

		/// <summary>
		/// Items can be created only by the discovery methods below, and each of them sets Primary
		/// in its object initializer. Secondary, Tertiary and Field start as empty associations so
		/// they are non-null on items that don't set them.
		/// </summary>
		private SmartWizardReferredItem()
		{
			this.Secondary = new SmartWizardReferredAssociation();
			this.Tertiary = new SmartWizardReferredAssociation();
			this.Field = new SmartWizardReferredAssociation();
		}

		/// <summary>
		/// Yields one "CD_" item per body control whose ResultType is present and not "None" and
		/// whose MyFields entry holds a non-blank value.
		/// </summary>
		public static IEnumerable<SmartWizardReferredItem> DiscoverControls(PoObject smartWizard, XContainer smartWizardXml)
		{
			// Retrieve the MyFields entries
			var myfields = smartWizard.Property("myfields");
			foreach (var controlXml in smartWizardXml.Elements("WizardPages").Elements("WizardPage").Elements("Body").Elements())
			{
				var resultType = (string)controlXml.Attribute("ResultType");
				// Reads .Value directly, so each body control is expected to carry a Name
				// attribute.
				var controlName = controlXml.Attribute("Name").Value;

				// No ResultType or None result type
				if (resultType == null || resultType == "None")
				{
					// Control doesn't return a reference, skip it
					continue;
				}

				// Find the control item in MyFields
				var controlItem = LocateMyFieldsDictionaryEntry(myfields, controlName);
				// An unrecognised ResultType such as "Text" falls back to Unknown, and the control
				// is still yielded if its value is non-blank.
				var controlReferenceNature = ReturnTypeToNature(resultType, SmartWizardReferredAssociationNature.Unknown);

				if (controlItem != null)
				{
					// Return the itemreference item
					var referenceValue = controlItem.Properties("Value").Properties("Parts").Properties("ValueTypePart").Properties("Value").FirstOrDefault();
					var referenceString = (string) referenceValue;
					if (referenceValue != null && !String.IsNullOrWhiteSpace(referenceString))
					{
						yield return new SmartWizardReferredItem
						{
							UniqueName = "CD_" + controlName,
							Primary = new SmartWizardReferredAssociation(controlReferenceNature, controlItem, referenceString)
						};
					}
				}
			}
		}

		/// <summary>
		/// Walks every SmartObject mapping targeted by an event that a control or runtime step
		/// actually raises, and yields "FLD_" items for grid field mappings and "SM_" items for
		/// SmartObject or service-instance method references.
		/// </summary>
		public static IEnumerable<SmartWizardReferredItem> DiscoverSmartObjectMappings(PoObject smartWizard, XContainer smartWizardXml, XDocument itemReferencesXml = null)
		{
			// Retrieve the MyFields entries
			var myfields = smartWizard.Property("myfields");
			var gridfields = smartWizard.Property("gridfields");

			// iterate every event in the wizard, targetting the destination smart object mapping type
			var usedEvents = new HashSet<string>(
				(from x in smartWizardXml.Elements("WizardPages").Elements("WizardPage").Elements("Body").Elements().SelectMany(GetControlEvents)
				 where !String.IsNullOrEmpty(x)
				 from x2 in x.Split(',')
				 select x2),
				 StringComparer.Ordinal);
			// Also include the events which don't require an input control to trigger
			usedEvents.UnionWith(new HashSet<string>(
				from x in smartWizardXml.Elements("Runtime").Elements("RuntimeSteps").Elements("Step").Attributes("Event")
				select (string)x,
				StringComparer.Ordinal));

			// If several used events target the same mapping name, that mapping is processed once
			// per event.
			foreach (var mappingName in
				from x in smartWizardXml.Elements("Events").Elements("Event").Where(x => usedEvents.Contains((string)x.Attribute("Name"))).Attributes("Target").Select(x => (string)x)
				where !String.IsNullOrEmpty(x)
				select x)
			{
				// Only the first mapping with a matching Name is used, and targets with no
				// matching mapping are skipped.
				var mappingXml = smartWizardXml.Element("SmartObjectMappings").Elements("SmartObjectMapping").FirstOrDefault(x => (string)x.Attribute("Name") == mappingName);
				if (mappingXml == null)
				{
					continue;
				}

				var smartObjectNameAttribute = mappingXml.Attribute("SmartObject");
				var smartObjectName = (string)smartObjectNameAttribute;

				var smartMethodNameAttribute = mappingXml.Elements("Method").Attributes("Name").FirstOrDefault();
				var smartMethodName = (string)smartMethodNameAttribute;

				var smartMethodTypeAttribute = mappingXml.Elements("Method").Attributes("Type").FirstOrDefault();
				var smartMethodTypeText = (string)smartMethodTypeAttribute;
				var inputControlName = (string)mappingXml.Elements("Method").Elements("Properties").Attributes("InputControl").FirstOrDefault();

				// The case-insensitive lookup also normalises the type text, so "Read" becomes
				// "read". Mappings with a missing or unlisted method type produce nothing.
				if (String.IsNullOrEmpty(smartMethodTypeText) || !_supportedMethodTypes.TryGetValue(smartMethodTypeText, out smartMethodTypeText))
				{
					continue;
				}

				// Iterate every input control
				foreach (var smartObjectControl in SmartWizardToken.Tokenize(smartObjectName).Where(x => x.IsPlaceholder))
				{
					var controlSmartObjectName = smartObjectControl.Value;

					// Skip when no control of the wizard returns a SmartObject
					if (!smartWizardXml.Elements("WizardPages").Elements("WizardPage").Elements("Body").Elements().Attributes("ResultType").Where(x => (string)x == "SmartObject" || (string)x == "SmartObjectName").Any())
					{
						continue;
					}

					// When the placeholder matches a MyFields entry, the name is replaced by the
					// stored value unless a K2ReferenceList element carries that name. In that
					// case the control name is kept, and nested resolution happens in the field
					// loop below.
					var processSmartObjectReferenceItem = LocateMyFieldsDictionaryEntry(myfields, controlSmartObjectName);
					if (processSmartObjectReferenceItem != null)
					{
						if (!smartWizardXml.Descendants().Any(x => x.Name.LocalName == "K2ReferenceList" && (string)x.Attribute("Name") == controlSmartObjectName))
						{
							// Discover the actual SmartObject stored in this control
							controlSmartObjectName = (string)processSmartObjectReferenceItem.Properties("Value").Properties("Parts").Properties("ValueTypePart").Properties("Value").FirstOrDefault();
						}
						if (String.IsNullOrEmpty(controlSmartObjectName))
						{
							continue;
						}
					}
					else if (smartObjectControl.Index != -1)
					{
						continue;
					}

					if (!String.IsNullOrEmpty(inputControlName))
					{
						// Iterate any possible SmartObject->Field mappings
						foreach (var field in SmartWizardToken.Tokenize(inputControlName).Where(x => x.IsPlaceholder))
						{
							var actualSmartObjectName = controlSmartObjectName;

							// Discover any nested smart object attached in the project
							if (processSmartObjectReferenceItem != null && smartWizardXml.Descendants().Any(x => x.Name.LocalName == "K2ReferenceList" && (string)x.Attribute("Name") == controlSmartObjectName))
							{
								// This dereference depends on the MyFields entry found above,
								// which the condition requires to exist.
								actualSmartObjectName = (string) processSmartObjectReferenceItem.Properties("Value").Properties("Parts").Properties("ValueTypePart").Properties("Value").FirstOrDefault();
								if (itemReferencesXml != null)
								{
									var itemReferenceXml = itemReferencesXml.Root.Elements("itemReference").FirstOrDefault(x => (string) x.Attribute("name") == actualSmartObjectName);
									if (itemReferenceXml != null)
									{
										actualSmartObjectName = (string) itemReferenceXml.Elements("settings").Elements("method").Elements("objectName").FirstOrDefault();
									}
								}
							}

							// Check for grid field mappings
							var gridMappings = LocateGridFieldsDictionaryEntry(gridfields, field.Value);
							if (gridMappings != null && gridMappings.Any())
							{
								// Strips the prefix and underscore from each key. For field
								// "Grid1", the key "Grid1_Title" gives skipCharacters 6 and field
								// name "Title".
								var skipCharacters = field.Value.Length + 1;

								var fieldIndex = 0;
								// fieldIndex numbers the matches in dictionary order. For example,
								// token indexes 0 and 1, second match and mapping "M" give
								// "FLD_0_1_1_M".
								foreach (var gridMapping in LocateGridFieldsDictionaryEntry(gridfields, field.Value))
								{
									var innerSmartObjectFieldName = ((string)gridMapping.Property("Key")).Remove(0, skipCharacters);
									yield return new SmartWizardReferredItem
									{
										UniqueName = "FLD_" + XmlConvert.ToString(smartObjectControl.Index) + "_" + XmlConvert.ToString(field.Index) + "_" + XmlConvert.ToString(fieldIndex) + "_" + mappingName,
										Primary = new SmartWizardReferredAssociation(SmartWizardReferredAssociationNature.SmartObjectName, processSmartObjectReferenceItem, smartObjectNameAttribute, actualSmartObjectName),
										Field = new SmartWizardReferredAssociation(SmartWizardReferredAssociationNature.SmartObjectFieldName, gridMapping, innerSmartObjectFieldName)
									};

									fieldIndex++;
								}
							}
						}
					}

					// Iterate any possible SmartObject->Method mappings
					foreach (var method in SmartWizardToken.Tokenize(smartMethodName).Where(x => x.IsPlaceholder))
					{
						// The method placeholder is resolved the same way as the SmartObject
						// placeholder: through MyFields, unless it names a K2ReferenceList
						// element.
						var smartMethodIsGuidOrEntry = method.Value;

						var processSmartMethodNameItem = LocateMyFieldsDictionaryEntry(myfields, smartMethodIsGuidOrEntry);
						if (processSmartMethodNameItem != null)
						{
							if (!smartWizardXml.Descendants().Any(x => x.Name.LocalName == "K2ReferenceList" && (string)x.Attribute("Name") == smartMethodIsGuidOrEntry))
							{
								// Discover the actual SmartObject Method in MyFields
								smartMethodIsGuidOrEntry = (string) processSmartMethodNameItem.Properties("Value").Properties("Parts").Properties("ValueTypePart").Properties("Value").FirstOrDefault();
							}
							if (String.IsNullOrEmpty(smartMethodIsGuidOrEntry))
							{
								continue;
							}
						}
						else
						{
							// Not from MyFields, skip it
							if (method.Index != -1)
							{
								continue;
							}
						}

						// The nature comes from the ResultType of the control named by the
						// original placeholder text, not the resolved name. It defaults to
						// SmartObjectName when no such control exists.
						var itemType = SmartWizardReferredAssociationNature.SmartObjectName;
						var itemXml = smartWizardXml.Elements("WizardPages").Elements("WizardPage").Elements("Body")
										  .Elements()
										  .FirstOrDefault(x => (string)x.Attribute("Name") == smartObjectControl.Value);

						if (itemXml != null)
						{
							// Pickup the method type
							itemType = ReturnTypeToNature((string) itemXml.Attribute("ResultType"), itemType);
						}

						// Handle the actual generation of the SmartObject methods
						if (itemType == SmartWizardReferredAssociationNature.SmartObjectName ||
							itemType == SmartWizardReferredAssociationNature.SmartObjectGuid)
						{
							yield return new SmartWizardReferredItem
							{
								UniqueName = "SM_" + XmlConvert.ToString(smartObjectControl.Index) + "_" + XmlConvert.ToString(method.Index) + "_" + mappingName,
								Primary = new SmartWizardReferredAssociation(itemType, processSmartObjectReferenceItem, smartObjectNameAttribute, controlSmartObjectName),
								Secondary = new SmartWizardReferredAssociation(SmartWizardReferredAssociationNature.SmartObjectMethodName, processSmartMethodNameItem, smartMethodNameAttribute, smartMethodIsGuidOrEntry),
								Tertiary = new SmartWizardReferredAssociation(SmartWizardReferredAssociationNature.SmartObjectMethodType, null, smartMethodTypeAttribute, smartMethodTypeText)
							};
						}
						else if (itemType == SmartWizardReferredAssociationNature.ServiceInstanceGuid ||
								 itemType == SmartWizardReferredAssociationNature.ServiceInstanceName)
						{
							yield return new SmartWizardReferredItem
							{
								UniqueName = "SM_" + XmlConvert.ToString(smartObjectControl.Index) + "_" + XmlConvert.ToString(method.Index) + "_" + mappingName,
								Primary = new SmartWizardReferredAssociation(itemType, processSmartObjectReferenceItem, smartObjectNameAttribute, controlSmartObjectName),
							};
						}
					}
				}
			}
		}

		/// <summary>
		/// An empty or missing result type always gives Unknown regardless of the fallback, and an
		/// unlisted non-empty type returns the fallback unchanged.
		/// </summary>
		private static SmartWizardReferredAssociationNature ReturnTypeToNature(string resultType, SmartWizardReferredAssociationNature nature)
		{
			if (String.IsNullOrEmpty(resultType))
			{
				return SmartWizardReferredAssociationNature.Unknown;
			}

			switch (resultType)
			{
				case "ServiceInstance": nature = SmartWizardReferredAssociationNature.ServiceInstanceGuid; break;
				case "ServiceInstanceName": nature = SmartWizardReferredAssociationNature.ServiceInstanceName; break;
				case "SmartObject": nature = SmartWizardReferredAssociationNature.SmartObjectGuid; break;
				case "SmartObjectName": nature = SmartWizardReferredAssociationNature.SmartObjectName; break;
			}

			return nature;
		}

		/// <summary>
		/// Matches on an exact Key. SingleOrDefault returns null when nothing matches and throws if
		/// two entries share the key.
		/// </summary>
		private static PoObject LocateMyFieldsDictionaryEntry(PoObject parent, string name)
		{
			if (parent == null || name == null)
			{
				return null;
			}
			return parent.Properties("PersistableObjectDictionaryEntry").SingleOrDefault(tmp => (string)tmp.Property("Key") == name);
		}

		/// <summary>
		/// Returns null for missing inputs. Otherwise it returns a lazy query of every entry whose
		/// Key starts with name plus "_", which is re-evaluated each time it is enumerated.
		/// </summary>
		private static IEnumerable<PoObject> LocateGridFieldsDictionaryEntry(PoObject parent, string name)
		{
			if (parent == null || name == null)
			{
				return null;
			}
			return parent.Properties("PersistableObjectDictionaryEntry").Where(tmp => ((string)tmp.Property("Key")).StartsWith(name + "_"));
		}

		/// <summary>
		/// Yields the raw event attributes a control type can raise, including nulls for absent
		/// attributes, which the caller filters out. Unlisted element names yield nothing.
		/// </summary>
		private static IEnumerable<string> GetControlEvents(XElement element)
		{
			switch (element.Name.LocalName)
			{
				case "Button":
					yield return (string)element.Attribute("Load");
					yield return (string)element.Attribute("LostFocus");
					yield return (string)element.Attribute("Click");
					break;
				// Checkbox controls expose only Load and Click.
				case "Checkbox":
					yield return (string)element.Attribute("Load");
					yield return (string)element.Attribute("Click");
					break;
				case "ComboBox":
					yield return (string)element.Attribute("Load");
					yield return (string)element.Attribute("LostFocus");
					yield return (string)element.Attribute("Click");
					break;
				case "Image":
					yield return (string)element.Attribute("Load");
					yield return (string)element.Attribute("LostFocus");
					yield return (string)element.Attribute("Click");
					break;
				case "K2ComboBox":
					yield return (string)element.Attribute("Load");
					yield return (string)element.Attribute("LostFocus");
					yield return (string)element.Attribute("Click");
					break;
				// Grid controls expose only Load and LostFocus.
				case "K2FilterGrid":
					yield return (string)element.Attribute("Load");
					yield return (string)element.Attribute("LostFocus");
					break;
				case "K2InputMappingGrid":
					yield return (string)element.Attribute("Load");
					yield return (string)element.Attribute("LostFocus");
					break;
				case "K2ReferenceList":
					yield return (string)element.Attribute("Load");
					yield return (string)element.Attribute("LostFocus");
					yield return (string)element.Attribute("Click");
					break;
				case "K2ReturnMappingGrid":
					yield return (string)element.Attribute("Load");
					yield return (string)element.Attribute("LostFocus");
					break;
				case "K2TextBox":
					yield return (string)element.Attribute("Load");
					yield return (string)element.Attribute("LostFocus");
					yield return (string)element.Attribute("Click");
					break;
				case "ListBox":
					yield return (string)element.Attribute("Load");
					yield return (string)element.Attribute("LostFocus");
					yield return (string)element.Attribute("Click");
					break;
				// BreadCrumb is the only control type that also raises Drilldown.
				case "BreadCrumb":
					yield return (string)element.Attribute("Load");
					yield return (string)element.Attribute("LostFocus");
					yield return (string)element.Attribute("Click");
					yield return (string)element.Attribute("Drilldown");
					break;
			}
		}

		/// <summary>
		/// Keys compare case-insensitively and map to their lower-case form, and any method type
		/// not listed here causes a mapping to be skipped.
		/// </summary>
		private static readonly Dictionary<string, string> _supportedMethodTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "create", "create" },
			{ "read", "read" },
			{ "update", "update" },
			{ "delete", "delete" },
			{ "list", "list" },
			{ "execute", "execute" }
		};
	}
}
