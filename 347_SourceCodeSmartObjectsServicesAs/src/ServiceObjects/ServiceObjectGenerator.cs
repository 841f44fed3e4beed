/*
 * Builds and parses service object definitions for templates. DescribeTemplate maps a template's
 * placeholders to input properties of one Create method named Submit, with envelopeID and
 * authToken as its returns; ServiceHelper serialises that result into the service instance XML.
 * ServiceObjectFromXml goes the other way: it rebuilds a ServiceObject with its service keys,
 * properties and methods from one object node of that XML layout.
 */
using System.Linq;
using System.Xml;
using SourceCode.SmartObjects.Services.AssureSign.Data;
using SourceCode.SmartObjects.Services.AssureSign.Extensions;
using SourceCode.SmartObjects.Services.AssureSign.Models;
using SourceCode.SmartObjects.Services.AssureSign.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.AssureSign.ServiceObjects
{
    internal static class ServiceObjectGenerator
    {
        private const string PropEnvelopeID = "envelopeID";
        private const string PropAuthToken = "authToken";

        /// <summary>
        /// Generates a Service Object for the given template.
        /// </summary>
        internal static ServiceObject DescribeTemplate(TemplateParsed template)
        {
            // Create the Service Object
            var svcObj = new ServiceObject(template.Name)
            {
                Active = true,
                MetaData =
                {
                    DisplayName = template.Name,
                    Description = template.Description,
                }
            };
            // The template's identifiers become service keys. TemplateID is the key
            // ServiceHelper's XPath matches to find an earlier object for the same template, and
            // typeName points at SimpleSubmission.
            svcObj.MetaData.ServiceProperties.Add("typeName", typeof(SimpleSubmission).FullName);
            svcObj.MetaData.ServiceProperties.Add("TemplateID", template.TemplateID);
            svcObj.MetaData.ServiceProperties.Add("TemplateName", template.Name);
            svcObj.MetaData.ServiceProperties.Add("AccountID", template.AccountID);
            svcObj.MetaData.ServiceProperties.Add("UserAccountID", template.UserAccountID);
            svcObj.MetaData.ServiceProperties.Add("OriginalID", template.OriginalID);
            // CreateSubmission method
            var method = new Method("Submit")
            {
                MetaData =
                {
                    DisplayName = Resources.SubmissionMethodSubmitLabel,
                    Description =  Resources.SubmissionMethodSubmitDescription
                },
                Type = MethodType.Create
            };
            svcObj.Methods.Create(method);

            // Create properties for the Service Object based on template
            // placeholders.
            foreach (var placeholder in template.Placeholders)
            {
                // exclude the only required Main Document
                if (placeholder.Name == template.Name && placeholder.Type == PlaceholderType.File_Document)
                    continue;

                // The skip above removes only a File_Document placeholder whose name equals the
                // template name. Any other file placeholder becomes a File property.
                var svcProp = new Property(placeholder.Name)
                {
                    MetaData =
                    {
                        DisplayName = placeholder.Name
                    }
                };
                // Description wins over Prompt. Example: with Description empty and Prompt set,
                // the prompt text becomes the description; with both empty, none is set.
                if (!string.IsNullOrEmpty(placeholder.Description))
                    svcProp.MetaData.Description = placeholder.Description;
                else if (!string.IsNullOrEmpty(placeholder.Prompt))
                    svcProp.MetaData.Description = placeholder.Prompt;

                // Placeholder types not listed here keep the Property's default SoType and Type.
                // File placeholders are carried as System.String with SoType File.
                switch (placeholder.Type)
                {
                    case PlaceholderType.Currency:
                        svcProp.SoType = SoType.Decimal;
                        svcProp.Type = "System.Decimal";
                        break;
                    case PlaceholderType.String:
                    case PlaceholderType.Email:
                    case PlaceholderType.PhoneNumber:
                        svcProp.SoType = SoType.Text;
                        svcProp.Type = "System.String";
                        break;
                    case PlaceholderType.Number:
                        svcProp.SoType = SoType.Number;
                        svcProp.Type = "System.Int32";
                        break;
                    case PlaceholderType.Date:
                        svcProp.SoType = SoType.DateTime;
                        svcProp.Type = "System.DateTime";
                        break;
                    case PlaceholderType.File_Addendum:
                    case PlaceholderType.File_Document:
                        svcProp.SoType = SoType.File;
                        svcProp.Type = "System.String";
                        break;
                }
                // Each placeholder's property is created first, then fetched back by name to add
                // as an input of Submit. Required placeholders are also added to the method's
                // required properties.
                svcObj.Properties.Create(svcProp);
                method.InputProperties.Add(svcObj.Properties[svcProp.Name]);
                if (placeholder.Required)
                {
                    method.Validation.RequiredProperties.Add(svcObj.Properties[svcProp.Name]);
                }
            }

            // These two are added after the placeholders and appear only as returns of Submit,
            // never as inputs.
            svcObj.AddProperty(PropEnvelopeID, SoType.Text, Resources.EnvelopeIdLabel, Resources.EnvelopeIdDescription);
            svcObj.AddProperty(PropAuthToken, SoType.Text, Resources.EnvelopeAuthTokenLabel, Resources.EnvelopeAuthTokenDescription);
            method.ReturnProperties.Add(svcObj.Properties[PropEnvelopeID]);
            method.ReturnProperties.Add(svcObj.Properties[PropAuthToken]);

            // New definitions start at version "1"; ServiceHelper replaces this with the stored
            // version plus one when it updates an existing object.
            svcObj.Version = "1";
            return svcObj;
        }

        /// <summary>
        /// Reads one node from the provided Xml and converts to the Service Object instance.
        /// </summary>
        internal static ServiceObject ServiceObjectFromXml(XmlNode node)
        {
            // Expects the layout ToXml writes. The name, active and version attributes and the
            // display name must exist or this throws, and active must parse as a boolean; the
            // description is optional and becomes null when missing.
            var result = new ServiceObject(node.Attributes!["name"].Value)
            {
                Active = bool.Parse(node.Attributes["active"].Value),
                MetaData =
                {
                    DisplayName = node.SelectSingleNode("metadata/display/displayname")!.InnerText,
                    Description = node.SelectSingleNode("metadata/display/description")?.InnerText
                },
                Version = node.Attributes["version"].Value
            };
            // The type attribute is optional, and Type is set only when it is present.
            if (node.Attributes["type"] != null)
            {
                result.Type = node.Attributes["type"].Value;
            }

            // Every service key is copied as name to text, so keys such as TemplateID and typeName
            // survive the round trip.
            foreach (XmlNode propNode in node.SelectNodes("metadata/service/key")!)
            {
                result.MetaData.ServiceProperties.Add(propNode.Attributes!["name"].Value, propNode.InnerText);
            }

            foreach (XmlNode propNode in node.SelectNodes("properties/property")!)
            {
                // Property sotype is parsed ignoring case, extendtype is optional, and the type
                // attribute must be present.
                result.Properties.Add(new Property(propNode.Attributes!["name"].Value)
                {
                    ExtendType = propNode.Attributes["extendtype"] != null ?  propNode.Attributes["extendtype"].Value : null,
                    SoType = (SoType)System.Enum.Parse(typeof(SoType), propNode.Attributes["sotype"].Value, true),
                    Type = propNode.Attributes["type"].Value,
                    MetaData =
                    {
                        DisplayName = propNode.SelectSingleNode("metadata/display/displayname")!.InnerText,
                        Description = propNode.SelectSingleNode("metadata/display/description")?.InnerText
                    }
                });
            }
            // Parameter sotype is parsed without ignoring case, unlike property sotype, and a
            // parameter's type may be absent. Inputs, returns and required properties are rebuilt
            // from property names only.
            foreach (XmlNode methodNode in node.SelectNodes("methods/method")!)
            {
                result.Methods.Add(new Method(methodNode.Attributes!["name"].Value)
                {
                    MetaData =
                    {
                        DisplayName = methodNode.SelectSingleNode("metadata/display/displayname")!.InnerText,
                        Description = methodNode.SelectSingleNode("metadata/display/description")?.InnerText
                    },
                    Type = (MethodType)System.Enum.Parse(typeof(MethodType), methodNode.Attributes["type"].Value, true),
                    MethodParameters = new MethodParameters(
                        methodNode.SelectNodes("parameters/parameter")!.Cast<XmlNode>().Select(param =>
                            new MethodParameter(param.Attributes!["name"].Value)
                            {
                                IsRequired = bool.Parse(param.Attributes["isrequired"].Value),
                                SoType = (SoType)System.Enum.Parse(typeof(SoType), param.Attributes["sotype"].Value),
                                Type = param.Attributes["type"]?.Value,
                                MetaData =
                                {
                                    DisplayName = param.SelectSingleNode("metadata/display/displayname")!.InnerText,
                                    Description = param.SelectSingleNode("metadata/display/description")?.InnerText
                                }
                            }
                        ).ToList()
                    ),
                    InputProperties = new InputProperties(methodNode.SelectNodes("input/property")!
                        .Cast<XmlNode>().Select(prop => prop.Attributes!["name"].Value).ToList()),
                    ReturnProperties = new ReturnProperties(
                        methodNode.SelectNodes("return/property")!
                        .Cast<XmlNode>().Select(prop => prop.Attributes!["name"].Value).ToList()
                    ),
                    Validation =
                    {
                        RequiredProperties =  new RequiredProperties( methodNode.SelectNodes("validation/requiredproperties/property")!
                        .Cast<XmlNode>().Select(prop => prop.Attributes!["name"].Value).ToList()
                    )}
                });
            }

            // The rebuilt object is not checked against any template; it holds exactly what the
            // node contained.
            return result;
        }
    }
}
