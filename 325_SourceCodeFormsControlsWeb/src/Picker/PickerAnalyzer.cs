/*
 * Turns the picker's FilterProperty value into analyzable content and references.
 * AnalyzePropertyValue parses the XML stored in the property into a
 * SmartObjectPropertyReferenceCollection and attaches it as the item content. It then ensures a
 * reference for each entry. In annotate mode, each entry is also linked to the control's
 * ASSOCIATIONSO property reference, with accessors that read, rename or clear the entry's Name.
 * SetItemContent writes that same collection type back to the property as XML. Annotate copies a
 * reference's status and error message onto the matching entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Utilities.Design;

namespace SourceCode.Forms.Controls.Web.Picker
{
	///<summary>
	///System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1506:FilesShouldNotHaveExcessiveClassCoupling")
	///</summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:FilesShouldNotHaveExcessiveClassCoupling")]
	public class PickerAnalyzer : ControlAnalyzer, IAnalyzer
	{
		internal const string FILTER_PROPERTY_NAME = "FilterProperty";
		internal const string NAMESPACE            = "SourceCode.Forms.Controls.Web.Picker";

		public override void AnalyzePropertyValue(Property property, Reference propertyReference, Item propertyItem, Reference parentReference, Item parentItem)
		{
			base.AnalyzePropertyValue(property, propertyReference, propertyItem, parentReference, parentItem);

			// The name match ignores case, so a property named "filterproperty" is handled here as
			// well.
			if (String.Equals(property.Name, FILTER_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
			{
				if (!String.IsNullOrEmpty(property.Value))
				{
					//Parent CONTROL reference
					var parent = property.Parent as Control;
					// Only properties owned by a Control are analyzed further; for any other
					// parent, only the base analysis above has run.
					if (parent == null)
					{
						return;
					}

					var baseObjects = new SmartObjectPropertyReferenceCollection();
					baseObjects.FromXml(property.Value);

					// The parsed collection becomes the item content, so the entries that the
					// accessors below change are the same objects that SetItemContent later
					// serializes.
					propertyItem.Content = new ItemContent(PickerReferenceType.FilterProperty, baseObjects);

					foreach (var baseObject in baseObjects)
					{
						Item propertyItemProperty;
						Reference criterionStructurePropertyReferenceProperty;
						//base obj ref
						EnsureCurrentItemAndReference(baseObject, ReferenceType.ObjectProperty, Guid.Empty, baseObject.Name, null, propertyItem, propertyReference, out propertyItemProperty, out criterionStructurePropertyReferenceProperty);

						// References to the association SmartObject are made only while
						// annotating; in other modes only the per-entry item and reference above
						// exist.
						if (Mode == VisitorMode.Annotate)
						{
							var soPropRef = parent.Properties.Get("ASSOCIATIONSO");
							//prop-association-object
							Reference ctlPropertyAssociationObject = EnsureParentReference(soPropRef, ReferenceType.Object, parentReference, parentItem, SFReferenceAs.PropertyAssociationObject);

							Reference criterionStructurePropertyReference;
							//base obj ref
							ReferenceItem referenceItem = EnsureReference(out criterionStructurePropertyReference, PickerReferenceAs.FilterProperty,
							                                              ctlPropertyAssociationObject, propertyItemProperty,
							                                              ReferenceType.ObjectProperty, Guid.Empty, baseObject.Name, baseObject.DisplayName);

							SmartObjectPropertyReference accessorItem = baseObject;
							// The lambdas capture this entry rather than the loop variable, so
							// renaming, rebinding or unbinding edits the Name of this entry inside
							// the content collection.
							referenceItem.NameReference = new Accessor<string>(() => accessorItem.Name, value => { accessorItem.Name = value; });
							referenceItem.Rebind        = to => { accessorItem.Name = to.Name; };
							referenceItem.Unbind        = () => { accessorItem.Name = null; };

						}
					}
				}
			}
		}

		public override void SetItemContent(Property property, ItemContent itemContent)
		{
			if (String.Equals(property.Name, FILTER_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
			{
				// When the content is not a SmartObjectPropertyReferenceCollection, the property
				// value is left as it is and the base implementation is not called.
				var baseObjects = itemContent.Content as SmartObjectPropertyReferenceCollection;
				if (baseObjects != null)
				{
					property.Value = baseObjects.ToXml();
				}
			}
			else
			{
				base.SetItemContent(property, itemContent);
			}
		}

		/// <summary>
		/// Lists the entry and collection types that this analyzer annotates through Annotate.
		/// </summary>
		IEnumerable<Type> IAnalyzer.GetSupportedTypes()
		{
			return new[] { typeof(SmartObjectPropertyReferenceCollection), typeof(SmartObjectPropertyReference) };
		}

		public void Annotate(Reference reference, ReferenceItem item)
		{
			object target = item.Item.Target;

			//base properties
			var baseObject = target as SmartObjectPropertyReference;
			if (baseObject != null)
			{
				string message = BuildReferenceErrorMessage(item.ReferenceAs, reference);
				// The reference status is stored as its ToString text, next to the message built
				// for this reference role.
				baseObject.ValidationStatus = reference.ReferenceStatus.ToString();
				baseObject.ValidationMessages = message;
			}
		}
	}
}
