/*
 * Builds and caches a compiled OData client proxy for one service. UpdateAssembly calls
 * CreateAssembly, which gets the $metadata document into a temporary file, either by HTTP with the
 * configured credentials, headers and client certificate, or by copying a local file. It can also
 * parse that file into an EDM model, then runs the OData T4 generator to produce C# source and
 * compiles that source in memory. The result is stored in Assemblies under the service URL string.
 * The Assembly and EdmModel getters read back that shared state, so UpdateAssembly must run first.
 */
using Microsoft.CSharp;
using Microsoft.OData.Client;
using Microsoft.OData.CodeGen.Templates;
using Microsoft.OData.Edm;
using Microsoft.OData.Edm.Csdl;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4
{
    internal class ODataProxyAssembly
    {
        /// <summary>
        /// Assigned only when CreateAssembly runs with isDescribe set; otherwise it keeps whatever
        /// value it had before.
        /// </summary>
        private IEdmModel _edmModel;
        private ODataServiceSettings _odataServiceSettings;
        private ODataT4CodeGeneratorFactory CodeGeneratorFactory { get; set; }

        internal ODataProxyAssembly(ODataServiceSettings serviceSettings)
        {
            if (serviceSettings == null)
                throw new ArgumentNullException(nameof(serviceSettings));
            _odataServiceSettings = serviceSettings;
        }

        /// <summary>
        /// Looks up the assembly under the same service URL string that UpdateAssembly stores it
        /// under.
        /// </summary>
        internal Assembly Assembly
        {
            get { return Assemblies.GetAssembly(_odataServiceSettings.ODataServiceUrl.ToString()); }
        }

        internal IEdmModel EdmModel
        {
            get { return _edmModel; }
        }

        /// <summary>
        /// Compiles a new proxy and replaces any assembly already stored for this service URL.
        /// </summary>
        internal void UpdateAssembly(bool isDescribe, string assemblyName)
        {
            var assembly = CreateAssembly(isDescribe, assemblyName);
            Assemblies.Update(_odataServiceSettings.ODataServiceUrl.ToString(), assembly);
        }

        private Assembly CreateAssembly(bool isDescribe, string assemblyName)
        {
            string code;
            string metadataUri = string.Empty;
            // GetTempFileName creates an empty file on disk, which the finally block deletes on
            // every path, including when a download, parse or generation step throws.
            var tempMetadataFile = Path.GetTempFileName();

            try
            {
                if (string.IsNullOrEmpty(_odataServiceSettings.MetadataFilePath))
                {
                    // An explicit MetadataUrl takes precedence; otherwise "$metadata" is appended
                    // to the service URL.
                    var metadataRequestUrl = _odataServiceSettings.MetadataUrl ??
                                          _odataServiceSettings.ODataServiceUrl.Append("$metadata");
                    // Kept so the generator can be pointed at the real URL rather than the temp
                    // file.
                    metadataUri = metadataRequestUrl.ToString();

                    var request = (HttpWebRequest)WebRequest.Create(metadataRequestUrl);
                    var addAuthForDescribe = _odataServiceSettings.ServiceConfiguration[Common.Properties.Resources.AddAuthForDescribe] as string;
                    bool addAuth = true;
                    // Credentials are added by default. A value that bool.TryParse cannot read
                    // sets addAuth to false, so any text other than "true" or "false" turns
                    // authentication off.
                    if (addAuthForDescribe != null)
                    {
                        bool.TryParse(addAuthForDescribe, out addAuth);
                    }

                    if (addAuth)
                    {
                        request.Credentials = _odataServiceSettings.Credentials;
                        WebRequestAuthHelper.AddAuthHeaders(request, _odataServiceSettings.ServiceConfiguration);
                    }

                    // Runs after the auth headers, so configured headers can replace ones added
                    // there.
                    _odataServiceSettings.AddOrReplaceHeaders(request);

                    var cert = _odataServiceSettings.ServiceConfiguration.Parent.GetX509Certificate();
                    if (cert != null)
                    {
                        request.ClientCertificates.Add(cert);
                    }
                    using (var response = request.GetResponse())
                    using (var responseStream = response.GetResponseStream())
                    using (var fileStream = new FileStream(tempMetadataFile, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        // The temp file already exists empty, so OpenOrCreate writes the response
                        // from its start.
                        responseStream.CopyTo(fileStream);
                    }
                }
                else
                {
                    File.Copy(_odataServiceSettings.MetadataFilePath, tempMetadataFile, true);
                    // Clears attributes such as read-only copied from the source, so the later
                    // File.Delete can remove the file.
                    File.SetAttributes(tempMetadataFile, FileAttributes.Normal);
                }

                if (isDescribe)
                {
                    using (var fileStream = new FileStream(tempMetadataFile, FileMode.Open, FileAccess.Read))
                    using (var reader = XmlReader.Create(fileStream))
                    {
                        bool ignoreInlineError = true;
                        // The error list is discarded; only success or failure decides whether the
                        // model is kept or an exception is thrown.
                        if (CsdlReader.TryParse(reader, ignoreInlineError, out IEdmModel edmModel, out IEnumerable<Microsoft.OData.Edm.Validation.EdmError> _))
                        {
                            _edmModel = edmModel;
                        }
                        else
                        {
                            throw new InvalidOperationException("Failed to parse OData metadata file.");
                        }
                    }
                }

                using (var fileStream = new FileStream(tempMetadataFile, FileMode.Open, FileAccess.Read))
                using (var reader = new XmlTextReader(fileStream))
                using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture))
                {
                    CodeGeneratorFactory = new ODataT4CodeGeneratorFactory();
                    var codeGenerator = CodeGeneratorFactory.Create();
                    // metadataUri is empty only when a local file was copied, in which case the
                    // generator reads the temp file path instead.
                    codeGenerator.MetadataDocumentUri = string.IsNullOrEmpty(metadataUri) ? tempMetadataFile : metadataUri;
                    codeGenerator.TargetLanguage = ODataT4CodeGenerator.LanguageOption.CSharp;
                    codeGenerator.IgnoreUnexpectedElementsAndAttributes = true;
                    // The assembly name becomes the namespace prefix of the generated types.
                    codeGenerator.NamespacePrefix = assemblyName;
                    codeGenerator.UseDataServiceCollection = false;

                    if (_odataServiceSettings.ServiceConfiguration.ServiceAuthentication.AuthenticationMode == AuthenticationMode.OAuth)
                    {
                        // With OAuth, the token is handed to the generator as a bearer
                        // Authorization header.
                        codeGenerator.SetCustomHttpHeadersFromString($"Authorization: Bearer {_odataServiceSettings.ServiceConfiguration.ServiceAuthentication.OAuthToken}");
                    }

                    stringWriter.Write(codeGenerator.TransformText());

                    if (codeGenerator.Errors != null && codeGenerator.Errors.Count > 0)
                    {
                        var exErrors = new StringBuilder();
                        foreach (var error in codeGenerator.Errors)
                        {
                            // Errors mentioning ConcurrencyMode are dropped. The exception is
                            // raised only if some other error remains, so output with only those
                            // errors still gets compiled.
                            if (!error.ToString().Contains("ConcurrencyMode"))
                            {
                                exErrors.AppendFormat("{0}: {1}", Resources.CompileError, error.ToString());
                                exErrors.AppendLine();
                            }
                        }

                        if (exErrors.Length > 0)
                        {
                            throw new Exception(exErrors.ToString());
                        }
                    }

                    code = stringWriter.ToString();
                }
            }
            finally
            {
                File.Delete(tempMetadataFile);
            }

            var paramaters = new CompilerParameters
            {
                GenerateExecutable = false,
                GenerateInMemory = true,
                ReferencedAssemblies =
                {
                    "System.dll",
                    "System.Core.dll",
                    "System.Data.dll",
                    "System.Data.Entity.dll",
                    "System.Xml.dll",
                    "System.Xml.ReaderWriter.dll",

                    // Needed for Framework 4.6.1
                    "System.Runtime.dll",

                    typeof (EdmPrimitiveTypeKind).Assembly.Location,
                    typeof (IEdmModel).Assembly.Location,
                    typeof (CsdlReader).Assembly.Location,
                    typeof (Microsoft.Spatial.SpatialOperations).Assembly.Location,
                    typeof (System.Xml.Linq.XElement).Assembly.Location,
                    typeof(DataServiceContext).Assembly.Location,
                    typeof (System.ComponentModel.DataAnnotations.RequiredAttribute).Assembly.Location
                },
                CompilerOptions = "/optimize"
            };

            // Mono keeps the facades named above (System.Runtime, System.Xml.ReaderWriter) in its
            // Facades folder, where its compiler does not look by itself.
            var facades = Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), "Facades");
            if (Directory.Exists(facades))
                paramaters.CompilerOptions += " -lib:\"" + facades + "\"";

            // The output file goes into the compiler's temp directory under the assembly name and
            // is deleted in the finally block whether or not compilation succeeds.
            paramaters.OutputAssembly =
                Path.Combine(Path.GetDirectoryName(paramaters.TempFiles.BasePath), assemblyName);
            try
            {
                var provider = new CSharpCodeProvider();

                var compilerResults = provider.CompileAssemblyFromSource(paramaters, code);
                // Every compiler error is collected with its number and text into a single
                // exception message.
                if (compilerResults.Errors.HasErrors)
                {
                    var exErrors = new StringBuilder();
                    foreach (CompilerError error in compilerResults.Errors)
                    {
                        exErrors.AppendFormat("{0}: {1} - {2}", Resources.CompileError, error.ErrorNumber,
                            error.ErrorText);
                        exErrors.AppendLine();
                    }

                    throw new Exception(exErrors.ToString());
                }

                return compilerResults.CompiledAssembly;
            }
            finally
            {
                File.Delete(paramaters.OutputAssembly);
            }
        }
    }
}
