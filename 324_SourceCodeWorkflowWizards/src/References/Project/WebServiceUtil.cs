using System;
using System.IO;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Discovery;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using Microsoft.CSharp;
using SourceCode.Workflow.Common.SharePoint;

namespace SourceCode.Workflow.Wizards.References.Project
{
	/// <summary>
	/// Contains essential method for creating a web service reference within 
	/// a visual studio project
	/// </summary>
	internal sealed class WebServiceUtil : IDisposable
	{
		#region - Instance Members -

		#region - IDisposable -

		#region - Fields -

		private bool _isDisposed;

		#endregion //Fields - IDisposable

		#region - Destructor -

		~WebServiceUtil()
		{
			Dispose(false);
			_isDisposed = true;
		}

		#endregion //Destructor - IDisposable

		#region - Public Methods -

		/// <summary>
		/// Cleans up the used resources by this instance of WebServiceUtil
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
				return;
			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		#endregion //Public Methods - IDisposable

		#region - Private Methods -

		/// <summary>
		/// Performs the disposing of instance
		/// </summary>
		/// <param name="disposing">Denote if instance is disposing or not</param>
		void Dispose(bool disposing)
		{
		}

		#endregion //Private Methods - IDisposable

		#region - Properties -

		/// <summary>
		/// Denotes if the instance has been disposed
		/// </summary>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		#endregion //Properties - IDisposable

		#endregion //IDisposable

		#endregion //Instance Members

		#region - Class Methods -

		#region - Internal Methods -

		/// <summary>
		/// Retrieve a webreference protocol, based on the web url and the output name.
		/// </summary>
		/// <param name="url"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		internal static DiscoveryClientProtocol Discover(string url, out string name)
		{
			return Discover(url, null, out name);
		}

		/// <summary>
		/// This method will discover to web service based on the given url & credentials. 
		/// Results will be stored in the name parameter when successful
		/// </summary>
		/// <param name="url"></param>
		/// <param name="credentials"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		internal static DiscoveryClientProtocol Discover(string url, ICredentials credentials, out string name)
        {
            // The handler is added to a process-wide static list, so every caller's SSL validation
            // runs through it until it is removed below.
            ServicePointManager.ServerCertificateValidationCallback += WizardHelper.ValidateServerCertificate;
            try
            {
		    
            // Proxy and request credentials are both set so discovery works behind an
            // authenticating proxy and against a secured service.
            DiscoveryClientProtocol protocol = new DiscoveryClientProtocol();
            protocol.Proxy = WebRequest.DefaultWebProxy;
            protocol.Proxy.Credentials = credentials;
            protocol.Credentials = credentials;
			protocol.Url = url;
		    var cert = new ProxyCertification(Design.DesignHelper.GetServerConnectionString(typeof(Design.EnvironmentSettings.WorkflowManagementServerField)));
            cert.GetCertificateForSsl(protocol);
            // DiscoverAny accepts a discovery document, a WSDL or a schema URL; ResolveOneLevel
            // then fetches only the documents it links to directly.
            protocol.DiscoverAny(url);
			protocol.ResolveOneLevel();

		    var uri = new Uri(url);
			name = uri.Host;
			return protocol;
            }
            finally
            {
                // The handler is removed on every exit path, including when discovery throws.
                ServicePointManager.ServerCertificateValidationCallback -= WizardHelper.ValidateServerCertificate;
            }
		}

