using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
	using Constants = SharePoint15.Common.Constants;

	/// <summary>
	/// Builder class for constructing a <see cref="IK2Field"/> instance.
	/// </summary>
	internal class K2CalculatedFieldBuilder : K2FieldBuilderBase
	{
		#region Constructors

		/// <summary>
		/// Initializes the <see cref="K2CalculatedFieldBuilder" /> class.
		/// </summary>
		/// <param name="k2Field">The <see cref="IK2Field"/> object containing the appropriate information.</param>
		/// <param name="k2FieldCreationInfo">Additional information which dictates the contents of the <see cref="IK2Field"/> being constructed.</param>
		internal K2CalculatedFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo)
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
			// Null is returned when the base yields nothing, so callers must check before using
			// the list.
			var field = base.Create().FirstOrDefault();

			if (field == null)
			{
				return null;
			}

			// Every attribute in the schema is read; a repeated name keeps the last value.
			using (var reader = field.GetProperty<string>("SchemaXml").CreateXmlReader(true))
			{
				while (reader.Read())
				{
					while (reader.MoveToNextAttribute())
					{
						switch (reader.LocalName)
						{
							case "ResultType":
								field.SetProperty(Constants.SharePointField.ResultType, reader.Value);
								break;
							case "LCID":
								// Attribute values are stored as raw strings here, so the locale,
								// percentage and decimals need converting by whoever reads them.
								field.SetProperty(Constants.K2Fields.CalculatedFieldLocaleId, reader.Value);
								break;
							case "Percentage":
								field.SetProperty(Constants.K2Fields.CalculatedFieldIsPercentage, reader.Value);
								break;
							case "Decimals":
								field.SetProperty(Constants.K2Fields.CalculatedFieldDecimalPlaces, reader.Value);
								break;
							case "Format":
								field.SetProperty(Constants.K2Fields.CalculatedFieldDisplayFormat, reader.Value);
								break;
						}
					}
				}
			}

			var fields = new List<IK2Field> { field };

			return fields;
		}

		#endregion
	}
}
