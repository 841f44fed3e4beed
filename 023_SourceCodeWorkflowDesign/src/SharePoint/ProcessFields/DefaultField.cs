/*
 * Adds a SharePoint item-container XML field to a workflow process. The field holds an empty Items
 * element and a schema text read from an embedded resource. Both overloads pass the markup to
 * StaticClass.CreateProcessField, which leaves the process unchanged when a field with that name
 * already exists.
 */
using System;
using System.Diagnostics;
using SourceCode.Workflow.Authoring;
using Process = SourceCode.Workflow.Authoring.Process;
using SourceCode.Workflow.Common.SharePoint.ProcessFields;

namespace SourceCode.Workflow.Design.SharePoint.ProcessFields
{
    public class DefaultField
    {
        public static void CreateXMLField(Process _process, string fieldName)
        {
            const string itemValue = "<Items Type=\"\"></Items>";
            // The full text of the resource, not a path, becomes the field's SchemaURI.
            string schemaURI = StaticClass.GetEmbeddedResource("SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml");

            StaticClass.CreateProcessField(_process,
                                            fieldName,
                                            "This K2.net XmlField contains detail for created items in SharePoint.",
                                            "<Items Type=\"\"></Items>",
                                            itemValue,
                                            schemaURI);
        }

        public static void CreateXMLField(Process _process, string fieldName, ItemTypes itemType)
        {
            // Group keeps the empty Type attribute used by the first overload. Any other value is
            // written by its enum member name, and the same markup serves as both value and
            // metadata.
            string itemValue = itemType.Equals(ItemTypes.Group)
                                 ? "<Items Type=\"\"></Items>"
                                 : "<Items Type=\"" + itemType + "\"></Items>";

            string schemaURI = StaticClass.GetEmbeddedResource("SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml");

            StaticClass.CreateProcessField(_process,
                                            fieldName,
                                            "This K2.net XmlField contains detail for created items in SharePoint.",
                                            itemValue,
                                            itemValue,
                                            schemaURI);
        }

    }
}
