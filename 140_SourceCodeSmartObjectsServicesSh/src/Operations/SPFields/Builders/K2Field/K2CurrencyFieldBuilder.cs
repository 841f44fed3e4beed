/*
 * Copies the source currency field through the base builder. When the copy's SchemaXml root
 * carries a Decimals attribute, it records that count as the K2 DecimalPlaces property and returns
 * the adjusted copy in a one-item list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
    using Constants = SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
    internal class K2CurrencyFieldBuilder : K2FieldBuilderBase
    {
        internal K2CurrencyFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo)
            : base(k2Field, k2FieldCreationInfo)
        { }

        public override IList<IK2Field> Create()
        {
            // Get the base field
            IK2Field field = base.Create().FirstOrDefault();
            // The result is null, not an empty list, when the base yields no copy.
            if (field == null)
            {
                return null;
            }
            
            // Try and get the decimals attribute
            XDocument doc = XDocument.Parse(field.GetProperty<string>("SchemaXml"));
            // Element only matches the document root, so a schema whose root is not named Field
            // leaves DecimalPlaces unset.
            XElement fieldXml = doc.Element("Field");
            if (fieldXml != null)
            {
                List<XAttribute> decimals = fieldXml.Attributes("Decimals").ToList();
                if (decimals.Any())
                {
                    // Parsed with the invariant culture, so Decimals="2" sets DecimalPlaces to 2;
                    // a value that is not an integer makes Int32.Parse throw.
                    int decimalPlaces = Int32.Parse(decimals.First().Value, CultureInfo.InvariantCulture);
                    field.SetProperty(Constants.K2Fields.DecimalPlaces, decimalPlaces);
                }
            }
            
            return new List<IK2Field>
            {
              field
            };
        }
    }
}
