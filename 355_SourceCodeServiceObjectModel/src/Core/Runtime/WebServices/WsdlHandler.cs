/*
 * Turns a WSDL document into reflected function, parameter and structure metadata. GetWsdl reads
 * the WSDL text from a URI. CreateAssemblyFromWsdl compiles a SOAP client proxy from it into a DLL
 * cached in the temp folder, keyed by the MD5 of that text. GetSoapServiceClass picks the proxy
 * class, and GetMethods walks its methods, using SetDatatype to map each parameter and return
 * type. The ref ReflectedStructures collection is shared across those calls and gains each
 * proxy-generated type once. SetDatatype tells generated types from built-ins by the proxy
 * namespace that CreateAssemblyFromWsdl assigns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Cache;
using System.IO;
using System.Web;
using System.Xml;
using System.Xml.Schema;
using System.Web.Services;
using System.Web.Services.Discovery;
using System.Web.Services.Protocols;
using System.Web.Services.Description;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Security.Principal;
using SourceCode.ServiceObjectModel.Core.Metadata;
using Types = SourceCode.ServiceObjectModel.Core.Metadata.Types;

namespace SourceCode.ServiceObjectModel.Core.Runtime.WebServices
{
    /// <summary>
    /// Used to retrieve information from a Wsdl-file
    /// </summary>
    public class WsdlHandler
    {
        /// <summary>
        /// The class has no fields; the only state kept between calls is the compiled DLL files in
        /// the temp directory.
        /// </summary>
        public WsdlHandler()
        {
        }

        /// <summary>
        /// Determines whether a method is asynchronous
        /// </summary>
        /// <param name="method"></param>
        /// <param name="methods"></param>
        /// <returns></returns>
        private bool IsAsynchMethod(MethodInfo method, MethodInfo[] methods)
        {
            // A Begin or End method counts as asynchronous only if its partner without the prefix
            // exists, e.g. "BeginGetQuote" with "GetQuote" present returns true, while "EndDate"
            // with no "Date" method returns false.
            if (method.Name.StartsWith("Begin") || method.Name.StartsWith("End"))
            {
                // The prefix length is 5 for "Begin" and 3 for "End", so Remove strips exactly the
                // prefix.
                int loc = (method.Name.StartsWith("Begin")) ? "Begin".Length : "End".Length;
                string otherMethodName = method.Name.Remove(0, loc);

                foreach (MethodInfo m in methods)
                {
                    if (m.Name == otherMethodName) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the parameter's datatype according to the type provided as argument
        /// </summary>
        /// <param name="Datatype"></param>
        /// <param name="ServiceObjectModelParameter"></param>
        private void SetDatatype(Type Datatype, ref ReflectedParameter ServiceObjectModelParameter, ref ReflectedStructures ServiceObjectModelStructures)
        {
            // This name equals the CodeNamespace used in CreateAssemblyFromWsdl, so only types
            // generated for the proxy become structures; everything else is mapped as a flat
            // value.
            if (Datatype.Namespace == "DummyProxy.SourceCode.ServiceObjectModel.WebServices")
            {
                Type datatype = Datatype;
                // Unwrapping handles by-ref and array shapes: Customer[] gives a TableStructure of
                // Customer, Customer[]& unwraps to Customer[] and then to Customer as a
                // TableStructure, and Customer& gives a Structure of Customer.
                if (datatype.HasElementType) datatype = datatype.GetElementType();
                ServiceObjectModelParameter.TypeDeclarer = Types.Structure;
                if (Datatype.IsArray || datatype.IsArray)
                {
                    ServiceObjectModelParameter.TypeDeclarer = Types.TableStructure;
                    if (datatype.HasElementType) datatype = datatype.GetElementType();
                }

                // Add structure

                string structName = datatype.FullName.Substring(datatype.FullName.LastIndexOf(".") + 1);
                ServiceObjectModelParameter.StructureIdentifier = structName; // Remove namespace and proxy rubbish

                ReflectedStructure newStruct;
                // Structures are matched by short name only; when one already exists, the
                // parameter just points to it through StructureIdentifier and no fields are
                // reflected again.
                if (ServiceObjectModelStructures[structName] == null)
                {
                    newStruct = new ReflectedStructure();
                    newStruct.FriendlyName = newStruct.Name = structName;
                    newStruct.IsCustomStructure = false;

                    // Only public fields are read, and each becomes a flat, optional, input field;
                    // properties and nested complex types are not expanded.
                    foreach (FieldInfo field in datatype.GetFields())
                    {
                        ReflectedParameter ServiceObjectModelField = new ReflectedParameter();
                        ServiceObjectModelField.FriendlyName = ServiceObjectModelField.Name = field.Name;
                        ServiceObjectModelField.Direction = Direction.In;
                        ServiceObjectModelField.IsOptional = true;
                        ServiceObjectModelField.IsSelected = true;
                        ServiceObjectModelField.TypeDeclarer = Types.Flat;
                        // The CLR name is reduced to a bare type name for the converter, e.g.
                        // "System.Int32" becomes "Int32"; unlike the flat branch below, "[]" is
                        // not removed here.
                        ServiceObjectModelField.Datatype = Converter.StrToServiceObjectModelType(field.FieldType.FullName.Replace("System", "").Replace(".", "").Replace("&", ""));

                        newStruct.Fields.Add(ServiceObjectModelField);
                    }

                    ServiceObjectModelStructures.Add(newStruct);
                }

            }
            else
            {
                ServiceObjectModelParameter.TypeDeclarer = Types.Flat;
                // Every "System", dot and ampersand is removed along with "[]", so "System.Int32&"
                // becomes "Int32" and "System.String[]" becomes "String".
                ServiceObjectModelParameter.Datatype = Converter.StrToServiceObjectModelType(Datatype.FullName.Replace("System", "").Replace(".", "").Replace("&", "").Replace("[]", ""));
            }
        }

        /// <summary>
        /// Retrieves the applicable soap class for a wsdl
        /// </summary>
        /// <param name="Wsdl"></param>
        /// <param name="Url"></param>
        /// <returns></returns>
        public Type GetSoapServiceClass(string Wsdl, string Url)
        {
            // Either loads a cached proxy DLL for this WSDL text or compiles one; compile failures
            // surface as exceptions from here.
            Assembly srv = CreateAssemblyFromWsdl(Wsdl, Url);
            Type soapService = null;

            foreach (Type type in srv.GetTypes())
            {
                // Only a type whose direct base is SoapHttpClientProtocol matches; the first such
                // type wins, and null is returned when none is found.
                if (type.BaseType == typeof(SoapHttpClientProtocol))
                {
                    soapService = type;
                    break;
                }
            }

            return soapService;
        }

        /// <summary>
        /// Retrieves the methods from the SoapService assembly
        /// </summary>
        /// <param name="SoapService"></param>
        /// <returns></returns>
        public ReflectedFunctions GetMethods(Type SoapService, string Url, string FunctionName, ref ReflectedStructures ServiceObjectModelStructures)
        {
            ReflectedFunctions serviceObjectModelFunctions = new ReflectedFunctions();

            // A null service type yields an empty collection rather than an exception.
            if (SoapService != null)
            {
                // DeclaredOnly drops the inherited SoapHttpClientProtocol members, so only the
                // operations generated for the service remain.
                MethodInfo[] methods = SoapService.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                foreach (MethodInfo method in methods)
                {
                    if (!IsAsynchMethod(method, methods))
                    {
                        // A null FunctionName selects every synchronous method; otherwise the
                        // match is exact and case-sensitive, so all overloads of that name are
                        // included.
                        if (FunctionName == null || FunctionName == method.Name)
                        {
                            ReflectedFunction serviceObjectModelFunction = new ReflectedFunction();
                            serviceObjectModelFunction.Name = serviceObjectModelFunction.FriendlyName = method.Name;
                            serviceObjectModelFunction.FunctionType = SourceCode.ServiceObjectModel.Server.Runtime.Backend.SupportedPackages.WEBMETHODS;
                            // Semicolon-separated key=value pairs, e.g.
                            // "MethodName=GetQuote;TargetNamespace=;TargetUrl=" followed by the
                            // Url; TargetNamespace is always written empty.
                            serviceObjectModelFunction.AdditionalInformation = String.Format("MethodName={0};TargetNamespace={1};TargetUrl={2}", method.Name, "", Url);

                            ParameterInfo[] SoapParameters = method.GetParameters();

                            foreach (ParameterInfo param in SoapParameters)
                            {
                                ReflectedParameter ServiceObjectModelParameter = new ReflectedParameter();
                                ServiceObjectModelParameter.Name = ServiceObjectModelParameter.FriendlyName = param.Name;
                                ServiceObjectModelParameter.IsOptional = param.IsOptional;
                                ServiceObjectModelParameter.IsSelected = true;

                                // Retreive direction info
                                ServiceObjectModelParameter.Direction = (param.ParameterType.Name.IndexOf("&") > -1) ? Direction.InOut : Direction.In;
                                // Precedence is by order: a by-ref type first gives InOut, an out
                                // parameter (also by-ref) is then set to Out, and a return-value
                                // parameter ends as InOut.
                                if (param.IsOut) ServiceObjectModelParameter.Direction = Direction.Out;
                                if (param.IsRetval) ServiceObjectModelParameter.Direction = Direction.InOut;

                                // Retrieve default value.
                                ServiceObjectModelParameter.Defaultvalue = (param.DefaultValue != null) ? param.DefaultValue.ToString() : String.Empty;

                                // Retrieve datatype
                                SetDatatype(param.ParameterType, ref ServiceObjectModelParameter, ref ServiceObjectModelStructures);

                                serviceObjectModelFunction.Parameters.Add(ServiceObjectModelParameter);
                            }

                            // retrieve return type

                            if (method.ReturnType.Name.ToLower() != "void")
                            {
                                // The return value is appended after the real parameters as an
                                // output named "ResultValue"; its datatype and any structure are
                                // resolved the same way as for parameters.
                                ReflectedParameter ServiceObjectModelReturnValueParam = new ReflectedParameter();
                                ServiceObjectModelReturnValueParam.Direction = Direction.Out;
                                ServiceObjectModelReturnValueParam.Name = ServiceObjectModelReturnValueParam.FriendlyName = "ResultValue";
                                ServiceObjectModelReturnValueParam.IsSelected = true;
                                // Retrieve datatype
                                SetDatatype(method.ReturnType, ref ServiceObjectModelReturnValueParam, ref ServiceObjectModelStructures);
                                serviceObjectModelFunction.Parameters.Add(ServiceObjectModelReturnValueParam);
                            }

                            serviceObjectModelFunctions.Add(serviceObjectModelFunction);
                        }
                    }
                }
            }

            return serviceObjectModelFunctions;
        }

        /// <summary>
        /// Hashes the UTF-16 bytes of the text and returns 32 uppercase hex characters; the buffer
        /// of two bytes per char fits UTF-16 code units exactly. Identical WSDL text always yields
        /// the same key.
        /// </summary>
        private string GetMd5Sum(string str)
        {
            Encoder enc = System.Text.Encoding.Unicode.GetEncoder();
            byte[] buffer = new byte[str.Length * 2];
            enc.GetBytes(str.ToCharArray(), 0, str.Length, buffer, 0, true);
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] result = md5.ComputeHash(buffer);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < result.Length; i++)
                sb.Append(result[i].ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// Gives a path such as the temp folder plus "&lt;32 hex
        /// chars&gt;_ServiceObjectModel_tmp.dll", shared by the cache lookup and the compiler
        /// output.
        /// </summary>
        private string GetTempFilePath(string Md5Hash)
        {
            return Path.Combine(Path.GetTempPath(), Md5Hash + "_ServiceObjectModel_tmp.dll");
        }

        /// <summary>
        /// Returns true when the file's owner SID is the current Windows user or one of that user's
        /// groups; a null owner returns false.
        /// </summary>
        private static bool IsOwnedByCurrentUser(string path)
        {
            IdentityReference owner = File.GetAccessControl(path).GetOwner(typeof(SecurityIdentifier));
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return owner != null && (owner.Equals(identity.User) || (identity.Groups != null && identity.Groups.Contains(owner)));
            }
        }

        private Assembly LoadFromCache(string Md5Hash)
        {
            string tempFilepath = GetTempFilePath(Md5Hash);
            // A cached DLL is used only if it exists and passes the ownership check; otherwise
            // null makes the caller compile again into the same path.
            if (File.Exists(tempFilepath) && IsOwnedByCurrentUser(tempFilepath))
            {
                return Assembly.LoadFrom(tempFilepath);
            }
            else
            {
                return null;
            }
        }

        public Assembly CreateAssemblyFromWsdl(string Wsdl, string Url)
        {
            // The cache is keyed on the WSDL text, not on Url, so two URLs that serve identical
            // WSDL share one assembly.
            string md5sum = GetMd5Sum(Wsdl);
            Assembly assembly = LoadFromCache(md5sum);
            if (assembly != null) return assembly;

            XmlTextReader xmlreader = new XmlTextReader(new StringReader(Wsdl));
            // With no resolver, parsing does not fetch external entities or DTDs, and malformed
            // WSDL throws here before any network discovery.
            xmlreader.XmlResolver = null;
            ServiceDescription sd = ServiceDescription.Read(xmlreader);
            xmlreader.Close();

            // This name must stay equal to the string checked in SetDatatype, or complex types
            // would be mapped as flat values.
            CodeNamespace cn = new CodeNamespace("DummyProxy.SourceCode.ServiceObjectModel.WebServices");

            // Retrieve schemas and wsdl's from url or uri
            ServiceDescriptionImporter sdi = new ServiceDescriptionImporter();
            DiscoveryClientProtocol dcp = new DiscoveryClientProtocol();

            // Discovery starts from Url, and ResolveAll then downloads the documents it
            // references, such as imported WSDLs and schemas.
            dcp.DiscoverAny(Url);
            dcp.ResolveAll();

            // Each discovered service description and schema goes into the importer, so types
            // defined in separate schema files are available when generating the proxy.
            foreach (object foundObject in dcp.Documents.Values)
            {
                if (foundObject is ServiceDescription)
                {
                    sdi.AddServiceDescription((ServiceDescription)foundObject, null, null);
                }
                if (foundObject is XmlSchema)
                {
                    sdi.Schemas.Add((XmlSchema)foundObject);
                }
            }

            // from this point on sdi contains the complete import of a web service
            sdi.ProtocolName = "Soap";
            sdi.Import(cn, null);

            #region Compiling the proxy class
            Microsoft.CSharp.CSharpCodeProvider cscp = new Microsoft.CSharp.CSharpCodeProvider();
            ICodeGenerator cg = cscp.CreateGenerator();
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);

            // The generated proxy is rendered as C# source text, which is then compiled below.
            cg.GenerateCodeFromNamespace(cn, sw, null);

            string sourcecode = sb.ToString();

            sw.Close();

            #region compiler parameters
            CompilerParameters cp = new CompilerParameters();
            cp.ReferencedAssemblies.Add("System.dll");
            cp.ReferencedAssemblies.Add("System.Xml.dll");
            cp.ReferencedAssemblies.Add("System.Web.Services.dll");
            cp.ReferencedAssemblies.Add("System.Data.dll");
            #endregion

            // Writing to the cache path lets the next call with the same WSDL text hit
            // LoadFromCache instead of compiling.
            cp.OutputAssembly = GetTempFilePath(md5sum);
            cp.GenerateExecutable = false;
            cp.GenerateInMemory = false;
            cp.IncludeDebugInformation = false;
            CompilerResults cr = cscp.CreateCompiler().CompileAssemblyFromSource(cp, sourcecode);

            // The Errors collection holds warnings as well as errors, so any entry aborts, and the
            // exception reports only the count.
            if (cr.Errors.Count > 0)
            {
                throw new Exception("Build failed: " + cr.Errors.Count.ToString() + " errors");
            }
            return cr.CompiledAssembly;
            #endregion
        }

        /// <summary>
        /// Returns the wsdl from the URI
        /// </summary>
        /// <param name="Uri">Url of the wsdl's location</param>
        /// <param name="Credentials"></param>
        /// <returns></returns>
        public string GetWsdl(string Uri, System.Net.NetworkCredential Credentials)
        {
            WebRequest wr = WebRequest.Create(Uri);
            if (Credentials != null)
            {
                // PreAuthenticate makes the credentials go with the request without waiting for a
                // challenge.
                wr.PreAuthenticate = true;
                wr.Credentials = Credentials;
            }
            Stream s = wr.GetResponse().GetResponseStream();
            // The body is decoded as UTF-8 whatever the response headers say, although a byte
            // order mark in the stream still takes precedence in the reader.
            Encoding enc = System.Text.Encoding.GetEncoding("utf-8");
            StreamReader sr = new StreamReader(s, enc);
            string wsdlContents = sr.ReadToEnd();
            sr.Close();
            return wsdlContents;
        }
    }
}
