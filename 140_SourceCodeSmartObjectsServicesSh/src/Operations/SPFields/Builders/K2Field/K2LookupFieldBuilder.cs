using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
	using Constants = SharePoint15.Common.Constants;

	/// <summary>
	/// Builder class for constructing a <see cref="IK2Field"/> instance.
	/// </summary>
	internal class K2LookupFieldBuilder : K2FieldBuilderBase
	{
		#region Constructors

		/// <summary>
		/// Initializes the <see cref="K2LookupFieldBuilder" /> class.
		/// </summary>
		/// <param name="k2Field">The <see cref="IK2Field"/> object containing the appropriate information.</param>
		/// <param name="k2FieldCreationInfo">Additional information which dictates the contents of the <see cref="IK2Field"/> being constructed.</param>
		internal K2LookupFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo)
			: base(k2Field, k2FieldCreationInfo)
		{

		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates the collection of <see cref="IK2Field"/>s.
		/// </summary>
		/// <returns>
		/// The constructed collection of <see cref="IK2Field"/>s.
		/// </returns>
		public override IList<IK2Field> Create()
		{
			// Only the first field from the base builder is used; an empty result turns into null,
			// not an empty list.
			var field = base.Create().FirstOrDefault();

			if (field == null)
			{
				return null;
			}

			var fieldInternalName = field.GetProperty<string>(Constants.SharePointField.InternalName);
			// A lookup field's parent is its own internal name before any value field is added.
			field.SetProperty(Constants.K2Fields.LookupParentField, fieldInternalName);

			var fields = new List<IK2Field> { field };

			// Create a text field to allow search query values to be displayed later on
			if (!field.GetProperty<bool>("ReadOnlyField") && K2FieldCreationInfo.ParseLookupFieldValues)
			{
				// No value field is made for read-only lookups; for writable ones the extra text
				// field holds parsed lookup values.
				var field2 = CreateValueFieldFromK2Field(field, K2FieldCreationInfo.UseInternalFieldNames);
				// The added value field points its lookup parent at its own internal name instead
				// of the original lookup.
				AdjustFieldPropertiesForServiceDefinedField(field2);
				fields.Add(field2);
			}

			return fields;
		}

		/// <summary>
		/// Updates the field properties related to service defined fields.
		/// </summary>
		/// <param name="k2Field">The <see cref="IK2Field"/> to update.</param>
		public static void AdjustFieldPropertiesForServiceDefinedField(IK2Field k2Field)
		{
			//NOTE: If the field is a service defined field, then we want to set the lookup parent to itself!
			var fieldInternalName = k2Field.GetProperty<string>(Constants.SharePointField.InternalName);
			k2Field.SetProperty(Constants.K2Fields.LookupParentField, fieldInternalName);
		}

		#endregion
	}
}
