/*
 * Converts file details entered as SmartObject properties into JSON text and back, so one file or
 * a list of files can travel as a single text value. DescribeServiceObject builds the schema by
 * registering the properties first and then five methods. Each method gets its input, return and
 * required property sets from three helpers that switch on the method name. At run time Execute
 * dispatches on ServiceMethodName. The serialize path builds an ApiFile from the properties and
 * writes its JSON to Serialized_Item or Serialized_Array, while the two deserialize paths parse
 * that JSON and turn each ApiFile back into a result row.
 */
namespace SourceCode.SmartObjects.Services.AssureSign.ServiceObjects
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Xml;
    using Extensions;
    using Hosting.Server.Interfaces;
    using Properties;
    using ServiceSDK.Objects;
    using ServiceSDK.Types;
    using SmartObjects.Services.AssureSign.Interfaces;
    using Models;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// ServiceObject class for the PlaceholderFile ServiceObject
    /// </summary>
    internal class PlaceholderFile : ServiceObjectBase
    {
        /// <summary>
        /// Name given to the ServiceObject built in DescribeServiceObject.
        /// </summary>
        internal const string ServiceObjectName = "PlaceholderFile";
        internal const string FileXmlFormat = "<file><name>{0}</name><content>{1}</content></file>";

        /// <summary>
        /// These strings serve as schema property names, as keys read from the execution
        /// properties, and as result column names, so changing one changes all three uses.
        /// </summary>
        private const string PropFileToUpload = "fileToUpload";
        private const string PropFileName = "fileName";
        private const string PropLocation = "location";
        private const string PropPages = "pages";
        private const string PropData = "data";
        private const string PropParseDocument = "parseDocument";
        private const string PropDynamicDocumentVersion = "dynamicDocumentVersion";
        private const string PropInitialPagesToParse = "initialPagesToParse";
        private const string PropFinalPagesToParse = "finalPagesToParse";
        /// <summary>
        /// Nulls and default values are left out of the JSON, so an ApiFile with no Saved part, or
        /// a Base64File whose ParseDocument is false, produces no key for them; deserializing gives
        /// those members their defaults back.
        /// </summary>
        private readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings
        {
            DefaultValueHandling = DefaultValueHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
        };

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaceholderFile"/> class.
        /// </summary>
        /// <param name="svcServiceObject">The SvcServiceObject.</param>
        /// <param name="settings">The Service Configuration.</param>
        /// <param name="serviceMarshalling">The Service Marshalling.</param>
        /// <param name="serverMarshalling">The Server Marshalling.</param>
        public PlaceholderFile(ServiceObject svcServiceObject, IServiceContext settings, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
            : base(svcServiceObject, settings, serviceMarshalling, serverMarshalling)
        {
        }

        #endregion

        #region Describe

        /// <summary>
        /// Method with all the ServiceObject definitions
        /// </summary>
        /// <returns>A ServiceObject schema definition</returns>
        public static ServiceObject DescribeServiceObject()
        {
            // The object is created active, with its display name taken from the resources.
            ServiceObject serObjPlaceholderFile = new ServiceObject(ServiceObjectName)
            {
                Active = true,
                MetaData =
                            {
                                DisplayName = Resources.PlaceholderFileObject
                            }
            };

            // Stores the full type name of this class as a service property of the schema.
            serObjPlaceholderFile.MetaData.ServiceProperties.Add("typeName", typeof(PlaceholderFile).FullName);
            // Properties are added before methods because the helpers that AddMethods calls look
            // up svcObj.Properties by name.
            AddProperties(serObjPlaceholderFile);
            AddMethods(serObjPlaceholderFile);

            serObjPlaceholderFile.Version = "2.0";

            return serObjPlaceholderFile;
        }

        /// <summary>
        /// Method in charge of creating the Methods to describe in the SmartObject
        /// </summary>
        /// <param name="svcObj">The ServiceObject instance to apply changes to</param>
        private static void AddMethods(ServiceObject svcObj)
        {
            // The method name string must match the case labels in the three helpers and in
            // Execute; a name that matches none gets empty property sets and does nothing in
            // Execute. All five methods are tagged with the same "Serialization" methodType.
            svcObj.Methods.Create(new Method("Serialize")
            {
                MetaData = {
                    DisplayName = Resources.SerializeItemMethodLabel,
                    Description = Resources.SerializeItemMethodDescription

                },
                Type = MethodType.Read,
                Validation = GetRequiredProperties(svcObj, "Serialize"),
                InputProperties = GetInputProperties(svcObj, "Serialize"),
                ReturnProperties = GetReturnProperties(svcObj, "Serialize")
            }).MetaData.ServiceProperties.Add("methodType", "Serialization");
            svcObj.Methods.Create(new Method("Deserialize")
            {
                MetaData = {
                    DisplayName = Resources.DeserializeItemMethodLabel,
                    Description = Resources.DeserializeItemMethodDescription

                },
                Type = MethodType.Read,
                Validation = GetRequiredProperties(svcObj, "Deserialize"),
                InputProperties = GetInputProperties(svcObj, "Deserialize"),
                ReturnProperties = GetReturnProperties(svcObj, "Deserialize")
            }).MetaData.ServiceProperties.Add("methodType", "Serialization");
            // Declared as a List method because ExecuteMethodDeserializeArray adds one result row
            // for each element of the array.
            svcObj.Methods.Create(new Method("DeserializeArray")
            {
                MetaData = {
                    DisplayName = Resources.DeserializeArrayMethodLabel,
                    Description = Resources.DeserializeArrayMethodDescription

                },
                Type = MethodType.List,
                Validation = GetRequiredProperties(svcObj,"DeserializeArray"),
                InputProperties = GetInputProperties(svcObj, "DeserializeArray"),
                ReturnProperties = GetReturnProperties(svcObj, "DeserializeArray")
            }).MetaData.ServiceProperties.Add("methodType", "Serialization");
            // Takes the same file inputs as Serialize, but Execute runs it with addToArray set to
            // true. Without a Serialized_Array input, the result is a one-element JSON array.
            svcObj.Methods.Create(new Method("SerializeItemToArray")
            {
                MetaData = {
                    DisplayName = Resources.SerializeItemToArrayMethodLabel,
                    Description = Resources.SerializeItemToArrayMethodDescription
                },
                Type = MethodType.Read,
                Validation = GetRequiredProperties(svcObj, "SerializeItemToArray"),
                InputProperties = GetInputProperties(svcObj, "SerializeItemToArray"),
                ReturnProperties = GetReturnProperties(svcObj, "SerializeItemToArray")
            }).MetaData.ServiceProperties.Add("methodType", "Serialization");
            // Differs from SerializeItemToArray only in the schema, where Serialized_Array is an
            // input and is required; at run time both take the same path.
            svcObj.Methods.Create(new Method("SerializeAddItemToArray")
            {
                MetaData = {
                    DisplayName = Resources.SerializeAddItemToArrayMethodLabel,
                    Description = Resources.SerializeAddItemToArrayMethodDescription
                },
                Type = MethodType.Read,
                Validation = GetRequiredProperties(svcObj, "SerializeAddItemToArray"),
                InputProperties = GetInputProperties(svcObj, "SerializeAddItemToArray"),
                ReturnProperties = GetReturnProperties(svcObj, "SerializeAddItemToArray")
            }).MetaData.ServiceProperties.Add("methodType", "Serialization");
        }

        /// <summary>
        /// Methods in charge of creating the Properties to describe in the SmartObject
        /// </summary>
        /// <param name="svcObj">The ServiceObject instance to apply changes to</param>
        private static void AddProperties(ServiceObject svcObj)
        {
            // fileToUpload is a File property, but its value is read as a string and parsed as XML
            // in the FileXmlFormat shape. The YesNo and Number properties below are also read as
            // strings and parsed by hand.
            svcObj.Properties.AddProperty(PropFileToUpload, SoType.File, Resources.FileToUploadLabel, Resources.FileToUploadDescription);
            svcObj.Properties.AddProperty(PropFileName, SoType.Text, Resources.FileNameLabel, Resources.FileNameDescription);
            svcObj.Properties.AddProperty(PropLocation, SoType.Text, Resources.FileLocationLabel, Resources.FileLocationDescription);
            svcObj.Properties.AddProperty(PropPages, SoType.Memo, Resources.FilePagesLabel, Resources.FilePagesDescription);
            svcObj.Properties.AddProperty(PropData, SoType.Memo, Resources.FileDataLabel, Resources.FileDataDescription);
            svcObj.Properties.AddProperty(PropParseDocument, SoType.YesNo, Resources.FileParseDocumentLabel, Resources.FileParseDocumentDescription);
            svcObj.Properties.AddProperty(PropDynamicDocumentVersion, SoType.Text, Resources.FileDynamicDocumentVersionLabel, Resources.FileDynamicDocumentVersionDescription);
            svcObj.Properties.AddProperty(PropInitialPagesToParse, SoType.Number, Resources.FileInitialPagesToParseLabel, Resources.FileInitialPagesToParseDescription);
            svcObj.Properties.AddProperty(PropFinalPagesToParse, SoType.Number, Resources.FileFinalPagesToParseLabel, Resources.FileFinalPagesToParseDescription);
            // The two JSON carrier properties are named with literals rather than constants, and
            // the same literals are repeated in the helpers and Execute methods.
            svcObj.Properties.AddProperty("Serialized_Item", SoType.Memo, Resources.SerializedItemLabel, Resources.SerializedItemDescription);
            svcObj.Properties.AddProperty("Serialized_Array", SoType.Memo, Resources.SerializedArrayLabel, Resources.SerializedArrayDescription);
        }

        /// <summary>
        /// Method in charge of returning the Return Properties that we will define for the Method
        /// </summary>
        /// <param name="svcObj">The ServiceObject instance to apply changes to</param>
        /// <param name="methodName">The name of the current Method</param>
        /// <returns>The Return Properties to be synchronized in the GUI</returns>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            ReturnProperties returnProperties = new ReturnProperties();

            // Serialize returns only the single-object JSON, and the two array-serialize methods
            // return only the array JSON. Both deserialize methods return all nine file
            // properties. An unknown name yields an empty set.
            switch (methodName)
            {
                case "Serialize":
                    returnProperties.Add(svcObj.Properties["Serialized_Item"]);
                    break;
                case "SerializeAddItemToArray":
                case "SerializeItemToArray":
                    returnProperties.Add(svcObj.Properties["Serialized_Array"]);
                    break;
                case "Deserialize":
                case "DeserializeArray":
                    returnProperties.Add(svcObj.Properties[PropFileToUpload]);
                    returnProperties.Add(svcObj.Properties[PropFileName]);
                    returnProperties.Add(svcObj.Properties[PropLocation]);
                    returnProperties.Add(svcObj.Properties[PropPages]);
                    returnProperties.Add(svcObj.Properties[PropData]);
                    returnProperties.Add(svcObj.Properties[PropParseDocument]);
                    returnProperties.Add(svcObj.Properties[PropDynamicDocumentVersion]);
                    returnProperties.Add(svcObj.Properties[PropInitialPagesToParse]);
                    returnProperties.Add(svcObj.Properties[PropFinalPagesToParse]);
                    break;
            }

            return returnProperties;
        }

        /// <summary>
        /// Method in charge of returning the Input Properties that we will define for the Method
        /// </summary>
        /// <param name="svcObj">The ServiceObject instance to apply changes to</param>
        /// <param name="methodName">The name of the current Method</param>
        /// <returns>The Input Properties to be synchronized in the GUI</returns>
        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            InputProperties inputProperties = new InputProperties();

            // The serialize methods take the nine file properties, and SerializeAddItemToArray
            // also takes the existing array. Each deserialize method takes only its own JSON
            // property.
            switch (methodName)
            {
                case "Serialize":
                case "SerializeItemToArray":
                    inputProperties.Add(svcObj.Properties[PropFileToUpload]);
                    inputProperties.Add(svcObj.Properties[PropFileName]);
                    inputProperties.Add(svcObj.Properties[PropLocation]);
                    inputProperties.Add(svcObj.Properties[PropPages]);
                    inputProperties.Add(svcObj.Properties[PropData]);
                    inputProperties.Add(svcObj.Properties[PropParseDocument]);
                    inputProperties.Add(svcObj.Properties[PropDynamicDocumentVersion]);
                    inputProperties.Add(svcObj.Properties[PropInitialPagesToParse]);
                    inputProperties.Add(svcObj.Properties[PropFinalPagesToParse]);
                    break;
                case "SerializeAddItemToArray":
                    inputProperties.Add(svcObj.Properties[PropFileToUpload]);
                    inputProperties.Add(svcObj.Properties[PropFileName]);
                    inputProperties.Add(svcObj.Properties[PropLocation]);
                    inputProperties.Add(svcObj.Properties[PropPages]);
                    inputProperties.Add(svcObj.Properties[PropData]);
                    inputProperties.Add(svcObj.Properties[PropParseDocument]);
                    inputProperties.Add(svcObj.Properties[PropDynamicDocumentVersion]);
                    inputProperties.Add(svcObj.Properties[PropInitialPagesToParse]);
                    inputProperties.Add(svcObj.Properties[PropFinalPagesToParse]);
                    inputProperties.Add(svcObj.Properties["Serialized_Array"]);
                    break;
                case "Deserialize":
                    inputProperties.Add(svcObj.Properties["Serialized_Item"]);
                    break;
                case "DeserializeArray":
                    inputProperties.Add(svcObj.Properties["Serialized_Array"]);
                    break;
            }

            return inputProperties;
        }

        /// <summary>
        /// Method in charge of returning the Required Properties that we will define for the Method
        /// </summary>
        /// <param name="svcObj">The ServiceObject instance to apply changes to</param>
        /// <param name="methodName">The name of the current Method</param>
        /// <returns>The Required Properties to be synchronized in the GUI</returns>
        private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            RequiredProperties requiredProperties = new RequiredProperties();

            // fileName is the only required input for the serialize methods. The rule that a
            // location or file content must also be present is enforced at run time in
            // GetApiFileFromExecution rather than here.
            switch (methodName)
            {
                case "Serialize":
                case "SerializeItemToArray":
                    requiredProperties.Add(svcObj.Properties[PropFileName]);
                    break;
                case "SerializeAddItemToArray":
                    requiredProperties.Add(svcObj.Properties[PropFileName]);
                    requiredProperties.Add(svcObj.Properties["Serialized_Array"]);
                    break;
                case "Deserialize":
                    requiredProperties.Add(svcObj.Properties["Serialized_Item"]);
                    break;
                case "DeserializeArray":
                    requiredProperties.Add(svcObj.Properties["Serialized_Array"]);
                    break;
            }

            return new Validation
            {
                RequiredProperties = requiredProperties
            };
        }

        #endregion

        #region Execute

        /// <summary>
        /// This method is called when the SmartObject has been called through a MethodInstance.
        /// </summary>
        /// <returns> A DataTable that contains all the properties defined for the ServiceObject as columns and all it's values filled. </returns>
        public override DataTable Execute()
        {
            // Both array-serialize methods share the same path. An unmatched method name leaves
            // ResultTable untouched.
            switch (this.ServiceMethodName)
            {
                case "Serialize":
                    ExecuteMethodSerialize();
                    break;
                case "SerializeItemToArray":
                case "SerializeAddItemToArray":
                    ExecuteMethodSerialize(addToArray: true);
                    break;
                case "Deserialize":
                    ExecuteMethodDeserialize();
                    break;
                case "DeserializeArray":
                    ExecuteMethodDeserializeArray();
                    break;
            }

            return ResultTable;
        }

        /// <summary>
        /// Creates a serialized form of the input to be used in the FileUpload SmartObject
        /// </summary>
        /// <param name="addToArray">Sets whether it's to add to an existing array of files or to create a new one where this file is the only one</param>
        private void ExecuteMethodSerialize(bool addToArray = false) 
        {
            // Input checks and parsing happen here, so any error is raised before any result is
            // written.
            ApiFile fileObject = GetApiFileFromExecution();

            string serializedFiles;

            if (addToArray)
            {
                // Existing entries go in first and the new file is appended last. For example, an
                // existing "[{A}]" plus file B serializes as "[{A},{B}]".
                List<ApiFile> fileObjects = new List<ApiFile>();

                // A null or empty Serialized_Array is skipped, which is how SerializeItemToArray
                // yields a one-element array.
                if (!string.IsNullOrEmpty(Properties.TryGetValue<string>("Serialized_Array")))
                    try
                    {
                        // Syntax errors from JArray.Parse, including text that is not an array,
                        // and conversion errors from ToObject are both JsonException types, so the
                        // catch below handles both.
                        var existingFileObjects = JArray.Parse(Properties.TryGetValue<string>("Serialized_Array")).ToObject<ApiFile[]>();
                        // An existing "[]" adds nothing, leaving only the new file.
                        if (existingFileObjects.Count() > 0)
                            fileObjects.AddRange(existingFileObjects);
                    }
                    catch (JsonException)
                    {
                        // Reports the bad input using the property name and the object's display
                        // name.
                        ThrowHelper.ThrowGenericException(
                            string.Format(
                                Errors.InvalidArrayJsonFormatException,
                                "Serialized_Array",
                                Resources.PlaceholderFileObject
                            )
                        );
                    }

                fileObjects.Add(fileObject);

                // Serialized as an array even when it holds one file, so the output fits
                // DeserializeArray and the next SerializeAddItemToArray call.
                serializedFiles = JsonConvert.SerializeObject(fileObjects.ToArray(), serializerSettings);
            }
            else
            {
                // A single file is serialized as a bare JSON object, not wrapped in an array.
                // Deserialize expects an object and DeserializeArray expects an array, so passing
                // one the other's value fails to parse.
                serializedFiles = JsonConvert.SerializeObject(fileObject, serializerSettings);
            }

            // The result table is initialized before any row is created from it, and properties
            // are bound after the row is added. The two deserialize paths keep the same order.
            ServiceObject.Properties.InitResultTable();

            DataRow serializedRow = ResultTable.NewRow();
            // The column follows addToArray, matching the return property that each method
            // declares.
            serializedRow.SetValue(addToArray ? "Serialized_Array" : "Serialized_Item", serializedFiles);
            ResultTable.Rows.Add(serializedRow);

            ServiceObject.Properties.BindPropertiesToResultTable();
        }

        /// <summary>
        /// Deserializes the input to be used back in the File SmartObject
        /// </summary>
        private void ExecuteMethodDeserialize()
        {
            ApiFile fileObject = null;

            try
            {
                // JObject.Parse accepts only a JSON object, so an array from Serialized_Array ends
                // in the catch below.
                fileObject = JObject.Parse(Properties.TryGetValue<string>("Serialized_Item")).ToObject<ApiFile>();
            }
            catch (JsonException)
            {
                ThrowHelper.ThrowGenericException(
                    string.Format(
                        Errors.InvalidJsonFormatException,
                        "Serialized_Item",
                        Resources.PlaceholderFileObject
                        )
                    );
            }

            ServiceObject.Properties.InitResultTable();

            // Exactly one row is produced.
            ResultTable.Rows.Add(GetFileDataRow(fileObject));

            ServiceObject.Properties.BindPropertiesToResultTable();
        }

        /// <summary>
        /// Deserializes the input array to be used back in the File SmartObject
        /// </summary>
        private void ExecuteMethodDeserializeArray()
        {
            // Starts as an empty array, so nothing is iterated unless parsing succeeds.
            ApiFile[] fileObjects = new ApiFile[0];

            try
            {
                // "[]" parses to an empty array and produces a result table with no rows.
                fileObjects = JArray.Parse(Properties.TryGetValue<string>("Serialized_Array")).ToObject<ApiFile[]>();
            }
            catch (JsonException)
            {
                ThrowHelper.ThrowGenericException(
                    string.Format(
                        Errors.InvalidArrayJsonFormatException,
                        "Serialized_Array",
                        Resources.PlaceholderFileObject
                    )
                );
            }

            ServiceObject.Properties.InitResultTable();

            // Rows keep the order of the JSON array.
            foreach (var fileObject in fileObjects)
            {
                ResultTable.Rows.Add(GetFileDataRow(fileObject));
            }

            ServiceObject.Properties.BindPropertiesToResultTable();
        }

        /// <summary>
        /// Extracts the file data from the SmartObject execution properties and combines those in the internal model
        /// </summary>
        /// <returns>An Internal model representation of the file to be uploaded and/or saved somewhere.</returns>
        private ApiFile GetApiFileFromExecution()
        {
            // Expected as XML in the FileXmlFormat shape when a file is supplied.
            string fileDataXml = Properties.TryGetValue<string>(PropFileToUpload);

         
            string fileName = Properties.TryGetValue<string>(PropFileName);
            string fileLocation = Properties.TryGetValue<string>(PropLocation);
            string filePages = Properties.TryGetValue<string>(PropPages);

            // Every value is read as a string, including the YesNo and Number properties, which
            // are parsed further down.
            string fileData = Properties.TryGetValue<string>(PropData);
            string parseDocument = Properties.TryGetValue<string>(PropParseDocument);
            string dynamicDocumentVersion = Properties.TryGetValue<string>(PropDynamicDocumentVersion);
            string initialPagesToParse = Properties.TryGetValue<string>(PropInitialPagesToParse);
            string finalPagesToParse = Properties.TryGetValue<string>(PropFinalPagesToParse);          

            // The saved-file part exists only when a location is given. Name and pages attach to
            // it only in that case.
            SavedFile savedFile = null;

            if (!string.IsNullOrEmpty(fileLocation))
            {
                savedFile = new SavedFile() { Location = fileLocation };

                // fileName also serves as the upload name below, unless XML content replaces it.
                if (!string.IsNullOrEmpty(fileName))
                {
                    savedFile.FileName = fileName;
                }

                if (!string.IsNullOrEmpty(filePages))
                {
                    try
                    {
                        // pages must be a JSON array of RenderedPage objects. "[]" gives an empty
                        // page array.
                        savedFile.Pages = JArray.Parse(filePages).ToObject<RenderedPage[]>();
                    }
                    catch (JsonException)
                    {
                        ThrowHelper.ThrowGenericException(
                            string.Format(
                                Errors.MultiplePagesValueParseException,
                                PropPages)
                            );
                    }
                }
            }

            // The upload part is built when either the raw data or the XML file value is present.
            Base64File fileToUpload = null;

            if (!string.IsNullOrEmpty(fileData) || !string.IsNullOrEmpty(fileDataXml))
            {

                // When XML is given, its name and content override fileName and data. For example,
                // fileName "a.pdf" with an XML name of "b.pdf" gives an upload named "b.pdf",
                // while savedFile.FileName, already set, stays "a.pdf".
                if (!string.IsNullOrEmpty(fileDataXml))
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(fileDataXml);
                    fileName = xmlDocument.SelectSingleNode("file//name").InnerText;
                    fileData = xmlDocument.SelectSingleNode("file//content").InnerText;
                }

                // Both content and name must be non-empty. An XML value with an empty name element
                // reaches this check.
                if (string.IsNullOrEmpty(fileData) || string.IsNullOrEmpty(fileName))
                {
                    ThrowHelper.ThrowGenericException(Errors.PlaceholderFileUploadException);
                }

                fileToUpload = new Base64File()
                {
                    Data = fileData,
                    FileName = fileName
                };
                // bool.Parse accepts "True" or "false" in any case, with surrounding whitespace.
                // Values such as "1" or "yes" raise FormatException and end in the error below.
                if (!string.IsNullOrEmpty(parseDocument))
                {
                    try
                    { fileToUpload.ParseDocument = bool.Parse(parseDocument); }
                    catch (FormatException)
                    { ThrowHelper.ThrowGenericException(string.Format(Errors.BooleanValueParseException, parseDocument, PropParseDocument)); }

                    // The page range and document version are read only when parsing is on.
                    // Otherwise they are ignored even if supplied.
                    if (fileToUpload.ParseDocument)
                    {
                        if (!string.IsNullOrEmpty(dynamicDocumentVersion))
                        {
                            fileToUpload.DynamicDocumentVersion = dynamicDocumentVersion;
                        }
                        if (!string.IsNullOrEmpty(initialPagesToParse))
                        {
                            try
                            {
                                // A non-numeric value such as "abc" raises FormatException and is
                                // reported with the property name.
                                fileToUpload.InitialPagesToParse = int.Parse(initialPagesToParse);
                            }
                            catch (FormatException)
                            {
                                ThrowHelper.ThrowGenericException(string.Format(Errors.PositiveIntegerException, initialPagesToParse, PropInitialPagesToParse));
                            }
                        }
                        if (!string.IsNullOrEmpty(finalPagesToParse))
                        {
                            try
                            {
                                fileToUpload.FinalPagesToParse = int.Parse(finalPagesToParse);
                            }
                            catch (FormatException)
                            {
                                ThrowHelper.ThrowGenericException(string.Format(Errors.PositiveIntegerException, finalPagesToParse, PropFinalPagesToParse));
                            }
                        }
                    }
                }


            }
      

            // At least one part is needed. For example, supplying only fileName builds neither
            // part and ends here.
            if (savedFile == null && fileToUpload == null)
            {
                ThrowHelper.ThrowGenericException(Errors.PlaceholderFileInputException);
            }

            // A part that was not built stays null and is left out of the JSON by
            // serializerSettings.
            var apiFile = new ApiFile();

            if (fileToUpload != null)
                apiFile.FileToUpload = fileToUpload;

            if (savedFile != null)
                apiFile.Saved = savedFile;

            return apiFile;
        }

        /// <summary>
        /// Creates the DataRow to be used in the result DataTable from an internal representation of a file
        /// </summary>
        /// <param name="file">An internal representation of a file</param>
        /// <returns>The created DataRow</returns>
        private DataRow GetFileDataRow(ApiFile file)
        {
            // The XML file value is rebuilt only when there is upload content. Otherwise the
            // column gets null.
            string fileDataXml = null;
            if (file.FileToUpload != null)
                fileDataXml = string.Format(FileXmlFormat, file.FileToUpload.FileName, file.FileToUpload.Data);

            DataRow newItemRow = ResultTable.NewRow();
            newItemRow.SetValue(PropFileToUpload, fileDataXml);
            // The saved file's name wins over the upload name. For example, saved "a.pdf" and
            // upload "b.pdf" give "a.pdf", and with no saved part the upload name is used.
            newItemRow.SetValue(PropFileName, file.Saved?.FileName ?? file.FileToUpload?.FileName);
            newItemRow.SetValue(PropLocation, file.Saved?.Location);
            // Json.NET serializes a null page list as the text "null", so a file with no saved
            // pages gets "null" here rather than an empty value.
            newItemRow.SetValue(PropPages, JsonConvert.SerializeObject(file.Saved?.Pages));

            newItemRow.SetValue(PropData, file.FileToUpload?.Data);
            // These upload settings come out as null when the file has no upload part.
            newItemRow.SetValue(PropParseDocument, file.FileToUpload?.ParseDocument);
            newItemRow.SetValue(PropDynamicDocumentVersion, file.FileToUpload?.DynamicDocumentVersion);
            newItemRow.SetValue(PropInitialPagesToParse, file.FileToUpload?.InitialPagesToParse);
            newItemRow.SetValue(PropFinalPagesToParse, file.FileToUpload?.FinalPagesToParse);
         
            return newItemRow;
        }

        #endregion
    }
}
