/*
 * Ties workflow destination fields that are edited as XML to identity objects. Shred acts only on
 * a field part whose XmlFieldName ends in "_Destinations" and whose XPath starts with
 * "Destinations/". It follows the part's "ref" to the XML document holding the destinations and
 * registers a deferred step that builds a type with one identity reference per user, role or group
 * destination. Alter handles only a change to the Name property: it rewrites every destination
 * Value equal to the old name to the new name. GetDocumentElement is the shared step that locates
 * the XML value in both paths.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;

namespace SourceCode.Runtime.Services.Workflow.Extenders.WebDesigner
{
    /// <summary>
    /// Extender for instances of the WebDesigner destination part.
    /// </summary>
    [WorkflowExtenderExport]
    [HandlesPoType("SourceCode.Workflow.Design.XmlFieldPart", "SourceCode.Workflow.Authoring, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [HandlesType("XmlFieldPartDestination", "urn:SourceCode/Workflow", "FieldPart", "urn:SourceCode/Workflow")]
    internal class WebDesignerDestinationExtender : FieldPartExtenderBase
    {
        /// <inheritdoc/>
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            var po = information.PoObject;
            // Parts without a Guid are skipped.
            if (!po.Guid.HasValue)
                return;

            // return if this is not an XmlField descriptor in the Destinations
            var xmlFieldName = (string)po.PropertyValue("XmlFieldName");
            if (string.IsNullOrEmpty(xmlFieldName) || !xmlFieldName.EndsWith("_Destinations"))
                return;

            var xPath = (string)po.PropertyValue("XPath");
            if (string.IsNullOrEmpty(xPath) || !xPath.StartsWith("Destinations/"))
                return;

            // get the Xml Field Value
            var xmlFieldPO = GetDocumentElement(po);
            // Without a "ref" to a document element there is no XML to read.
            if (xmlFieldPO == null)
                return;

            var xmlFieldValue = (string)xmlFieldPO.Values().FirstOrDefault();
            XDocument xmlFieldDocument;
            try
            {
                // Any exception is swallowed here, including the one thrown when the field has no
                // string value (null), so bad XML simply produces no type.
                xmlFieldDocument = XDocument.Parse(xmlFieldValue);
            }
            catch
            {
                // ignore xml exceptions
                return;
            }

            // get a list of the destinations
            var destinationNames = xmlFieldDocument.Elements("Destinations")
                                                   .Elements("DestinationSet")
                                                   .Elements("Destination");

            // With no destinations the method returns before base.Shred, so nothing is shredded
            // for this part.
            if (!destinationNames.Any())
                return;

            // The builder runs later, when the shred completes. destinationNames is a lazy query
            // over the parsed document and is evaluated at that point.
            information.CompletesWith(ifo =>
            {
                var shredCtx = ifo.PoShredContext;
                var result = new ComplexType(typeRef.Name, typeRef.Namespace, CreateBaseType());

                //Lookup Identity References for Field Destinations        
                foreach (var destination in destinationNames.Where(x => !String.IsNullOrEmpty((string)x.Element("Value"))))
                {
                    // Destinations without a Value were filtered out above. SmartObject and
                    // Originator entries are then skipped whatever their destinationType.
                    var displayAs = (string)destination.Attribute("displayType");
                    // Smartobject destinations are not Identities, they will be handled as SmartObject variables
                    // Originator destination doesn't has an identity because it's only a placeholder.
                    if (String.Equals(displayAs, "SmartObject", StringComparison.OrdinalIgnoreCase)
                        || String.Equals(displayAs, "Originator", StringComparison.OrdinalIgnoreCase))
                        continue;

                    var identityType = (string)destination.Attribute("destinationType");
                    // For example, destinationType "role" gives the namespace
                    // "urn:SourceCode/Identities/Roles" and a Role type derived from Identity.
                    var baseRef = "urn:SourceCode/Identities/";
                    var typeRef2 = new TypeRef("Identity", "urn:SourceCode/Identities");
                    switch (identityType)
                    {
                        case "user":
                            baseRef += "Users";
                            typeRef2 = new TypeRef("User", "urn:SourceCode/Identities", typeRef2);
                            break;
                        case "role":
                            baseRef += "Roles";
                            typeRef2 = new TypeRef("Role", "urn:SourceCode/Identities", typeRef2);
                            break;
                        case "group":
                            baseRef += "Groups";
                            typeRef2 = new TypeRef("Group", "urn:SourceCode/Identities", typeRef2);
                            break;
                        default:
                            // Inside the foreach, continue skips to the next destination, so an
                            // unknown or missing destinationType adds no reference.
                            continue;
                    }

                    var identityValue = (string)destination.Element("Value");
                    if (!string.IsNullOrEmpty(identityValue))
                    {
                        // The identity value becomes the reference name. Only role references are
                        // marked required.
                        var options = new TypeRef(identityValue, baseRef, typeRef2) { Required = identityType == "role" };
                        result.References.Add(options);
                    }
                }
                return result;
            });
            base.Shred(information, typeRef);
        }

        /// <inheritdoc/>
        public override void Alter(PoAlterInformation alterInfo)
        {
            if (alterInfo.Change.Type != ComponentModel.Design.ChangeType.PropertyChange)
                return;

            // The cast is valid because of the ChangeType.PropertyChange check in Alter.
            var propChange = (ComponentModel.Design.PropertyChangeInstruction)alterInfo.Change;
            if (propChange.Property.Name != "Name")
                return;

            ApplyRename(alterInfo);
        }
        private void ApplyRename(PoAlterInformation alterInfo)
        {
            var propChange = (ComponentModel.Design.PropertyChangeInstruction)alterInfo.Change;
            var po = alterInfo.Reference;

            // get the Xml Field Value
            var xmlFieldPO = GetDocumentElement(po);
            if (xmlFieldPO == null)
                return;

            // The old name is matched against the text of each destination Value element.
            var xmlFieldValue = (string)xmlFieldPO.Values().FirstOrDefault();
            XDocument xmlFieldDocument;
            try
            {
                xmlFieldDocument = XDocument.Parse(xmlFieldValue);
            }
            catch
            {
                return;
            }

            // find the sheduled destination node. 
            var ele = xmlFieldDocument.Elements("Destinations")
                                   .Elements("DestinationSet")
                                   .Elements("Destination")
                                   .Where(x => (string)x.Element("Value") == (string)propChange.OldValue)
                                   .Elements("Value")
                                   .ToList();   // every destination holding the old value


            // If no destination held the old name, the stored XML is not rewritten.
            if (ele.Count == 0)
                return;

            // apply the change
            foreach (var value in ele)
                value.Value = (string)propChange.NewValue;
            // The document is written back unformatted as a plain value, not CDATA.
            xmlFieldPO.Clear();
            xmlFieldPO.Append(new PoValue(xmlFieldDocument.ToString(SaveOptions.DisableFormatting)));
        }
        private PoObject GetDocumentElement(PoObject po)
        {
            var attribute = po.Properties("Value").Attributes("ref").FirstOrDefault();
            if (attribute == null)
                return null;

            // The ref text is trimmed and parsed as a GUID, so non-GUID text makes the Guid
            // constructor throw. The result is the Value property of the first object with that
            // Guid, or null.
            return po.Document.DescendantObjects(new Guid(((string)attribute.Value).Trim()))
                              .Properties("Value")
                              .FirstOrDefault();
        }
        /// <inheritdoc/>
        protected override TypeRef CreateBaseType()
        {
            return new TypeRef("XmlFieldPartDestination", "urn:SourceCode/Workflow", base.CreateBaseType());
        }
    }
}