		/// <summary>
		/// Write the references (wsdl) and build the compiled version (dll) of it, using the specified discover protocol and output path
		/// </summary>
		/// <param name="name"></param>
		/// <param name="protocol"></param>
		/// <param name="path"></param>
		internal static string MakeReference(string name, DiscoveryClientProtocol protocol, string path, string targetFrameworkVersion)
		{
			// WriteAll fails if the folder is missing, so it is created first.
			if (!Directory.Exists(path)) //*Guard The directory should be available
				Directory.CreateDirectory(path);

			//Write the references
			protocol.WriteAll(path, name + ".map");

		    ServiceDescriptionCollection descriptions = GetServiceDescriptionCollection(protocol);
			XmlSchemas schemas = GetXmlSchemas(protocol);
			// The proxy source goes beside the .map file as "<path>\<name>.cs".
			GenerateWebProxy(name, path + @"\" + name + ".cs", descriptions, schemas, targetFrameworkVersion);
			
			return path;
		}

		/// <summary>
		/// Retrieve the web proxy code compile unit using the discover protocol
		/// </summary>
		/// <param name="name"></param>
		/// <param name="protocol"></param>
		/// <returns></returns>
		internal static CodeCompileUnit MakeReference(string name, DiscoveryClientProtocol protocol)
		{
		    ServiceDescriptionCollection descriptions = GetServiceDescriptionCollection(protocol);
			XmlSchemas schemas = GetXmlSchemas(protocol);
			return GenerateWebProxy(name, descriptions, schemas);
		}

		/// <summary>
		/// Compile the reference CodeDom to an actual dll output.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="path"></param>
		/// <param name="codeUnit"></param>
		/// <param name="assemblyFulleName">OUT OPARAM. Full assembly path that also include the name of the assembly</param>
		/// <returns>Results of the compile</returns>
		internal static CompilerResults CompileReference(string name, string path, CodeCompileUnit codeUnit, out string assemblyFulleName, string targetFrameworkVersion)
		{
			// The output is "<path>\<name>.dll"; an existing file of that name is overwritten by
			// the compiler.
			string dllName = name + ".dll";
			string assemblyName = Path.Combine(path, dllName);

			// These are the framework assemblies that the generated SOAP proxy code depends on.
			string[] assemblies = new string[]{
				"System.dll",
				"System.Web.Services.dll",
				"System.Data.dll",
				"System.Xml.dll"
			};

            var providerOptions = new System.Collections.Generic.Dictionary<string, string>();
            // "CompilerVersion" selects the csc toolset, so "v4.0" compiles with the 4.x compiler.
            providerOptions.Add("CompilerVersion", GetRequiredFrameWorkVersion(targetFrameworkVersion));
            using (CodeDomProvider provider = new CSharpCodeProvider(providerOptions))
            {
                CompilerParameters compilerParams = new CompilerParameters(assemblies, assemblyName);

                assemblyFulleName = assemblyName;
                return provider.CompileAssemblyFromDom(compilerParams, new CodeCompileUnit[] { codeUnit });	
            }
		}

		/// <summary>
		/// Compile the file (as found on the specified path) to an actual dll output
		/// </summary>
		/// <param name="name"></param>
		/// <param name="path"></param>
		/// <param name="assemblyFulleName">Full path of assembly including the file</param>
		/// <returns>Results of the compile</returns>
        internal static CompilerResults CompileReference(string name, string path, out string assemblyFulleName, string targetFrameworkVersion)
		{
			string dllName = name + ".dll";
			string assemblyName = Path.Combine(path, dllName);

			string[] assemblies = new string[]{
				"System.dll",
				"System.Web.Services.dll",
				"System.Data.dll",
				"System.Xml.dll"
			};

            var providerOptions = new System.Collections.Generic.Dictionary<string, string>();
            providerOptions.Add("CompilerVersion", GetRequiredFrameWorkVersion(targetFrameworkVersion));
            using (CodeDomProvider provider = new CSharpCodeProvider(providerOptions))
            {
                CompilerParameters compilerParams = new CompilerParameters(assemblies, assemblyName);

                // The source is read from a subfolder named after the reference,
                // "<path>\<name>\<name>.cs", which is one level deeper than where MakeReference
                // writes it.
                string compilerPath = Path.Combine(path + @"\" + name, name + ".cs");

                assemblyFulleName = assemblyName;
                return provider.CompileAssemblyFromFile(compilerParams, compilerPath);	
            }
		}

		/// <summary>
		/// A null or empty value falls back to "v2.0"; any other string is passed on unchanged,
		/// with no check against installed compilers.
		/// </summary>
		internal static string GetRequiredFrameWorkVersion(string frameWorkVersion)
		{
		    if (string.IsNullOrEmpty(frameWorkVersion)) //*Guard
		    {
		        return "v2.0";
		    }

		    return frameWorkVersion;
		}

		#endregion //Internal Methods

		#region - Private Methods -

		/// <summary>
		/// Gets the service description collection from the protocol
		/// </summary>
		/// <param name="protocol"></param>
		/// <returns></returns>
		private static ServiceDescriptionCollection GetServiceDescriptionCollection(DiscoveryClientProtocol protocol)
		{
			ServiceDescriptionCollection descriptions = new ServiceDescriptionCollection();
			// Only WSDL contracts are collected here; schema references are collected separately
			// by GetXmlSchemas.
			foreach (DictionaryEntry e in protocol.References)
			{
				ContractReference reference = e.Value as ContractReference;
				if (reference != null)
				{
					descriptions.Add(reference.Contract);
				}
			}

			return descriptions;
		}

		/// <summary>
		/// Gets the Xml Schemas from the protocol
		/// </summary>
		/// <param name="protocol"></param>
		/// <returns></returns>
		private static XmlSchemas GetXmlSchemas(DiscoveryClientProtocol protocol)
		{
			XmlSchemas schemas = new XmlSchemas();
			foreach (DictionaryEntry e in protocol.References)
			{
				SchemaReference reference = e.Value as SchemaReference;
				if (reference != null)
				{
					schemas.Add(reference.Schema);
				}
			}

			return schemas;
		}

		/// <summary>
		/// Generates the web proxy file
		/// </summary>
		/// <param name="proxyNamespace"></param>
		/// <param name="fileName"></param>
		/// <param name="serviceDescriptions"></param>
		/// <param name="schemas"></param>
		private static void GenerateWebProxy(string proxyNamespace, string fileName, ServiceDescriptionCollection serviceDescriptions, XmlSchemas schemas, string targetFrameworkVersion)
		{
			CodeCompileUnit unit = GenerateWebProxy(proxyNamespace, serviceDescriptions, schemas);

            var providerOptions = new System.Collections.Generic.Dictionary<string, string>();
            providerOptions.Add("CompilerVersion", GetRequiredFrameWorkVersion(targetFrameworkVersion));
            using (CodeDomProvider provider = new CSharpCodeProvider(providerOptions))
            {
                // BracingStyle "C" places each brace on its own line in the generated file.
                CodeGeneratorOptions genOptions = new CodeGeneratorOptions
                {
                    BracingStyle = "C"
                };

                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    provider.GenerateCodeFromCompileUnit(unit, sw, genOptions);
                }
            }
		}

		/// <summary>
		/// Generates the web proxy code, based on the web service descriptions and xml schemas retrieved
		/// </summary>
		/// <param name="proxyNamespace"></param>
		/// <param name="serviceDescriptions"></param>
		/// <param name="schemas"></param>
		/// <returns></returns>
		private static CodeCompileUnit GenerateWebProxy(string proxyNamespace, ServiceDescriptionCollection serviceDescriptions, XmlSchemas schemas)
		{
            ServiceDescriptionImporter serviceImporter = new ServiceDescriptionImporter();
		    // The name must be a single valid C# identifier, because it becomes the namespace of
		    // the generated code.
		    if (!serviceImporter.CodeGenerator.IsValidIdentifier(proxyNamespace)) //*Guard
		    {
		        throw new InvalidOperationException(string.Format("'{0}' is not a valid namespace.", proxyNamespace));
		    }

			foreach (ServiceDescription description in serviceDescriptions)
			{
				serviceImporter.AddServiceDescription(description, null, null);
			}

			// Imported schemas are added so that types referenced by the WSDL can be resolved
			// during Import.
			foreach (XmlSchema schema in schemas)
			{
				serviceImporter.Schemas.Add(schema);
			}

			CodeNamespace codeNamespace = new CodeNamespace(proxyNamespace);
			CodeCompileUnit codeUnit = new CodeCompileUnit();
			codeUnit.Namespaces.Add(codeNamespace);

			// Import adds the proxy classes to codeNamespace; any warnings it returns are
			// discarded.
			serviceImporter.Import(codeNamespace, codeUnit);

			return codeUnit;
		}

		#endregion //Private Methods

		#endregion //Class Methods
	}
}
