using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
	using Constants = SharePoint15.Common.Constants;

	/// <summary>
	/// Builder class for constructing a <see cref="IK2Field"/> instance.
	/// </summary>
	internal class K2ChoiceFieldBuilder : K2FieldBuilderBase
	{
		#region Constructors

		/// <summary>
		/// Initializes the <see cref="K2ChoiceFieldBuilder" /> class.
		/// </summary>
		/// <param name="k2Field">The <see cref="IK2Field"/> object containing the appropriate information.</param>
		/// <param name="k2FieldCreationInfo">Additional information which dictates the contents of the <see cref="IK2Field"/> being constructed.</param>
		internal K2ChoiceFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo)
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
			// Null comes back when the base builder produces no field.
			var field = base.Create().FirstOrDefault();

			if (field == null)
			{
				return null;
			}

			var fieldType = field.GetProperty<string>(Constants.SharePointField.TypeAsString);

			// Comparison ignores case, so "multichoice" or "CHOICE" both match here.
			if (fieldType.Equals("MultiChoice", StringComparison.OrdinalIgnoreCase))
			{
				field.SetProperty(Constants.SharePointField.EditFormat, "MultiChoice");
			}
			else if (fieldType.Equals("Choice", StringComparison.OrdinalIgnoreCase) || fieldType.Equals("OutcomeChoice", StringComparison.OrdinalIgnoreCase))
			{
				// An edit format of 0 maps to "dropdown"; any other number maps to "radiobuttons".
				// The integer is then replaced by that string.
				var editFormat = field.GetProperty<int>(Constants.SharePointField.EditFormat) == 0 ? "dropdown" : "radiobuttons";
				field.SetProperty(Constants.SharePointField.EditFormat, editFormat);
			}
			else
			{
				// What is logged is the field's edit format, not its type; the thrown message
				// carries the type.
				var exceptionMessage = field.GetProperty<string>(Constants.SharePointField.EditFormat);

				K2FieldCreationInfo.Logger.LogErrorMessage(nameof(K2ChoiceFieldBuilder), $"Invalid TypeAsString for field:{exceptionMessage}");

				throw new ArgumentException(string.Format(Resources.error_FieldCreation, fieldType));
			}

			var fields = new List<IK2Field> { field };

			return fields;
		}

		#endregion
	}
}
