/*
 * Extends the base number field with decimal places and a percentage flag read from the field's
 * SchemaXml. It returns null if the base builder produced nothing, otherwise a one-item list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
    internal class K2NumberFieldBuilder : K2FieldBuilderBase
    {
        internal K2NumberFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo) : base(k2Field, k2FieldCreationInfo)
        {
        }

        public override IList<IK2Field> Create()
        {
            IK2Field k2Field = base.Create().FirstOrDefault();

            if (k2Field == null)
            {
                return null;
            }

            // Element("Field") yields the root only when it is named Field; any other root leaves
            // the base field unchanged. XDocument.Parse throws on malformed XML.
            XElement schemaXml = XDocument.Parse(k2Field.GetProperty<String>("SchemaXml")).Element("Field");
            if (schemaXml != null)
            {
                // An element holds at most one attribute of a given name, so each list has zero or
                // one item.
                List<XAttribute> decimalsNode = schemaXml.Attributes("Decimals").ToList();
                List<XAttribute> percentageNode = schemaXml.Attributes("Percentage").ToList();

                if (decimalsNode.Any())
                {
                    // Parsed with the invariant culture, so Decimals="2" stores 2; non-integer
                    // text throws FormatException.
                    Int32 decimalPlaces = Int32.Parse(decimalsNode.First().Value, CultureInfo.InvariantCulture);
                    k2Field.SetProperty(K2Fields.DecimalPlaces, decimalPlaces);
                }

                if (percentageNode.Any())
                {
                    // Boolean.Parse accepts True or False in any letter case; other text such as
                    // "1" throws FormatException.
                    Boolean isPercentage = Boolean.Parse(percentageNode.First().Value);
                    k2Field.SetProperty(K2Fields.IsPercentage, isPercentage);
                }
            }

            return new List<IK2Field> {k2Field};
        }
    }
}
