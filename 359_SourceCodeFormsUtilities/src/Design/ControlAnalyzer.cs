using System;
using SourceCode.Forms.Authoring;

namespace SourceCode.Forms.Utilities.Design
{
	using Property = SourceCode.Forms.Authoring.Property;
	using PropertyCollection = SourceCode.Forms.Authoring.PropertyCollection;

	/// <summary>
	/// Analyzes the properties of a control for the form and view resolver: every property becomes
	/// an item under the control, and the association properties become references to the
	/// SmartObject, its method and property. Control types with properties of their own derive from
	/// it and are handed out by an <see cref="IControlAnalyzerProvider"/>.
	/// </summary>
	public class ControlAnalyzer
	{
		private const string ASSOCIATION_OBJECT_PROPERTY_NAME = "AssociationSO";
		private const string ASSOCIATION_METHOD_PROPERTY_NAME = "AssociationMethod";
		private const string VALUE_PROPERTY_PROPERTY_NAME = "ValueProperty";

		private SmartFormsAnalyzerResolver _resolver;

		protected VisitorMode Mode
		{
			get { return _resolver.Mode; }
		}

		public virtual void Initialize(SmartFormsAnalyzerResolver resolver)
		{
			_resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
		}

		/// <summary>
		/// Makes an item (and while collecting references, a reference) for each property of the
		/// control, then analyzes its value.
		/// </summary>
		public void Analyze(Control instance, Reference controlReference, Item controlItem)
		{
			if (instance == null)
				throw new ArgumentNullException(nameof(instance));

			foreach (Property property in instance.Properties)
			{
				EnsureCurrentItemAndReference(property, ReferenceType.ControlProperty, Guid.Empty, property.Name, property.DisplayValue, controlItem, controlReference, out Item propertyItem, out Reference propertyReference);
				AnalyzePropertyValue(property, propertyReference, propertyItem, controlReference, controlItem);
			}
		}

		/// <summary>
		/// A mapping whose value is a path into a control of this type; a control type without
		/// paths of its own has nothing to add.
		/// </summary>
		public virtual void Analyze(Authoring.Eventing.Mapping instance, Reference reference, Item item)
		{
		}

		public virtual void AnalyzePropertyValue(Property property, Reference propertyReference, Item propertyItem, Reference parentReference, Item parentItem)
		{
			if (property == null || string.IsNullOrEmpty(property.Value) || Mode != VisitorMode.GetReferences)
				return;

			var control = property.FindContainerOfType<Control>();
			switch (property.Name)
			{
				case ASSOCIATION_OBJECT_PROPERTY_NAME:
					EnsurePropertyExternalReference(out _, property, null, ReferenceType.Object, SFReferenceAs.PropertyAssociationObject, propertyItem);
					break;
				case ASSOCIATION_METHOD_PROPERTY_NAME:
				case VALUE_PROPERTY_PROPERTY_NAME:
					var associationReference = EnsureParentReference(control?.Properties.Get(ASSOCIATION_OBJECT_PROPERTY_NAME), ReferenceType.Object, parentReference, parentItem, SFReferenceAs.PropertyAssociationObject);
					if (associationReference != null)
					{
						var type = property.Name == ASSOCIATION_METHOD_PROPERTY_NAME ? ReferenceType.ObjectMethod : ReferenceType.ObjectProperty;
						EnsurePropertyExternalReference(out _, property, associationReference, type, new SFReferenceAs("Property" + property.Name), propertyItem);
					}
					break;
			}
		}

		/// <summary>
		/// Writes content the analysis changed back into the property it was read from.
		/// </summary>
		public virtual void SetItemContent(Property property, ItemContent itemContent)
		{
			if (property != null && itemContent?.Content is string value)
				property.Value = value;
		}

		public virtual void FinalizeReferences(ReferenceCollection references)
		{
		}

		protected string BuildReferenceErrorMessage(ReferenceAsBase referenceAs, Reference reference)
		{
			return SmartFormsAnalyzerResolver.BuildReferenceErrorMessage(referenceAs, reference);
		}

		/// <summary>
		/// The reference to what the given property of the control names (the SmartObject of its
		/// association), under which the references to that thing's members are made.
		/// </summary>
		protected Reference EnsureParentReference(Property property, ReferenceTypeBase type, Reference parentReference, Item parentItem, ReferenceAsBase referenceAs)
		{
			if (property == null || string.IsNullOrEmpty(property.Value))
				return null;

			EnsurePropertyExternalReference(out Reference reference, property, null, type, referenceAs, parentItem);
			return reference;
		}

		protected ReferenceItem EnsurePropertyExternalReference(out Reference reference, Property property, Reference parentReference, ReferenceTypeBase referenceType, ReferenceAsBase referenceAs, Item propertyItem)
		{
			return _resolver.EnsurePropertyExternalReference(out reference, property, parentReference, referenceType, referenceAs, propertyItem);
		}

		protected void EnsureCurrentItemAndReference(object instance, ReferenceTypeBase type, Guid guid, string name, string displayName, Item parentItem, Reference parentReference, out Item item, out Reference reference)
		{
			EnsureCurrentItemAndReference(instance, type, null, guid, name, displayName, parentItem, parentReference, out item, out reference);
		}

		protected void EnsureCurrentItemAndReference(object instance, ReferenceTypeBase type, object subType, Guid guid, string name, string displayName, Item parentItem, Reference parentReference, out Item item, out Reference reference)
		{
			_resolver.EnsureCurrentItemAndReference(instance, null, type, subType, guid, name, displayName, parentItem, parentReference, out item, out reference);
		}

		protected ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Item item, ReferenceTypeBase type, Guid guid, string name, string displayName)
		{
			return EnsureReference(out reference, referenceAs, null, item, type, guid, name, displayName);
		}

		protected ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Reference parentReference, Item item, ReferenceTypeBase type, Guid guid, string name, string displayName)
		{
			return _resolver.EnsureReference(out reference, referenceAs, parentReference, item, SmartFormsAnalyzerResolver.GlobalRule.None, type, guid, name, displayName, null);
		}
	}
}
