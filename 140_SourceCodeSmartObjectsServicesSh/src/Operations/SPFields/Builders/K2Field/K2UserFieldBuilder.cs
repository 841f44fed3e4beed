/*
 * Extends the base user field with selection and uniqueness settings read from SchemaXml, using a
 * default for each missing attribute. When lookup values are parsed, a companion value field is
 * built and given the same settings from its own SchemaXml. That field is returned after the main
 * field. The method returns null if the base builder produced nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
    internal class K2UserFieldBuilder : K2FieldBuilderBase
    {
        internal K2UserFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo) : base(k2Field, k2FieldCreationInfo)
        {
        }

        public override IList<IK2Field> Create()
        {
            IK2Field k2Field = base.Create().FirstOrDefault();

            if (k2Field == null)
            {
                return null;
            }

            SetSchemaXmlFieldProperties(k2Field);

            List<IK2Field> returnFields = new List<IK2Field> { k2Field };
            if (K2FieldCreationInfo.ParseLookupFieldValues)
            {
                IK2Field lookupValueField = CreateValueFieldFromK2Field(k2Field, this.K2FieldCreationInfo.UseInternalFieldNames);
                // The value field is parsed separately, so its own SchemaXml must also be
                // well-formed XML or XDocument.Parse throws.
                SetSchemaXmlFieldProperties(lookupValueField);

                returnFields.Add(lookupValueField);
            }

            return returnFields;
        }

        /// <summary>
        /// Each setting is stored as the attribute's raw text, not converted. A root element not
        /// named Field leaves the field untouched.
        /// </summary>
        private static void SetSchemaXmlFieldProperties(IK2Field k2Field)
        {
            XElement schemaXml = XDocument.Parse(k2Field.GetProperty<String>("SchemaXml")).Element("Field");
            if (schemaXml != null)
            {
                IList<XAttribute> enforceUniqueValueNode = schemaXml.Attributes("EnforceUniqueValues").ToList();
                IList<XAttribute> multNode = schemaXml.Attributes("Mult").ToList();
                IList<XAttribute> userSelectionModeNode = schemaXml.Attributes("UserSelectionMode").ToList();
                IList<XAttribute> userSelectionScopeNode = schemaXml.Attributes("UserSelectionScope").ToList();
                IList<XAttribute> lookupNode = schemaXml.Attributes("ShowField").ToList();

                // Defaults for absent attributes are "false" for EnforceUniqueValues,
                // "PeopleAndGroups" for UserSelectionMode, "0" for UserSelectionScope and "Title"
                // for ShowField. For example, a schema with only Mult="TRUE" stores "TRUE" for
                // multiple values and these defaults for the rest.
                var enforceUniqueValue = !enforceUniqueValueNode.Any() ? "false" : enforceUniqueValueNode.First().Value;
                k2Field.SetProperty(SharePointField.EnforceUniqueValues, enforceUniqueValue);

                // A missing Mult attribute counts as single selection.
                var allowMuliple = !multNode.Any() ? "false" : multNode.First().Value;
                k2Field.SetProperty(SharePointField.AllowMultipleValues, allowMuliple);

                var userSelectionMode = !userSelectionModeNode.Any() ? "PeopleAndGroups" : userSelectionModeNode.First().Value;
                k2Field.SetProperty(SharePointField.UserSelectionMode, userSelectionMode);

                var userSelectionScope = !userSelectionScopeNode.Any() ? "0" : userSelectionScopeNode.First().Value;
                k2Field.SetProperty(SharePointField.UserSelectionScope, userSelectionScope);

                // ShowField is stored under the literal key "LookupField", not a SharePointField
                // constant, so readers must use that exact string.
                var lookupField = !lookupNode.Any() ? "Title" : lookupNode.First().Value;
                k2Field.SetProperty("LookupField", lookupField);
            }
        }
    }
}
