 /*
  * Exposes the documents of an envelope as a SmartObject named Document with five methods, and
  * both describes its schema and runs those methods against the DocuSign REST client.
  * DescribeServiceObject adds the properties before the methods, because the helpers that build
  * each method's validation, parameters, inputs and returns look properties up by name. At run
  * time Execute picks a handler by the name of the method being executed, which the base class
  * reads from the first method entry. Each handler reads the set properties and parameters, calls
  * DsClient and appends rows to the shared ResultTable, whose columns come from the service
  * object's properties.
  */
 using System;
 using System.Collections.Generic;
 using System.Data;
 using SourceCode.SmartObjects.Services.DocuSign.Data;
 using SourceCode.SmartObjects.Services.DocuSign.Extensions;
 using SourceCode.SmartObjects.Services.DocuSign.Properties;
 using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
 using SourceCode.SmartObjects.Services.ServiceSDK.Types;
 using ServiceObject = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject;
 
 namespace SourceCode.SmartObjects.Services.DocuSign.ServiceObjects
 {
    /// <summary>
    /// Each instance serves one call: ServiceMethodName, Properties and Parameters all reflect the
    /// service object passed to the constructor.
    /// </summary>
    internal sealed class DocumentServiceObject : BaseServiceObject
    {
        /// <summary>
        /// Property names are used both to build the schema and as keys into the Properties
        /// dictionary and the result table's columns, so the schema and the handlers must use the
        /// same name for each property.
        /// </summary>
        private const string PropFile = "File";
        private const string PropName = "Name";
        private const string PropOrder = "Order";
        private const string PropPages = "Pages";
        private const string PropType = "Type";
        private const string PropId = "ID";
        private const string PropEnvelopeId = "EnvelopeID";
        private const string PropStatus = "Status";

        /// <summary>
        /// Parameter names are matched against the Parameters dictionary of the executing method,
        /// so a rename here must also be made where the parameter is read.
        /// </summary>
        private const string ParamWatermark = "p_Watermark";
        private const string ParamEscapeNonASCII = "p_EscapeNonASCII";
        private const string ParamShowChanges = "p_ShowChanges";
        private const string ParamCertificate = "p_Certificate";

        /// <summary>
        /// Method names are compared in Execute and in every schema helper switch, and the schema
        /// also uses them as method names.
        /// </summary>
        private const string MethodLoad = "Load";
        private const string MethodRemove = "Remove";
        private const string MethodList = "List";
        private const string MethodGetCombined = "GetCombined";
        private const string MethodAdd = "Add";
 
        public DocumentServiceObject(ServiceObject svcObject, IDsContext settings) : base(svcObject, settings) { }

        /// <summary>
        /// Builds the schema only; no DocuSign call is made here, so it can run without valid
        /// settings.
        /// </summary>
        public static ServiceObject DescribeServiceObject()
        {
            var svcObject = new ServiceObject("Document")
            {
                Active = true,
                MetaData = { DisplayName = "Document", Description = "" }
            };

            // Stores the full name of this class in the object's service metadata, alongside the
            // display data set above.
            svcObject.MetaData.ServiceProperties.Add("typeName", typeof(DocumentServiceObject).FullName);
            // Must run before AddMethods, since the method helpers index svcObject.Properties by
            // these names.
            AddProperties(svcObject);
            AddMethods(svcObject);

            return svcObject;
        }

        #region Service Object Assembly
        
        /// <summary>
        /// Every property is added with an empty last argument, and the display text comes from the
        /// resource strings.
        /// </summary>
        private static void AddProperties(ServiceObject svcObj)
        {
            ServiceObjectBuilder.AddProperty(svcObj, PropFile, SoType.File, SoProps.DocumentPropFile, "");
            ServiceObjectBuilder.AddProperty(svcObj, PropName, SoType.Text, SoProps.DocumentPropName, "");
            ServiceObjectBuilder.AddProperty(svcObj, PropOrder, SoType.Number, SoProps.DocumentPropOrder, "");
            ServiceObjectBuilder.AddProperty(svcObj, PropPages, SoType.Number, SoProps.DocumentPropPages, "");
            ServiceObjectBuilder.AddProperty(svcObj, PropType, SoType.Text, SoProps.DocumentPropType, "");
            ServiceObjectBuilder.AddProperty(svcObj, PropId, SoType.Text, SoProps.DocumentPropId, "");
            ServiceObjectBuilder.AddProperty(svcObj, PropEnvelopeId, SoType.Text, SoProps.DocumentPropEnvelopeId, "");
            ServiceObjectBuilder.AddProperty(svcObj, PropStatus, SoType.Text, SoProps.DocumentPropStatus, "");
        }

        /// <summary>
        /// Methods are created in the order Add, List, Load, Remove, GetCombined, and all five pass
        /// their name to the same four helpers, so the switches in those helpers decide what each
        /// method differs in.
        /// </summary>
        private static void AddMethods(ServiceObject svcObject)
        {
            // Add is the only method whose display name is the raw constant rather than a resource
            // string.
            var add = new Method(MethodAdd) 
            {
                MetaData = {DisplayName = MethodAdd}, 
                Type = MethodType.Create,
                Validation = GetRequiredProperties(svcObject, MethodAdd),
                MethodParameters = GetMethodParameters(svcObject, MethodAdd),
                InputProperties = GetInputProperties(svcObject, MethodAdd),
                ReturnProperties = GetReturnProperties(svcObject, MethodAdd)
            };

            svcObject.Methods.Create(add);

            var list = new Method(MethodList)
            {
                MetaData = { DisplayName = SoProps.DocumentMethodList },
                Type = MethodType.List,
                Validation = GetRequiredProperties(svcObject, MethodList),
                MethodParameters = GetMethodParameters(svcObject, MethodList),
                InputProperties = GetInputProperties(svcObject, MethodList),
                ReturnProperties = GetReturnProperties(svcObject, MethodList)
            };

            svcObject.Methods.Create(list);

            var load = new Method(MethodLoad)
            {
                MetaData = { DisplayName = SoProps.DocumentMethodLoad },
                Type = MethodType.Read,
                Validation = GetRequiredProperties(svcObject, MethodLoad),
                MethodParameters = GetMethodParameters(svcObject, MethodLoad),
                InputProperties = GetInputProperties(svcObject, MethodLoad),
                ReturnProperties = GetReturnProperties(svcObject, MethodLoad)
            };

            svcObject.Methods.Create(load);

            var remove = new Method(MethodRemove)
            {
                MetaData = { DisplayName = SoProps.DocumentMethodRemove },
                Type = MethodType.Delete,
                Validation = GetRequiredProperties(svcObject, MethodRemove),
                MethodParameters = GetMethodParameters(svcObject, MethodRemove),
                InputProperties = GetInputProperties(svcObject, MethodRemove),
                ReturnProperties = GetReturnProperties(svcObject, MethodRemove)
            };

            svcObject.Methods.Create(remove);

            var getCombined = new Method(MethodGetCombined)
            {
                MetaData = { DisplayName = SoProps.DocumentMethodGetCombined },
                Type = MethodType.Read,
                Validation = GetRequiredProperties(svcObject, MethodGetCombined),
                MethodParameters = GetMethodParameters(svcObject, MethodGetCombined),
                InputProperties = GetInputProperties(svcObject, MethodGetCombined),
                ReturnProperties = GetReturnProperties(svcObject, MethodGetCombined)
            };

            svcObject.Methods.Create(getCombined);
        }

        /// <summary>
        /// A method missing from the switch gets an empty ReturnProperties collection.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObject, string methodName)
        {
            var result = new ReturnProperties();

            // Load and GetCombined both return only File, so the file bytes reach the caller
            // through that one column.
            switch (methodName)
            {
                case MethodLoad:
                case MethodGetCombined:
                    result.Add(svcObject.Properties[PropFile]);
                    break;

                case MethodList:
                    result.Add(svcObject.Properties[PropId]);
                    result.Add(svcObject.Properties[PropName]);
                    result.Add(svcObject.Properties[PropOrder]);
                    result.Add(svcObject.Properties[PropType]);
                    result.Add(svcObject.Properties[PropPages]);
                    break;

                case MethodAdd:
                    result.Add(svcObject.Properties[PropId]);
                    result.Add(svcObject.Properties[PropOrder]);
                    result.Add(svcObject.Properties[PropStatus]);
                    break;

                case MethodRemove:
                    result.Add(svcObject.Properties[PropStatus]);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Starts every method with EnvelopeID as input; List and GetCombined take nothing else.
        /// </summary>
        private static InputProperties GetInputProperties(ServiceObject svcObject, string methodName)
        {
            var result = new InputProperties
            {
                svcObject.Properties[PropEnvelopeId]
            };

            switch (methodName)
            {
                case MethodLoad:
                case MethodRemove:
                    result.Add(svcObject.Properties[PropId]);
                    break;

                // ID and Order are inputs for Add but not required, so the caller may leave them
                // out.
                case MethodAdd:
                    result.Add(svcObject.Properties[PropId]);
                    result.Add(svcObject.Properties[PropFile]);
                    result.Add(svcObject.Properties[PropOrder]);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Only GetCombined and Load receive parameters; every other method gets an empty
        /// collection.
        /// </summary>
        private static MethodParameters GetMethodParameters(ServiceObject svcObject, string methodName)
        {
            var result = new MethodParameters();


            switch (methodName)
            {
                case MethodGetCombined:
                    ServiceObjectBuilder.AddParameter(result, ParamShowChanges, SoType.YesNo, false, SoProps.DocumentParamShowChanges, "");
                    ServiceObjectBuilder.AddParameter(result, ParamCertificate, SoType.YesNo, false, SoProps.DocumentParamCertificate, "");
                    ServiceObjectBuilder.AddParameter(result, ParamWatermark, SoType.YesNo, false, SoProps.DocumentParamWatermark, "");
                    break;

                case MethodLoad:
                    ServiceObjectBuilder.AddParameter(result, ParamShowChanges, SoType.YesNo, false, SoProps.DocumentParamShowChanges, "");
                    ServiceObjectBuilder.AddParameter(result, ParamEscapeNonASCII, SoType.YesNo, false, SoProps.DocumentParamEscapeNonASCII, "");
                    break;
            }

            return result;
        }

        /// <summary>
        /// EnvelopeID is required for every method, ID as well for Load and Remove, and File as
        /// well for Add.
        /// </summary>
        private static Validation GetRequiredProperties(ServiceObject svcObject, string methodName)
        {
            var result = new Validation();
            var required = new RequiredProperties { svcObject.Properties[PropEnvelopeId] };

            switch (methodName)
            {
                case MethodLoad:
                case MethodRemove:
                    required.Add(svcObject.Properties[PropId]);
                    break;

                case MethodAdd:
                    required.Add(svcObject.Properties[PropFile]);
                    break;
            }

            result.RequiredProperties = required;

            return result;
        }

        #endregion

        /// <summary>
        /// The base class sets ServiceMethodName from Methods[0], so the switch runs the handler
        /// for the method currently executing.
        /// </summary>
        public override DataTable Execute()
        {
            switch (ServiceMethodName)
            {
                case MethodAdd:
                    AddDocument();
                    break;

                case MethodList:
                    ExecuteListDocuments();
                    break;

                case MethodRemove:
                    RemoveDocument();
                    break;

                case MethodLoad:
                    LoadDocument();
                    break;

                case MethodGetCombined:
                    GetDocumentsCombined();
                    break;
            }

            // An unmatched name, or a handler that adds no rows, still returns the table with its
            // columns and zero rows.
            return ResultTable;
        }

        #region Execute Methods
        /// <summary>
        /// Passes the optional ID and Order along with the decoded file to DsClient.AddDocument and
        /// reports the result in one row.
        /// </summary>
        private void AddDocument()
        {
            var envelopeId = Properties.TryGetValue<string>(PropEnvelopeId, true);
            var docId = Properties.TryGetValue<int>(PropId, false);
            var docOrder = Properties.TryGetValue<int>(PropOrder, false);
            
            //Get the file.
            var docFile = new FileProperty {Value = Properties.TryGetValue<string>(PropFile, true)};

            // Empty content, or content equal to "scnull" in any letter case, goes to ThrowHelper
            // before any decoding or REST call.
            if (docFile.Content.Length < 1 || docFile.Content.Equals("scnull", StringComparison.InvariantCultureIgnoreCase))
            {
                ThrowHelper.ThrowEmptyFileException(docFile.FileName);
            }

            // Convert.FromBase64String throws FormatException when Content is not valid base64
            // text.
            var fileContent = Convert.FromBase64String(docFile.Content);

            var result = DsClient.AddDocument(envelopeId, fileContent, docFile.FileName, docId, docOrder);

            var resultRow = ResultTable.NewRow();

            // A null result still adds a row, holding only Status "Failed", so callers must check
            // Status rather than expect an exception.
            if (result != null)
            {
                resultRow.SetValue(PropId, result.DocumentId);
                resultRow.SetValue(PropOrder, result.Order);
                resultRow.SetValue(PropStatus, "Success");
            }
            else
            {
                resultRow.SetValue(PropStatus, "Failed");
            }

            ResultTable.Rows.Add(resultRow);
        }

        /// <summary>
        /// The bool that DeleteDocument returns becomes the text "Success" or "Failed" in the
        /// single result row.
        /// </summary>
        private void RemoveDocument()
        {
            var envelopeId = Properties.TryGetValue<string>(PropEnvelopeId, true);
            var docId = Properties.TryGetValue<int>(PropId, true);

            var resultRow = ResultTable.NewRow();

            resultRow.SetValue(PropStatus, DsClient.DeleteDocument(envelopeId, docId) ? "Success" : "Failed");
           
            ResultTable.Rows.Add(resultRow);
        }
 
        /// <summary>
        /// Adds one row for each document DsClient returns for the envelope.
        /// </summary>
        private void ExecuteListDocuments()
        {
            var envelope = Properties.TryGetValue<string>(PropEnvelopeId, true);

            var documents = DsClient.GetDocuments(envelope);

            // A null list ends the call early and leaves the table without rows, the same outcome
            // as an envelope that has no documents.
            if (documents == null)
            {
                return;
            }

            foreach (var document in documents)
            {
                var resultRow = ResultTable.NewRow();

                resultRow.SetValue(PropId, document.DocumentId);
                resultRow.SetValue(PropName, document.Name);
                resultRow.SetValue(PropOrder, document.Order); 
                resultRow.SetValue(PropPages, document.Pages); 
                // Type is passed through the ToProper extension before it is stored, so this
                // column may differ from the raw value DocuSign returns.
                resultRow.SetValue(PropType, document.Type.ToProper()); 

                ResultTable.Rows.Add(resultRow);
            }
        }

        /// <summary>
        /// Read here as a string, the ID can be passed straight to GetDocument and also used to
        /// build a fallback file name.
        /// </summary>
        private void LoadDocument()
        {
            var docId = Properties.TryGetValue<string>(PropId, true);
            var envelopeId = Properties.TryGetValue<string>(PropEnvelopeId, true);

            // Flags that were never set are left out of Parameters by the base class, so
            // TryGetValue sees them as absent.
            var showChanges = Parameters.TryGetValue<bool>(ParamShowChanges, false);
            var escapeNonASCII = Parameters.TryGetValue<bool>(ParamEscapeNonASCII, false);

            var fileName = string.Empty;

            // fileName is always assigned by the out argument, so the string.Empty above is
            // replaced whatever happens.
            var file = DsClient.GetDocument(envelopeId, docId, out fileName, showChanges, escapeNonASCII);

            //Check if the file name was returned by DocuSign.
            if (string.IsNullOrEmpty(fileName))
            {
                // For example, document ID "2" without a name from DocuSign gives the file name
                // "2.pdf".
                fileName = docId + ".pdf";
            }

            // The File column stores the serialized Value built from FileName and the base64
            // Content, not the raw bytes.
            var fileProp = new FileProperty { FileName = fileName, Content = Convert.ToBase64String(file)};

            var resultRow = ResultTable.NewRow().SetValue(PropFile, fileProp.Value);
           
            ResultTable.Rows.Add(resultRow);
        }

        /// <summary>
        /// Fetches all of the envelope's documents as one combined file with the three optional
        /// flags and returns it in one File row.
        /// </summary>
        private void GetDocumentsCombined()
        {
            var envelopeId = Properties.TryGetValue<string>(PropEnvelopeId, false);

            var showWatermark = Parameters.TryGetValue<bool>(ParamWatermark, false);
            var showCertificate = Parameters.TryGetValue<bool>(ParamCertificate, false);
            var showChanges = Parameters.TryGetValue<bool>(ParamShowChanges, false);

            // The three flags are passed in the order changes, watermark, certificate, which
            // differs from the order they are read above.
            var file = DsClient.GetDocumentsCombined(envelopeId, showChanges, showWatermark, showCertificate);
            
            // Builds the file value by hand in the same name/content XML shape that FileProperty
            // uses, naming it after the envelope, so envelope "abc" gives "abc.pdf".
            var fileProp = new FileProperty { Value = $@"<file><name>{envelopeId + ".pdf"}</name><content>{Convert.ToBase64String(file)}</content></file>"};
            
            var resultRow = ResultTable.NewRow().SetValue(PropFile, fileProp.Value);
            
            ResultTable.Rows.Add(resultRow);
        }
        #endregion


    }
 }
