/*
 * Extends the base taxonomy field with a trimmed default value and with the term store and term
 * set ids taken from SchemaXml. Both ids are required, and a missing one throws
 * NullReferenceException. When lookup parsing is enabled, a companion value field is returned
 * after the main field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
    internal class K2TaxonomyFieldBuilder : K2FieldBuilderBase
    {
        #region Constructors

        internal K2TaxonomyFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo) : base(k2Field, k2FieldCreationInfo)
        {          
        }

        #endregion

        public override IList<IK2Field> Create()
        {
            IK2Field k2Field = base.Create().FirstOrDefault();

            if (k2Field == null)
            {
                return null;
            }

            // Keeps only the text after the last '|', so "A|B|C" becomes "C". With no '|',
            // LastIndexOf returns -1, the start index becomes 0 and the whole string is kept.
            String defaultValue = k2Field.GetProperty(SharePointField.DefaultValue).ToString();
            k2Field.SetProperty(SharePointField.DefaultValue, defaultValue.Substring(defaultValue.LastIndexOf('|') + 1));

            XmlDocument xmlDoc = k2Field.GetProperty<String>("SchemaXml").CreateXmlDocument(false);
            // Each XPath selects the Name element of a customization property; its next sibling
            // holds the GUID text read below.
            XmlNode sspId = xmlDoc.SelectSingleNode("//Field/Customization/ArrayOfProperty/Property/Name[text()='SspId']");
            XmlNode termSetId = xmlDoc.SelectSingleNode("//Field/Customization/ArrayOfProperty/Property/Name[text()='TermSetId']");

            if (sspId != null && sspId.NextSibling != null)
            {
                // new Guid throws FormatException if the sibling text is not a GUID.
                Guid termStoreGuid = new Guid(sspId.NextSibling.InnerText);
                k2Field.SetProperty(SharePointField.TermStoreId, termStoreGuid);
            }
            else
            {
                throw new NullReferenceException();
            }

            if (termSetId != null && termSetId.NextSibling != null)
            {
                Guid termSetGuid = new Guid(termSetId.NextSibling.InnerText);
                k2Field.SetProperty(SharePointField.TermSetId, termSetGuid);
            }
            else
            {
                throw new NullReferenceException();
            }

            List<IK2Field> returnFields = new List<IK2Field> { k2Field };

            // The value field is added second, so callers always find the main field at index 0.
            if (K2FieldCreationInfo.ParseLookupFieldValues)
            {
                IK2Field taxonomyValueField = CreateValueFieldFromK2Field(k2Field, this.K2FieldCreationInfo.UseInternalFieldNames);
                returnFields.Add(taxonomyValueField);
            }

            return returnFields;
        }
    }
}
