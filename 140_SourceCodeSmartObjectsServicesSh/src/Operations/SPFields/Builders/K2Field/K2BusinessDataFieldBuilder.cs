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
	internal class K2BusinessDataFieldBuilder : K2FieldBuilderBase
	{
		#region Constructors

		/// <summary>
		/// Initializes the <see cref="K2BusinessDataFieldBuilder" /> class.
		/// </summary>
		/// <param name="k2Field">The <see cref="IK2Field"/> object containing the appropriate information.</param>
		/// <param name="k2FieldCreationInfo">Additional information which dictates the contents of the <see cref="IK2Field"/> being constructed.</param>
		internal K2BusinessDataFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo)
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
			// Null, not an empty list, is returned when the base builder yields no field.
			var field = base.Create().FirstOrDefault();

			if (field == null)
			{
				return null;
			}

			// Every attribute of every node in the schema is scanned; if a name repeats, the last
			// value read wins.
			using (var reader = field.GetProperty<string>("SchemaXml").CreateXmlReader(true))
			{
				while (reader.Read())
				{
					while (reader.MoveToNextAttribute())
					{
						switch (reader.LocalName)
						{
							case "SourceID":
								field.SetProperty(Constants.SharePointField.SourceId, reader.Value);
								break;
							case "EntityNamespace":
								field.SetProperty(Constants.SharePointField.EntityNamespace, reader.Value);
								break;
							case "EntityName":
								field.SetProperty(Constants.SharePointField.EntityName, reader.Value);
								break;
							case "BdcField":
								field.SetProperty(Constants.SharePointField.BdcField, reader.Value);
								break;
							case "RelatedField":
								field.SetProperty(Constants.SharePointField.RelatedField, reader.Value);
								break;
							case "RelatedFieldWssStaticName":
								field.SetProperty(Constants.SharePointField.RelatedFieldWssStaticName, reader.Value);
								break;
						}
					}
				}
			}

			var fields = new List<IK2Field> { field };

			// Create a text field to allow search query values to be displayed later on
			if (K2FieldCreationInfo.ParseLookupFieldValues)
			{
				var field2 = CreateValueFieldFromK2Field(field, K2FieldCreationInfo.UseInternalFieldNames);
				fields.Add(field2);
			}

			return fields;
		}

		#endregion
	}
}
