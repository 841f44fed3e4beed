/*
 * Builds a client proxy assembly at run time from a WSDL document and adds hooks so callers can
 * inject HTTP headers, a bearer token and keep-alive behaviour. BuildAssemblyFromWsdl feeds the
 * WSDL, plus either its live imports (fetched recursively by GetServiceDescription) or the imports
 * and schemas saved earlier in the service metadata, into a ServiceDescriptionImporter. The
 * importer produces a CodeDOM namespace. The generated proxy type is then extended with extra
 * fields, setter methods and overrides of GetWebRequest and GetWebResponse, all written as CodeDOM
 * trees by the private Generate helpers. The result is compiled in memory with the C# provider.
 * The Base64 helpers let fetched WSDL bytes be stored as strings and replayed later as streams.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Collections.Specialized;
using SCExtensions = SourceCode.SmartObjects.Services.Endpoints.WebService.Extensions.ServiceInstanceExtensions;

namespace SourceCode.SmartObjects.Services.Endpoints.WebService
{
    /// <summary>
    /// Holds no state of its own beyond the broker and log list, so each BuildAssemblyFromWsdl call
    /// starts from a fresh importer and compile unit.
    /// </summary>
    class ProxyAssemblyCreator
    {
        #region Fields

        /// <summary>
        /// These constants give the names of the members injected into the generated proxy.
        /// HttpHeadersField and OAuthTokenProperty are private fields, GetWebHeaderCollection,
        /// SetHttpHeadersMethod and SetOAuthTokenMethod are public methods, and
        /// HttpHeadersParameter is a parameter name, so code that calls the compiled proxy can look
        /// them up by these strings.
        /// </summary>
        public const string HttpHeadersField = "_httpHeaders";
        public const string WebHeaderCollection = "_webHeaderCollection ";
        public const string GetWebHeaderCollection = "GetWebHeaderCollection";
        public const string SetHttpHeadersMethod = "SetHttpHeadersMethod";
        public const string SetOAuthTokenMethod = "SetOAuthToken";
        public const string OAuthTokenProperty = "_OAuthToken";
        public const string HttpHeadersParameter = "httpHeaders";

        /// <summary>
        /// Source of the settings read here: SaveMetadata, KeepAlive, WSDLLocation and the Service
        /// whose MetadataSchemas are read and written.
        /// </summary>
        public readonly WebServiceBroker _webServiceBroker;
        /// <summary>
        /// Passed on to the WSDL fetching extension, so messages it records land in the caller's
        /// list.
        /// </summary>
        public List<LogMessage> _messagesToLog;

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the arguments as given, with no null checks; a null broker fails only at the
        /// first BuildAssemblyFromWsdl call.
        /// </summary>
        public ProxyAssemblyCreator(WebServiceBroker webServiceBroker, List<LogMessage> messagesToLog)
        {
            _webServiceBroker = webServiceBroker;
            _messagesToLog = messagesToLog;
        }

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Builds the assembly based on the WSDL.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="IsDescribeSchema">is Describe schema.</param>
        /// <param name="WSDLLocation">The URI.</param>
        /// <returns></returns>
        public Assembly BuildAssemblyFromWsdl(Stream stream, string assemblyName, bool IsDescribeSchema, string WSDLLocation)
        {
            #region Imports WSDL

            // The same importer collects every service description and schema before a single
            // Import call turns them all into code.
            ServiceDescriptionImporter serviceDescriptionImporter = new ServiceDescriptionImporter();
            // Replay path. When metadata is saved and this is not a describe run, imports are not
            // fetched again. The WSDL, the Base64 copies of imported WSDLs stored by an earlier
            // describe run, and the serialized schemas are loaded from metadata instead.
            if (_webServiceBroker.SaveMetadata && !IsDescribeSchema)
            {
                // Reads the stream from its current position; the stream is not rewound or
                // disposed here.
                serviceDescriptionImporter.AddServiceDescription(ServiceDescription.Read(stream), null, null);

                // Reading imported WSDLs from SmartOject
                if(_webServiceBroker.Service.MetadataSchemas.ImportedWSDLBase64List != null)
                {
                    foreach (var wsdlBase64 in _webServiceBroker.Service.MetadataSchemas.ImportedWSDLBase64List)
                    {
                        // Each stored string is decoded to a fresh MemoryStream, so the bytes
                        // parsed are exactly those captured by GetServiceDescription.
                        serviceDescriptionImporter.AddServiceDescription(ServiceDescription.Read(ReadBase64ToStream(wsdlBase64)), null, null);
                    }
                }
        
                // Reading serialized schemas from SmartObject
                XmlSchemas serializedSchemas = SerializationUtil.FromXml<XmlSchemas>(_webServiceBroker.Service.MetadataSchemas.SerializedSchemas);

                // When the stored schema XML deserializes to null, no extra schemas are added and
                // import relies on the WSDL documents alone.
                if (serializedSchemas != null)
                {
                    foreach (XmlSchema schema in serializedSchemas)
                    {
                        serviceDescriptionImporter.Schemas.Add(schema);
                    }
                }
            }
            else
            {
                // Live path. Reads the WSDL and follows its imports recursively; a null set makes
                // this the root call with an empty visited-location set.
                GetServiceDescription(serviceDescriptionImporter, stream, IsDescribeSchema, WSDLLocation, null);
                
                // Saves the importer's full schema set after all imports have been walked, so a
                // later replay run has the same types.
                if (_webServiceBroker.SaveMetadata)
                {        
                    _webServiceBroker.Service.MetadataSchemas.SerializedSchemas = SerializationUtil.ToXml(serviceDescriptionImporter.Schemas);
                }
            }

            // Client style makes the importer emit a proxy class; GenerateProperties emits
            // properties rather than public fields on data types.
            serviceDescriptionImporter.Style = ServiceDescriptionImportStyle.Client;
            serviceDescriptionImporter.CodeGenerationOptions = CodeGenerationOptions.GenerateProperties;

            CodeNamespace codeNamespace = new CodeNamespace();
            CodeCompileUnit codeCompileUnit = new CodeCompileUnit();

            codeCompileUnit.Namespaces.Add(codeNamespace);

            ServiceDescriptionImportWarnings importWarnings;

            // Import fills codeNamespace with the proxy and data types and may add assembly
            // references to the compile unit.
            importWarnings = serviceDescriptionImporter.Import(codeNamespace, codeCompileUnit);
            // Only these four exact values end the build with a null result. Any other value,
            // including no warnings, carries on to compilation.
            switch (importWarnings)
            {
                case ServiceDescriptionImportWarnings.NoCodeGenerated:
                case ServiceDescriptionImportWarnings.RequiredExtensionsIgnored:
                case ServiceDescriptionImportWarnings.NoMethodsGenerated:
                case ServiceDescriptionImportWarnings.SchemaValidation:
                    // We received complete failure
                    return null;
            }
            #endregion

            #region CompilerParameters

            // The DLL names are resolved by the compiler from its default locations, while the
            // XElement and Uri assemblies are added by full path taken from the loaded assembly.
            CompilerParameters cSharpCompilerParameters = new CompilerParameters();

            cSharpCompilerParameters.ReferencedAssemblies.Add("System.Data.dll");
            cSharpCompilerParameters.ReferencedAssemblies.Add("System.Web.Services.dll");
            cSharpCompilerParameters.ReferencedAssemblies.Add("System.Xml.dll");

            cSharpCompilerParameters.ReferencedAssemblies.Add(typeof(System.Xml.Linq.XElement).Module.Assembly.Location);

            /* SCEXP-5573 Add references for HTTP/1.1 support */
            AddAssemblyReference(typeof(Uri).Assembly, cSharpCompilerParameters.ReferencedAssemblies);

            // Compiler Optimization
            cSharpCompilerParameters.CompilerOptions = "/optimize";

            cSharpCompilerParameters.GenerateInMemory = true;
            // The output name is placed in the directory of the compiler's temp files; the finally
            // block deletes this path once compilation ends.
            cSharpCompilerParameters.OutputAssembly = Path.Combine(System.IO.Path.GetDirectoryName(cSharpCompilerParameters.TempFiles.BasePath), assemblyName);

            #endregion

            #region Compile Unit Handling with C#
            CodeDomProvider cSharpCodeDomProvider = null;
            try
            {
                // Created inside the try so the finally block disposes it even when code
                // generation or compilation throws.
                cSharpCodeDomProvider = CodeDomProvider.CreateProvider("CSharp");

				// Finds the proxy class: the first generated type with a base type whose name
				// starts with System.Web.Services.Protocol. First throws InvalidOperationException
				// when the importer produced no such type, and only that one type receives the
				// members added below.
				var protoType = codeNamespace.Types.Cast<CodeTypeDeclaration>()
					.SelectMany(item => item.BaseTypes.Cast<CodeTypeReference>(), (item, nestedItem) => new { item, nestedItem })
					.Where(i => i.nestedItem.BaseType.StartsWith("System.Web.Services.Protocol")).Select(i => i.item).First();

				// The generated private string field that holds the bearer token; it starts as
				// null, so no Authorization header is sent until SetOAuthToken is called.
				var headerField = new CodeMemberField(new CodeTypeReference(typeof(string)), OAuthTokenProperty) {Attributes = MemberAttributes.Private};
                protoType.Members.Add(headerField);

                var fieldRefExpression = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), OAuthTokenProperty);

                // Emits public void SetOAuthToken(string OAuthToken) { this._OAuthToken =
                // OAuthToken; }.
                var setOAuthTokenMethod = new CodeMemberMethod {Name = SetOAuthTokenMethod, Attributes = MemberAttributes.Public};
                protoType.Members.Add(setOAuthTokenMethod);
                var declExpress = new CodeParameterDeclarationExpression(typeof(string), "OAuthToken");
                setOAuthTokenMethod.Parameters.Add(declExpress);
                setOAuthTokenMethod.Statements.Add(new CodeAssignStatement(fieldRefExpression, new CodeArgumentReferenceExpression("OAuthToken")));

                // Adds the header dictionary field and its setter; the returned this._httpHeaders
                // reference is reused in the GetWebRequest body.
                var headerFieldRef = GenerateSetHttpHeadersMethod(protoType);

                // The override of GetWebRequest is built in this order: call
                // base.GetWebRequest(uri), copy the custom headers, optionally turn off
                // keep-alive, then add the bearer header and return the request.
                var protGetWebReqMember = new CodeMemberMethod { Name = "GetWebRequest", Attributes = MemberAttributes.Family | MemberAttributes.Override, ReturnType = new CodeTypeReference(typeof(WebRequest)) };

                protoType.Members.Add(protGetWebReqMember);
                CodeParameterDeclarationExpression codeParamDeclExprs = new CodeParameterDeclarationExpression(typeof(Uri), "uri");
                protGetWebReqMember.Parameters.Add(codeParamDeclExprs);

                // Every later generated statement refers to this local by the name request,
                // including the helpers GenerateAddHttpHeader and
                // GenerateAddWithoutValidateHttpHeader.
                protGetWebReqMember.Statements.Add(new CodeVariableDeclarationStatement(typeof(WebRequest), "request", new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), "GetWebRequest", new CodeArgumentReferenceExpression("uri"))));

                // Emits the loop that copies each dictionary entry onto request.Headers; it is
                // skipped when SetHttpHeadersMethod was never called or was given null.
                var codeConditionStatement = GenerateIfHttpHeaderStatement(headerFieldRef);
                
                protGetWebReqMember.Statements.Add(codeConditionStatement);

                // The keep-alive block is emitted only when the broker setting is off, so with
                // KeepAlive on the generated request keeps its default.
                if (!_webServiceBroker.KeepAlive)
                    SetKeepAliveToFalse(protGetWebReqMember);

                // Generates if (string.IsNullOrEmpty(this._OAuthToken)) return request; else
                // request.Headers.Add("Authorization", string.Concat("Bearer ",
                // this._OAuthToken)).
                var outerCodeConditionStatement = new CodeConditionStatement();
                outerCodeConditionStatement.Condition = new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(typeof(string)), "IsNullOrEmpty"), fieldRefExpression);
                var codeMethodReturnStatement = new CodeMethodReturnStatement(new CodeVariableReferenceExpression("request"));
                outerCodeConditionStatement.TrueStatements.Add(codeMethodReturnStatement);
                // Example: after SetOAuthToken("abc") the request carries Authorization: Bearer
                // abc. Unlike the custom headers, this goes through the public Headers.Add with
                // its normal validation.
                outerCodeConditionStatement.FalseStatements.Add(GenerateAddHttpHeader(new CodePrimitiveExpression("Authorization"), new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(typeof(string)), "Concat"), new CodePrimitiveExpression("Bearer "), fieldRefExpression)));

                protGetWebReqMember.Statements.Add(outerCodeConditionStatement);
                // The same return statement object is added again so the method also returns after
                // the else branch adds the header.
                protGetWebReqMember.Statements.Add(codeMethodReturnStatement);



                #region overrides the GetWebResponse
                // Adds the response header capture described in GenerateOverrideGetWebResponse.
                GenerateOverrideGetWebResponse(protoType);
                #endregion

                /** 
                 * Remove the System.dll assembly from the compile unit.
                 */
                codeCompileUnit.ReferencedAssemblies.Remove("System.dll");

                // Before this call the System.dll entry the importer put on the compile unit is
                // removed, so System is referenced only through the full path added by
                // AddAssemblyReference.
                CompilerResults compilerResults = cSharpCodeDomProvider.CompileAssemblyFromDom(cSharpCompilerParameters, codeCompileUnit);

                // Each entry is formatted as "<resource text>: <number> - <text>" on its own line,
                // and all of them are thrown together in one exception instead of returning an
                // assembly.
                if (compilerResults.Errors.Count > 0)
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (CompilerError err in compilerResults.Errors)
                    {
                        builder.AppendFormat("{0}: {1} - {2}", Properties.Resources.CompileError, err.ErrorNumber, err.ErrorText);
                        builder.AppendLine();
                    }
                    throw new Exception(builder.ToString());
                }
                // The assembly was generated in memory, so it stays usable after the finally block
                // deletes the output file.
                return compilerResults.CompiledAssembly;
            }
            finally
            {
                // Runs on success and on every failure path, after the return value has been
                // computed.
                if (cSharpCodeDomProvider != null)
                    cSharpCodeDomProvider.Dispose();

                // File.Delete does not throw when the file does not exist, so this also holds when
                // compilation produced no file.
                File.Delete(cSharpCompilerParameters.OutputAssembly);
            }

            #endregion
        }

        /* SCEXP-5573 Execute userWebRequest.KeepAlive = false after every GetWebRequest() call */
        private void SetKeepAliveToFalse(CodeMemberMethod protGetWebReqMember)
        {
            // Generates if (request.GetType().FullName == "System.Net.HttpWebRequest") {
            // HttpWebRequest httpWebRequest = (HttpWebRequest)request; httpWebRequest.KeepAlive =
            // false; }.
            var type = typeof(HttpWebRequest);
            var httpWebReqRef = new CodeVariableReferenceExpression("request");
            var httpWebRequestVarCond = new CodeConditionStatement();

            // The test compares the exact runtime type name, so request objects of any other type,
            // including derived types, keep their KeepAlive value.
            httpWebRequestVarCond.Condition = new CodeBinaryOperatorExpression(
                new CodeFieldReferenceExpression(new CodeMethodInvokeExpression(httpWebReqRef, "GetType"), "FullName"),
                CodeBinaryOperatorType.IdentityEquality,
                new CodePrimitiveExpression(type.FullName)
            );


            // The cast is declared only inside the true branch, so it never runs on a request of
            // another type.
            var httpWebRequestVar = new CodeVariableDeclarationStatement(type, "httpWebRequest", new CodeCastExpression(type, httpWebReqRef));
            httpWebRequestVarCond.TrueStatements.Add(httpWebRequestVar);

            var httpWebRequestVarRef = new CodeVariableReferenceExpression(httpWebRequestVar.Name);

            httpWebRequestVarCond.TrueStatements.Add(
                new CodeAssignStatement(new CodePropertyReferenceExpression(httpWebRequestVarRef, "KeepAlive"), new CodePrimitiveExpression(false))
            );

            protGetWebReqMember.Statements.Add(httpWebRequestVarCond);
        }
        #endregion

        #region Private

        /// <summary>
        /// Reads one WSDL, adds it and its type schemas to the importer, then recurses into each
        /// import location. Locations are tracked case-insensitively in descriptionLocations, which
        /// is shared across the whole recursion. Example: A imports B and B imports A. A is added;
        /// B is fetched and added; B's import of A is already in the set and is skipped, so the
        /// cycle ends.
        /// </summary>
        private void GetServiceDescription(ServiceDescriptionImporter importer, Stream stream, bool IsDescribeSchema, string WSDLLocation, HashSet<string> descriptionLocations = null)
        {
            // Only the root call arrives with null; recursive calls pass the same set down.
            if (descriptionLocations == null)
            {
                descriptionLocations = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            }
            // A location already seen, by a sibling branch or a cycle, is not read a second time.
            if (!descriptionLocations.Add(WSDLLocation))
            {
                return;
            }
            // Parsing errors here propagate at the root call; in recursive calls they are
            // swallowed by the catch around each import.
            ServiceDescription serviceDescription = ServiceDescription.Read(stream);
            importer.AddServiceDescription(serviceDescription, null, null);

            // Adds schemas from the description's types section; the broker's own WSDL location is
            // passed, not the location of this document.
            SCExtensions.AddTypesSchemas(_webServiceBroker.Service, serviceDescription, importer, _webServiceBroker.WSDLLocation);

            if (serviceDescription.Imports != null)
                foreach (Import import in serviceDescription.Imports)
                    try
                    {
                        // Any exception from fetching, reading or recursing into an import is
                        // caught by the empty catch below, so that import is dropped and the loop
                        // moves to the next one.
                        if (descriptionLocations.Contains(import.Location))
                        {
                            continue;
                        }
                        // One import location may yield several streams, and each is parsed as a
                        // separate description under the same location.
                        var importedStreams = SCExtensions.GetWSDLStreams(_webServiceBroker.Service, import.Location, _messagesToLog, "WebServiceBroker");
                        foreach (var importedStream in importedStreams)
                        {
                            // The stream is read fully into Base64 so that the same bytes can be
                            // stored in metadata for replay and parsed now from a fresh stream.
                            string base64 = ReadStreamToBase64(importedStream);
                            if(_webServiceBroker.SaveMetadata)
                            {
                                _webServiceBroker.Service.MetadataSchemas.ImportedWSDLBase64List.Add(base64);
                            }
                        
                            // The recursive call adds import.Location to the set. When one
                            // location yields several streams, the later ones find it already
                            // present and return at once.
                            GetServiceDescription(importer, ReadBase64ToStream(base64), IsDescribeSchema, import.Location, descriptionLocations);
                        }
                    }
                    catch { }
        }

        /// <summary>
        /// Builds the expression request.Headers.Add(key, value) for the generated code; the caller
        /// must use it inside a method that declares a local named request.
        /// </summary>
        private static CodeMethodInvokeExpression GenerateAddHttpHeader(CodeExpression key, CodeExpression value)
        {
            return new CodeMethodInvokeExpression(
                new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("request"), "Headers"),
                "Add",
                key, value
            );
        }

        /**
         * This method will generate a code snippet providing the header overrides.
         * 
         * This is done in a strange way such that we do not need to reference the
         * .Net 1.1 assembly directly. In code it looks as follows:-
         * 
         * BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Instance
         * Type headersCollectionType = request.Headers.GetType();
         * MethodInfo methodInfo = headersCollectionType.GetMethod("AddWithoutValidate", bindingFlags);
         * object[] objects = new object[2];
         * objects[0] = key;
         * objects[1] = value;
         * methodInfo.Invoke(request.Headers, objects);
         */
        private static void GenerateAddWithoutValidateHttpHeader(CodeStatementCollection codeStatementCollection, CodeExpression key, CodeExpression value)
        {
            // Every generated statement is added to the given collection in order. Inside the
            // header loop they are declared again on each pass, which is legal because the loop
            // body is its own scope.
            CodeVariableDeclarationStatement codeVarDeclStatement = new CodeVariableDeclarationStatement(
                typeof(BindingFlags),
                "bindingFlags",
                new CodeBinaryOperatorExpression(
                    new CodePropertyReferenceExpression(
                        new CodeTypeReferenceExpression("System.Reflection.BindingFlags"),
                        BindingFlags.NonPublic.ToString()),
                    CodeBinaryOperatorType.BitwiseOr,
                    new CodePropertyReferenceExpression(
                        new CodeTypeReferenceExpression("System.Reflection.BindingFlags"),
                        BindingFlags.Instance.ToString()
                    )
                )
            );

            codeStatementCollection.Add(codeVarDeclStatement);

            // The collection type is taken at run time of the proxy, so the private method is
            // looked up on whatever class request.Headers actually is.
            codeVarDeclStatement = new CodeVariableDeclarationStatement(
                typeof(Type),
                "headersCollectionType",
                new CodeMethodInvokeExpression(
                    new CodePropertyReferenceExpression(
                        new CodeVariableReferenceExpression("request"),
                        "Headers"
                    ),
                    "GetType"
                )
            );

            codeStatementCollection.Add(codeVarDeclStatement);

            // GetMethod returns null when that class has no non-public instance
            // AddWithoutValidate, and the Invoke call below then throws.
            CodeVariableDeclarationStatement methodInfo = new CodeVariableDeclarationStatement(
                typeof(MethodInfo),
                "methodInfo",
                new CodeMethodInvokeExpression(
                    new CodeVariableReferenceExpression("headersCollectionType"),
                    "GetMethod",
                    new CodePrimitiveExpression("AddWithoutValidate"),
                    new CodeArgumentReferenceExpression("bindingFlags")
                )
            );

            codeStatementCollection.Add(methodInfo);

            // The two-element array matches the key and value parameters passed to
            // AddWithoutValidate through Invoke.
            CodeVariableDeclarationStatement codeObjectArrayVarDeclStatement = new CodeVariableDeclarationStatement(
                typeof(object[]),
                "objects",
                new CodeArrayCreateExpression(typeof(object[]), 2)
            );

            codeStatementCollection.Add(codeObjectArrayVarDeclStatement);

            CodeAssignStatement arrayAssign = new CodeAssignStatement(
                new CodeArrayIndexerExpression(
                    new CodeVariableReferenceExpression("objects"),
                    new CodePrimitiveExpression(0)
                ),
                key);

            codeStatementCollection.Add(arrayAssign);

            arrayAssign = new CodeAssignStatement(
                new CodeArrayIndexerExpression(
                    new CodeVariableReferenceExpression("objects"),
                    new CodePrimitiveExpression(1)
                ),
                value);

            codeStatementCollection.Add(arrayAssign);

            // Invokes the method on request.Headers itself, so the header is added to the outgoing
            // request and skips the checks that the public Add performs.
            CodeMethodInvokeExpression codeMethodInvokeExpr = new CodeMethodInvokeExpression(
                new CodeVariableReferenceExpression("methodInfo"),
                "Invoke",
                new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("request"), "Headers"),
                new CodeVariableReferenceExpression("objects")
            );

            codeStatementCollection.Add(codeMethodInvokeExpr);
        }

        /// <summary>
        /// Emits a public method GetWebHeaderCollection() that returns the header field filled by
        /// the GetWebResponse override. It returns null until a response has been received.
        /// </summary>
        private static void GenerateGetWebHeaderCollection(CodeTypeDeclaration type)
        {
            CodeMemberMethod ret = new CodeMemberMethod();
            ret.Name = GetWebHeaderCollection;
            ret.Attributes = MemberAttributes.Public; 
            ret.ReturnType = new CodeTypeReference(typeof(WebHeaderCollection));

            CodeMethodReturnStatement ifReturnStatement = new CodeMethodReturnStatement(
                new CodeVariableReferenceExpression(WebHeaderCollection));
            ret.Statements.Add(ifReturnStatement);

            type.Members.Add(ret);
        }

        /// <summary>
        /// Generates if (this._httpHeaders != null) { Dictionary&lt;string,string&gt;.Enumerator e
        /// = this._httpHeaders.GetEnumerator(); for (; e.MoveNext(); ) {
        /// KeyValuePair&lt;string,string&gt; current = ...; add current.Key and current.Value } }.
        /// </summary>
        private static CodeConditionStatement GenerateIfHttpHeaderStatement(CodeFieldReferenceExpression httpHeaderFieldRef)
        {
            var ifStatement = new CodeConditionStatement();
            ifStatement.Condition = new CodeBinaryOperatorExpression(httpHeaderFieldRef, CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));

            // The enumerator is a struct, so it is held in a local and MoveNext advances that
            // local.
            var codeVarDeclStatement = new CodeVariableDeclarationStatement(typeof(Dictionary<string, string>.Enumerator), "e", new CodeMethodInvokeExpression(httpHeaderFieldRef, "GetEnumerator"));
            ifStatement.TrueStatements.Add(codeVarDeclStatement);

            // CodeDOM has no foreach, so a for loop with only a test expression stands in for it.
            var forEachLoop = new CodeIterationStatement();
            forEachLoop.TestExpression = new CodeSnippetExpression(string.Format("{0}.MoveNext()", codeVarDeclStatement.Name));

            ifStatement.TrueStatements.Add(forEachLoop);

            var strongType = typeof(KeyValuePair<string, string>);
            var codeVarDeclStatement2 = new CodeVariableDeclarationStatement(strongType,
                "current",
                new CodeCastExpression(strongType, new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(codeVarDeclStatement.Name), "Current")));

            forEachLoop.Statements.Add(codeVarDeclStatement2);

            GenerateAddWithoutValidateHttpHeader(forEachLoop.Statements, new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(codeVarDeclStatement2.Name), "Key"), new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(codeVarDeclStatement2.Name), "Value"));

            // Empty snippets give the for loop blank init and increment parts; advancing happens
            // only through MoveNext in the test.
            forEachLoop.IncrementStatement = new CodeSnippetStatement("");
            forEachLoop.InitStatement = new CodeSnippetStatement("");

            return ifStatement;
        }

        /* SCEXP-5573 Add references for HTTP/1.1 support */
        private void AddAssemblyReference(Assembly referencedAssembly, StringCollection refAssemblies)
        {
            // The full path and the bare file name are both checked, so an assembly already listed
            // either way, such as System.dll, is not added twice.
            var fullName = Path.GetFullPath(referencedAssembly.Location);
            var fileName = Path.GetFileName(fullName);

            // When neither form is present, the full path is added so the compiler needs no search
            // for the file.
            if (!refAssemblies.Contains(fileName) && !refAssemblies.Contains(fullName))
                refAssemblies.Add(fullName);
        }

        /// <summary>
        /// Adds the response header field and its getter, then an override that calls
        /// base.GetWebResponse(request), stores the response headers when the response is not null
        /// and returns the response unchanged.
        /// </summary>
        private void GenerateOverrideGetWebResponse(CodeTypeDeclaration type)
        {
            // Private field that holds the headers of the most recent response from this proxy
            // instance; each call overwrites it.
            CodeMemberField headerfield = new CodeMemberField(new CodeTypeReference(typeof(WebHeaderCollection)), WebHeaderCollection);
            headerfield.Attributes = MemberAttributes.Private;
            type.Members.Add(headerfield);

            GenerateGetWebHeaderCollection(type);

            CodeMemberMethod protGetWebResMember = new CodeMemberMethod();
            protGetWebResMember.Name = "GetWebResponse";
            protGetWebResMember.Attributes = MemberAttributes.Family | MemberAttributes.Override;

            type.Members.Add(protGetWebResMember);
            protGetWebResMember.ReturnType = new CodeTypeReference(typeof(WebResponse));
            CodeParameterDeclarationExpression codeParamDeclExpr = new CodeParameterDeclarationExpression(typeof(WebRequest), "request");
            protGetWebResMember.Parameters.Add(codeParamDeclExpr);

            // Only this overload, GetWebResponse(WebRequest), is overridden, so responses obtained
            // through other overloads do not update the field.
            var codeMethodInvokeExpr = new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), "GetWebResponse", new CodeArgumentReferenceExpression("request"));
            protGetWebResMember.Statements.Add(new CodeVariableDeclarationStatement(typeof(WebResponse), "webResponse", codeMethodInvokeExpr));

            // A null response leaves the field with the headers of the previous response, or null
            // if there was none.
            CodeConditionStatement codeHeaderCheckStatement = new CodeConditionStatement();
            codeHeaderCheckStatement.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression("webResponse"), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));
            protGetWebResMember.Statements.Add(codeHeaderCheckStatement);

            // The field reference is named with the same constant as the declared field, so the
            // assignment and the getter both refer to it.
            codeHeaderCheckStatement.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), WebHeaderCollection), new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("webResponse"), "Headers")));


            CodeMethodReturnStatement ifReturnStatement = new CodeMethodReturnStatement(new CodeVariableReferenceExpression("webResponse"));
            protGetWebResMember.Statements.Add(ifReturnStatement);
        }

        /// <summary>
        /// Adds a private Dictionary&lt;string,string&gt; field and a public
        /// SetHttpHeadersMethod(Dictionary&lt;string,string&gt; httpHeaders) that stores the
        /// argument by reference. It returns this._httpHeaders for use in GetWebRequest.
        /// </summary>
        private CodeFieldReferenceExpression GenerateSetHttpHeadersMethod(CodeTypeDeclaration type)
        {
            // The field starts as null, which the generated null check in GetWebRequest treats as
            // having no custom headers.
            CodeMemberField headerfield = new CodeMemberField(new CodeTypeReference(typeof(Dictionary<string, string>)), HttpHeadersField);
            headerfield.Attributes = MemberAttributes.Private; ;
            type.Members.Add(headerfield);

            CodeMemberMethod setHttpHeadersMethod = new CodeMemberMethod();
            setHttpHeadersMethod.Name = SetHttpHeadersMethod;
            setHttpHeadersMethod.Attributes = MemberAttributes.Public;
            type.Members.Add(setHttpHeadersMethod);
            var valueDecls = new CodeParameterDeclarationExpression(typeof(Dictionary<string, string>), HttpHeadersParameter);
            setHttpHeadersMethod.Parameters.Add(valueDecls);
            var fieldRef = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), HttpHeadersField);
            // The dictionary is not copied, so changes the caller makes to it later are seen by
            // every following request.
            setHttpHeadersMethod.Statements.Add(new CodeAssignStatement(fieldRef, new CodeArgumentReferenceExpression(HttpHeadersParameter)));
            return fieldRef;
        }

        /// <summary>
        /// Copies from the current position to the end of the stream; the input is neither rewound
        /// nor disposed. An empty stream gives an empty array.
        /// </summary>
        internal static byte[] ReadStreamToByteArray(Stream input)
        {
            // Reads in 16 KB chunks, and Read returning 0 marks the end. Example: a 40,000-byte
            // stream is read as 16,384, 16,384 and 7,232 bytes.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Used to keep imported WSDL bytes as text in the service metadata list.
        /// </summary>
        internal static string ReadStreamToBase64(Stream input)
        {
            return Convert.ToBase64String(ReadStreamToByteArray(input));
        }

        /// <summary>
        /// The returned MemoryStream starts at position 0 and is ready for ServiceDescription.Read;
        /// input that is not valid Base64 throws FormatException.
        /// </summary>
        internal static Stream ReadBase64ToStream(string input)
        {
            return new MemoryStream(Convert.FromBase64String(input));
        }

        #endregion

        #endregion
    }
}
