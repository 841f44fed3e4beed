using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Utilities.Design;
namespace SourceCode.Forms.Controls.Web.ControlPack.DynamicChartAnalyzer
{
	// The control pack holds an Item of its own.
	using Item = SourceCode.Forms.Utilities.Design.Item;

	/// <summary>Analyzer for the Chart control</summary>
	public class DynamicChartAnalyzer : ControlAnalyzer, IAnalyzer
	{
		/// <summary> Control property for the category axis data source property.</summary>
		private const string DATASOURCE_CATEGORY_AXIS = "DatasourceCategoryAxis";

		/// <summary> Control property for the value axis data source property.</summary>
		private const string DATASOURCE_VALUE_AXIS = "DatasourceValueAxis";

		/// <summary> Control property for the series data source property.</summary>
		private const string DATASOURCE_SERIES = "DatasourceSeries";

		/// <summary> Control property for the association service object property.</summary>
		private const string ASSOCIATION_SO = "AssociationSO";

		/// <summary> The namespace of the DynamicChart.</summary>
		internal const string NAMESPACE = "SourceCode.Forms.Controls.Web.ControlPack.DynamicChart.Analysis";

		/// <summary>
		/// Analyzes the control property value for the details about control relations,
		/// if the property references some object than an annotation about a reference
		/// is created
		/// </summary>
		/// <param name="property">Control property.</param>
		/// <param name="propertyReference">Reference of a control property.</param>
		/// <param name="propertyItem">Item of a property reference.</param>
		/// <param name="parentReference">Reference of the control who is owner of the property.</param>
		/// <param name="parentItem">Item of the control reference.</param>
		public override void AnalyzePropertyValue(Property property, Reference propertyReference, Item propertyItem, Reference parentReference, Item parentItem)
		{
			// Base analysis runs first so the control's standard references exist before the
			// chart-specific data-source references are added.
			base.AnalyzePropertyValue(property, propertyReference ,propertyItem, parentReference, parentItem);

			// Only the three data-source properties produce extra references; every other property
			// is left to the base analysis alone.
			switch (property.Name)
			{
				case DATASOURCE_CATEGORY_AXIS:
					// An empty value means no field is bound to this axis, so no reference is made
					// and no association reference is created for it either.
					if (property.Value != string.Empty)
					{
						Reference reference;
						// The association object is read from the control that owns this property
						// item. If that owner is not a Control, this yields null and that null is
						// what gets passed on.
						var associatedObjectProperty = (propertyItem.Parent.Target as Control)?.Properties.Get(ASSOCIATION_SO);
						// The association object reference is ensured before the field reference,
						// because the field reference is created as a child of it.
						Reference associationReference = EnsureParentReference(associatedObjectProperty, ReferenceType.Object, parentReference, parentItem, SFReferenceAs.PropertyAssociationObject);
						// The field is recorded as a property of the associated object, tagged as
						// the category axis so that it can be told apart from the value axis and
						// series bindings.
						EnsurePropertyExternalReference(out reference, property, associationReference, ReferenceType.ObjectProperty, DynamicChartReferenceDeclaration.RefAs.DynamicChartDataSourceCategoryAxis, propertyItem);
					}
					break;
				case DATASOURCE_VALUE_AXIS:
					// The same rule applies as for the category axis: an empty value adds no
					// reference.
					if (property.Value != string.Empty)
					{
						Reference reference;
						var associatedObjectProperty = (propertyItem.Parent.Target as Control)?.Properties.Get(ASSOCIATION_SO);
						Reference associationReference = EnsureParentReference(associatedObjectProperty, ReferenceType.Object, parentReference, parentItem, SFReferenceAs.PropertyAssociationObject);
						// This is the same pattern as the category axis, differing only in the
						// value axis tag.
						EnsurePropertyExternalReference(out reference, property, associationReference, ReferenceType.ObjectProperty, DynamicChartReferenceDeclaration.RefAs.DynamicChartDataSourceValueAxis, propertyItem);
					}
					break;
				case DATASOURCE_SERIES:
					// The same rule applies as for the category axis: an empty value adds no
					// reference.
					if (property.Value != string.Empty)
					{
						Reference reference;
						var associatedObjectProperty = (propertyItem.Parent.Target as Control)?.Properties.Get(ASSOCIATION_SO);
						Reference associationReference = EnsureParentReference(associatedObjectProperty, ReferenceType.Object, parentReference, parentItem, SFReferenceAs.PropertyAssociationObject);
						// This is the same pattern as the category axis, differing only in the
						// series tag.
						EnsurePropertyExternalReference(out reference, property, associationReference, ReferenceType.ObjectProperty, DynamicChartReferenceDeclaration.RefAs.DynamicChartDataSourceSeries, propertyItem);
					}
					break;
				default:
					break;
			}

		}

        /// <summary>
        /// Gets the analyzable types.
        /// </summary>
        /// <returns>Collection of supported analyzable types.</returns>
        IEnumerable<Type> IAnalyzer.GetSupportedTypes()
        {
            // The three tags are values of one declaration type, so each GetType() call may return
            // the same type, and the array can hold repeats.
            return new[] { DynamicChartReferenceDeclaration.RefAs.DynamicChartDataSourceCategoryAxis.GetType(),
                            DynamicChartReferenceDeclaration.RefAs.DynamicChartDataSourceSeries.GetType(),
                            DynamicChartReferenceDeclaration.RefAs.DynamicChartDataSourceValueAxis.GetType()  };
        }

        /// <summary>Annotates the specified reference.</summary>
        /// <param name="reference">The reference.</param>
        /// <param name="item">The reference item.</param>
        public void Annotate(Reference reference, ReferenceItem item)
        {
        }
    }
}
