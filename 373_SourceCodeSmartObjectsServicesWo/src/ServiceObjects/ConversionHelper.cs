/*
 * Exposes two read methods to the SmartObject service layer that take a file, given as an XML
 * envelope holding a name and Base64 content, and return a new file in the same envelope. The
 * static describe path builds the service object's metadata: the two file properties first, then
 * the ConvertToJson and GenerateSchema methods, each requiring InputFile and returning OutputFile.
 * At run time Execute collects the non-blank property values, unpacks the input envelope into a
 * file name and raw bytes, and dispatches on the called method name. ConvertToJson decodes the
 * bytes as UTF-8 XML and turns them into JSON. GenerateSchema produces an XSD for XML input or a
 * JSON schema for JSON input, and each result is Base64 encoded into a one-row result table.
 */
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Hosting.Server.Interfaces;
using Serilog;
using SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces;
using System;
using System.Data;
using System.Linq;
using System.Xml;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.ServiceObjects
{
    /// <summary>
    /// ServiceObject implementation class for the Conversion Helper methods:
    /// ConvertToJson and GenerateSchema.
    /// </summary>
    [ServiceObject("ConversionHelper", "Conversion Helper", "Helper class for converting data types and formats during workflow import.")]
    public class ConversionHelper : ServiceObjectBase
    {
        /// <summary>
        /// These names link the described metadata to the lookups in Execute and its switch on
        /// ServiceMethodName, so a rename must be applied to every use at once.
        /// </summary>
        private const string PropInputFile = "InputFile";
        private const string PropOutputFile = "OutputFile";
        private const string MethodConvertToJson = "ConvertToJson";
        private const string MethodGenerateSchema = "GenerateSchema";
        /// <summary>
        /// Name under which DescribeServiceObject registers the service object.
        /// </summary>
        internal const string ServiceObjectName = "ConversionHelper";

        /// <summary>
        /// May be null; every log call below uses the null-conditional operator, so a missing
        /// logger only turns logging off.
        /// </summary>
        private ILogger Logger { get; set; }

        public ConversionHelper(
            ServiceObject svcServiceObject,
            ServiceConfiguration serviceConfiguration,
            ILogger logger,
            IDesignerManagementClient designerManagementClient,
            IServiceManagementClient serviceManagementClient,
            IServiceMarshalling serviceMarshalling,
            IServerMarshaling serverMarshalling)
            : base(svcServiceObject, serviceMarshalling, serverMarshalling)
        {
            // Only the logger is kept here; the service object and the two marshalling objects go
            // to the base class.
            this.Logger = logger;
        }

        /// <summary>
        /// This static method describes the Conversion Helper service object, used when running the <see cref="ServiceBroker"/>.
        /// </summary>
        public static ServiceObject DescribeServiceObject()
        {
            var serviceObject = new ServiceObject(ServiceObjectName)
            {
                MetaData = { DisplayName = Resources.ConversionHelper.ObjectDisplayName, Description = Resources.ConversionHelper.ObjectDescription },
                Active = true
            };

            // Records the fully qualified name of this class under the "type" service property of
            // the metadata.
            serviceObject.MetaData.ServiceProperties.Add("type", typeof(ConversionHelper).FullName);

            // Properties must exist before methods are created, because AddMethods looks each one
            // up by name in serviceObject.Properties.
            AddProperties(serviceObject);
            AddMethods(serviceObject);

            serviceObject.Version = "2.0";

            return serviceObject;
        }

        private static void AddMethods(ServiceObject serviceObject)
        {
            serviceObject.Methods.Create(new Method(MethodConvertToJson)
            {
                MetaData = { DisplayName = Resources.ConversionHelper.ConvertToJsonMethodDisplayName, Description = Resources.ConversionHelper.ConvertToJsonMethodDescription },
                Type = MethodType.Read,
                Validation = GetRequiredProperties(serviceObject, MethodConvertToJson),
                InputProperties = GetInputProperties(serviceObject, MethodConvertToJson),
                ReturnProperties = GetReturnProperties(serviceObject, MethodConvertToJson),
                MethodParameters = GetMethodParameters(MethodConvertToJson),
            });

            serviceObject.Methods.Create(new Method(MethodGenerateSchema)
            {
                MetaData = { DisplayName = Resources.ConversionHelper.GenerateSchemaMethodDisplayName, Description = Resources.ConversionHelper.GenerateSchemaMethodDescription },
                Type = MethodType.Read,
                Validation = GetRequiredProperties(serviceObject, MethodGenerateSchema),
                InputProperties = GetInputProperties(serviceObject, MethodGenerateSchema),
                ReturnProperties = GetReturnProperties(serviceObject, MethodGenerateSchema),
                MethodParameters = GetMethodParameters(MethodGenerateSchema),
            });
        }

        private static void AddProperties(ServiceObject serviceObject)
        {
            serviceObject.Properties.Create(new Property(PropInputFile, SoType.File.GetNetType(), SoType.File, new MetaData(Resources.ConversionHelper.InputFilePropLabel, Resources.ConversionHelper.InputFilePropDescription)));
            serviceObject.Properties.Create(new Property(PropOutputFile, SoType.File.GetNetType(), SoType.File, new MetaData(Resources.ConversionHelper.OutputFilePropLabel, Resources.ConversionHelper.OutputFilePropDescription)));
        }

        /// <summary>
        /// Both known methods return only OutputFile; any other method name yields an empty return
        /// set.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject serviceObject, string methodName)
        {
            var result = new ReturnProperties();

            if (methodName == MethodConvertToJson || methodName == MethodGenerateSchema)
            {
                result.Add(serviceObject.Properties[PropOutputFile]);
            }

            return result;
        }

        /// <summary>
        /// Both known methods take only InputFile as input; any other name yields an empty set.
        /// </summary>
        private static InputProperties GetInputProperties(ServiceObject serviceObject, string methodName)
        {
            var result = new InputProperties();

            if (methodName == MethodConvertToJson || methodName == MethodGenerateSchema)
            {
                result.Add(serviceObject.Properties[PropInputFile]);
            }

            return result;
        }

        /// <summary>
        /// Neither method takes parameters, so the collection is empty whatever name is passed.
        /// </summary>
        private static MethodParameters GetMethodParameters(string methodName)
        {
            var methodParams = new MethodParameters();
            return methodParams;
        }

        /// <summary>
        /// InputFile is the only required property for both methods; Execute still checks for it on
        /// its own.
        /// </summary>
        private static Validation GetRequiredProperties(ServiceObject serviceObject, string methodName)
        {
            var required = new RequiredProperties();

            if (methodName == MethodConvertToJson || methodName == MethodGenerateSchema)
            {
                required.Add(serviceObject.Properties[PropInputFile]);
            }

            return new Validation { RequiredProperties = required };
        }

        /// <summary>
        /// Executes the respective methods of the Conversion Helper
        /// </summary>
        /// <returns>A DataTable containing the requested object(s).</returns>
        public override DataTable Execute()
        {
            // Parameters whose value is null or whitespace-only are dropped; with no parameters
            // defined the dictionary is empty.
            var methodParams = ServiceObject.Methods[0].MethodParameters
                .Where(parameter => parameter.Value != null && !string.IsNullOrEmpty(parameter.Value.ToString().Trim()))
                .ToDictionary(parameter => parameter.Name, parameter => parameter.Value);

            // Only properties with a non-null, non-whitespace value remain, so a blank InputFile
            // counts as not supplied and ends in the exception in the else branch.
            var properties = ServiceObject.Properties
                .Where(prop => prop.Value != null && !string.IsNullOrEmpty(prop.Value.ToString().Trim()))
                .ToDictionary(prop => prop.Name, prop => prop.Value);

            byte[] fileData;
            string filename = null;

            if (properties.ContainsKey(PropInputFile))
            {
                var tmpProp = properties[PropInputFile]?.ToString();
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(tmpProp);
                    filename = doc.GetElementsByTagName("name")[0]?.InnerText;
                    fileData = Convert.FromBase64String(doc.GetElementsByTagName("content")[0]?.InnerText);
                }
                catch (XmlException xmlEx)
                {
                    // Only XML parse errors are turned into an ArgumentException here; a failure
                    // while decoding the Base64 content is not caught and passes up unchanged.
                    throw new ArgumentException($"The input property '{PropInputFile}' must be a valid XML string.", xmlEx);
                }
            }
            else
            {
                throw new ArgumentException($"The required '{PropInputFile}' property was not supplied.");
            }

            // A single row carries the result; its OutputFile column holds the output envelope
            // string.
            var dataRow = ResultTable.NewRow();

            // A method name that matches neither case leaves OutputFile unset, but the row is
            // still added and returned.
            switch (ServiceMethodName)
            {
                case MethodGenerateSchema:
                    dataRow[PropOutputFile] = GenerateSchemaFromFileData(filename, fileData);
                    break;
                case MethodConvertToJson:
                    dataRow[PropOutputFile] = ConvertFileDataToJson(filename, fileData);
                    break;
            }

            ResultTable.Rows.Add(dataRow);

            return ResultTable;
        }

        private string ConvertFileDataToJson(string filename, byte[] fileData)
        {
            string xmlData;

            try
            {
                Logger?.Information($"Reading workflow definition from file '{filename}'.");
                // The whole byte array is decoded as UTF-8 text before its format is checked.
                xmlData = System.Text.Encoding.UTF8.GetString(fileData);
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, $"The input property '{PropInputFile}' must be a valid UTF-8 encoded string.");
                throw new ArgumentException($"The input property '{PropInputFile}' must be a valid UTF-8 encoded string.", ex);
            }

            // Only XML input is converted; any other content raises an ArgumentException.
            if (Converters.XmlToJsonConverter.IsXml(xmlData))
            {
                var jsonResult = Converters.XmlToJsonConverter.Convert(xmlData);
                // The JSON text is re-encoded as UTF-8 and then Base64, matching the encoding
                // expected in the input envelope.
                var jsonBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(jsonResult));

                // The output name is the input name plus ".json", escaped for XML, so order.xml
                // becomes order.xml.json and a&b.xml is written as a&amp;b.xml.json.
                return $"<file><name>{System.Security.SecurityElement.Escape(filename)}.json</name><content>{jsonBase64}</content></file>";
            }
            else
            {
                throw new ArgumentException("The provided file data is not a valid XML format.");
            }
        }

        private string GenerateSchemaFromFileData(string filename, byte[] fileData)
        {
            string content;

            try
            {
                Logger?.Information($"Reading workflow definition from file '{filename}' for schema generation.");
                // Same UTF-8 decoding as the JSON conversion, so both methods accept the same
                // input envelopes.
                content = System.Text.Encoding.UTF8.GetString(fileData);
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, $"The input property '{PropInputFile}' must be a valid UTF-8 encoded string.");
                throw new ArgumentException($"The input property '{PropInputFile}' must be a valid UTF-8 encoded string.", ex);
            }

            // XML is checked first and JSON second, so content passing the XML check always gets
            // an XSD; the output name is fixed here rather than taken from the input name.
            if (Converters.XmlToJsonConverter.IsXml(content))
            {
                var schemaResult = Generators.XmlSchemaGenerator.GenerateSchemaFromXmlString(content);
                var schemaBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(schemaResult));

                return $"<file><name>GeneratedSchema.xsd</name><content>{schemaBase64}</content></file>";
            }
            else if (Converters.XmlToJsonConverter.IsJson(content))
            {
                // JSON content gets a JSON schema, returned under the fixed name
                // GeneratedSchema.json.
                var schemaResult = Generators.JsonSchemaGenerator.GenerateSchemaFromJsonString(content);
                var schemaBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(schemaResult));

                return $"<file><name>GeneratedSchema.json</name><content>{schemaBase64}</content></file>";
            }
            else
            {
                // Content that passes neither the XML nor the JSON check is rejected here.
                throw new ArgumentException("The provided file data is not a valid XML format.");
            }
        }
    }
}
