/*
 * Builds a compiled client proxy assembly for an OData service. The metadata XML is first written
 * to a temp file, taken from a local file copy, the configured metadata URL, or the service URL
 * plus "$metadata". On a describe it is also parsed into an EDM model. EntityClassGenerator then
 * turns the metadata into C# source, and CSharpCodeProvider compiles it in memory. The result is
 * stored through Assemblies under the service URL string, which Assembly reads back. After every
 * update, a flag on the https URI parser is cleared by reflection.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data.Metadata.Edm;
using System.Data.Services.Design;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Microsoft.CSharp;
using Microsoft.Data.Edm;
using Microsoft.Data.Edm.Csdl;
using Microsoft.Data.OData;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.OData.Properties;

namespace SourceCode.SmartObjects.Services.Endpoints.OData
{
  internal class ODataProxyAssembly
  {
    /// <summary>
    /// Set only when UpdateAssembly runs with isDescribe true; stays null otherwise.
    /// </summary>
    private IEdmModel _edmModel;
    private ODataServiceSettings _odataServiceSettings;

    /// <summary>
    /// Bit mask removed from the parser flags in LeaveDotsAndSlashesEscaped.
    /// </summary>
    private const int UnEscapeDotsAndSlashes = 0x2000000;

    internal ODataProxyAssembly(ODataServiceSettings serviceSettings)
    {
      if (serviceSettings == null)
      {
        throw new ArgumentNullException("serviceSettings");
      }
      _odataServiceSettings = serviceSettings;
    }

    #region Internal Properties

    internal Assembly Assembly
    {
      get
      {
        // Looked up on every read by the URL string, so any instance with the same service URL
        // sees the same assembly, or null before an update.
        return Assemblies.GetAssembly(_odataServiceSettings.ODataServiceUrl.ToString());
      }
    }

    internal IEdmModel EdmModel
    {
      get
      {
        return _edmModel;
      }
    }

    #endregion Internal Properties

    #region Internal Methods

    /// <summary>
    /// If CreateAssembly throws, the stored assembly is left unchanged and the parser flag is not
    /// touched.
    /// </summary>
    internal void UpdateAssembly(bool isDescribe, string assemblyName)
    {
      // This function is not thread-safe.
      Assembly assembly = CreateAssembly(isDescribe, assemblyName);
      Assemblies.Update(_odataServiceSettings.ODataServiceUrl.ToString(), assembly);
      // The Uri only selects its scheme's parser, so the change applies to that https parser
      // rather than to this one address.
      LeaveDotsAndSlashesEscaped(new Uri("https://blankurl.org"));
    }

    #endregion Internal Methods

    #region Private Methods

    private Assembly CreateAssembly(bool isDescribe, string assemblyName)
    {
      string source;
      // Created before the try so the finally block always deletes it, whichever branch ran or
      // failed.
      string metadataTempFile = Path.GetTempFileName();
      try
      {
        if (string.IsNullOrEmpty(_odataServiceSettings.MetadataFilePath))
        {
          // Priority: a metadata file path, then MetadataUrl, then the service URL with
          // "$metadata" appended.
          Uri metadataUri = _odataServiceSettings.MetadataUrl ?? _odataServiceSettings.ODataServiceUrl.Append("$metadata");

          HttpWebRequest requestMetadata = (HttpWebRequest)WebRequest.Create(metadataUri);
          requestMetadata.Credentials = _odataServiceSettings.Credentials;

          WebRequestAuthHelper.AddAuthHeaders(requestMetadata, _odataServiceSettings.ServiceConfiguration);
          // Runs after AddAuthHeaders, so the headers it sets are applied last.
          _odataServiceSettings.AddOrReplaceHeaders(requestMetadata);

          X509Certificate2 clientCert = _odataServiceSettings.ServiceConfiguration.Parent.GetX509Certificate();
          if (null != clientCert)
          {
            requestMetadata.ClientCertificates.Add(clientCert);
          }

          using (WebResponse metadataResponse = requestMetadata.GetResponse())
          {
            using (Stream response = metadataResponse.GetResponseStream())
            {
              // GetTempFileName already created an empty file, so OpenOrCreate writes into it.
              using (FileStream fs = new FileStream(metadataTempFile, FileMode.OpenOrCreate, FileAccess.Write))
              {
                response.CopyTo(fs);
              }
            }
          }
        }
        else
        {
          // Overwrite is needed because the temp file already exists; Normal attributes let the
          // finally block delete a copy of a read-only source.
          File.Copy(_odataServiceSettings.MetadataFilePath, metadataTempFile, true);
          File.SetAttributes(metadataTempFile, FileAttributes.Normal);
        }

        // The file is opened twice because each reader consumes its stream: once for the EDM model
        // on describe, once for code generation.
        if (isDescribe)
        {
          using (FileStream fs = new FileStream(metadataTempFile, FileMode.Open, FileAccess.Read))
          {
            using (XmlTextReader metadataXmlTextReader = new XmlTextReader(fs))
            {
              // A null resolver stops the reader from fetching external DTDs or entities named in
              // the metadata.
              metadataXmlTextReader.XmlResolver = null;
              _edmModel = EdmxReader.Parse(metadataXmlTextReader);
            }
          }
        }

        using (FileStream fs = new FileStream(metadataTempFile, FileMode.Open, FileAccess.Read))
        {
          using (XmlTextReader metadataXmlTextReader = new XmlTextReader(fs))
          {
            metadataXmlTextReader.XmlResolver = null;
            using (System.IO.StringWriter codeGenerated = new System.IO.StringWriter(CultureInfo.InvariantCulture))
            {
              EntityClassGenerator generator = new EntityClassGenerator(LanguageOption.GenerateCSharpCode)
              {
                Version = DataServiceCodeVersion.V2,
                UseDataServiceCollection = false,
              };

              // The generated classes go into a namespace named by assemblyName.SystemName().
              IList<EdmSchemaError> errors = generator.GenerateCode(metadataXmlTextReader, codeGenerated, assemblyName.SystemName());
              // Any reported schema entry aborts the build, with one line per entry giving
              // severity and message.
              if (errors.Count > 0)
              {
                System.Text.StringBuilder errorBuilder = new System.Text.StringBuilder();
                foreach (EdmSchemaError edmSchemaError in errors)
                {
                  errorBuilder.AppendFormat("{0}: {1} - {2}", Resources.CompileError, edmSchemaError.Severity, edmSchemaError.Message);
                  errorBuilder.AppendLine();
                }

                throw new Exception(errorBuilder.ToString());
              }

              source = codeGenerated.ToString();
            }
          }
        }
      }
      finally
      {
        File.Delete(metadataTempFile);
      }

      // References cover the types the generated client code uses: System, LINQ, XML, data
      // services, EDM, OData and spatial.
      var codeParameters = new CompilerParameters();

      codeParameters.ReferencedAssemblies.Add("System.dll");
      codeParameters.ReferencedAssemblies.Add("System.Core.dll");
      codeParameters.ReferencedAssemblies.Add("System.Data.dll");
      codeParameters.ReferencedAssemblies.Add("System.Data.Entity.dll");
      codeParameters.ReferencedAssemblies.Add("System.Xml.dll");
      codeParameters.ReferencedAssemblies.Add(typeof(EdmPrimitiveTypeKind).Assembly.Location);
      codeParameters.ReferencedAssemblies.Add(typeof(ODataConstants).Assembly.Location);
      codeParameters.ReferencedAssemblies.Add(typeof(EntityClassGenerator).Assembly.Location);
      codeParameters.ReferencedAssemblies.Add(typeof(System.Data.Services.Client.DataServiceContext).Assembly.Location);
      codeParameters.ReferencedAssemblies.Add(typeof(System.Spatial.SpatialOperations).Assembly.Location);
      codeParameters.ReferencedAssemblies.Add(typeof(System.Xml.Linq.XElement).Assembly.Location);

      codeParameters.CompilerOptions = "/optimize";
      codeParameters.GenerateInMemory = true;
      // The output path sits in the compiler's temp directory under assemblyName; the finally
      // block deletes that path after compiling.
      codeParameters.OutputAssembly = Path.Combine(Path.GetDirectoryName(codeParameters.TempFiles.BasePath), assemblyName);

      CodeDomProvider provider = null;
      try
      {
        provider = new CSharpCodeProvider();
        CompilerResults tr = provider.CompileAssemblyFromSource(codeParameters, source);
        // Every entry in Errors is reported, and compilation counts as failed if there is any.
        if (tr.Errors.Count > 0)
        {
          System.Text.StringBuilder errorBuilder = new System.Text.StringBuilder();
          foreach (CompilerError compilerError in tr.Errors)
          {
            errorBuilder.AppendFormat("{0}: {1} - {2}", Resources.CompileError, compilerError.ErrorNumber, compilerError.ErrorText);
            errorBuilder.AppendLine();
          }

          throw new Exception(errorBuilder.ToString());
        }

        return tr.CompiledAssembly;
      }
      finally
      {
        if (null != provider)
          provider.Dispose();
        File.Delete(codeParameters.OutputAssembly);
      }
    }

    /// <summary>
    /// Clears the UnEscapeDotsAndSlashes flag on the parser used by the uri's scheme.
    /// </summary>
    internal static void LeaveDotsAndSlashesEscaped(Uri uri)
    {
      if (uri == null)
      {
        throw new ArgumentNullException("uri");
      }

      // Reads private framework fields by name; if either name is absent, a MissingFieldException
      // is thrown before any flag changes.
      FieldInfo fieldInfo = uri.GetType().GetField("m_Syntax", BindingFlags.Instance | BindingFlags.NonPublic);

      if (fieldInfo == null)
      {
        throw new MissingFieldException("'m_Syntax' field not found, not able to un escape dots and slashes");
      }

      // Yields the UriParser instance of the Uri's scheme, whose flags are changed below.
      object obj = fieldInfo.GetValue(uri);

      // Find the field that holds the flags
      fieldInfo = typeof(UriParser).GetField("m_Flags", BindingFlags.Instance | BindingFlags.NonPublic);
      if (fieldInfo == null)
      {
        throw new MissingFieldException("'m_Flags' field not found, not able to un escape dots and slashes");
      }
      
      // Get the flags
      object flags = fieldInfo.GetValue(obj);
      // Strip the flag
      flags = (int)flags & ~(UnEscapeDotsAndSlashes);
      // Store the flags
      fieldInfo.SetValue(obj, flags);
    }
    #endregion Private Methods
  }
}
