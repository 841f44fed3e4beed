/*
 * Base for builders that generate C# source and compile it into an in-memory assembly.
 * BuildAssembly first runs the generation steps, by default GenerateClasses then GenerateProxy. It
 * then sets compiler references and options and hands compilation to the subclass's
 * CompileAssembly. Compiler errors become one RestBrokerException, and any output file written to
 * disk is deleted afterwards.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using Microsoft.CSharp;
using Newtonsoft.Json.Serialization;
using RestSharp;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    public abstract class AssemblyBuilder
    {
        /// <summary>
        /// File name of the compiled assembly, joined to the compiler's temporary directory to form
        /// the output path.
        /// </summary>
        protected String AssemblyName { get; private set; }

        protected AssemblyBuilder(String assemblyName)
        {
            AssemblyName = assemblyName;
        }

        public abstract void GenerateClasses();
        public abstract void GenerateProxy();

        public virtual Assembly BuildAssembly()
        {
            // The order matters: generated classes exist before the proxy is generated, and both
            // are generated before compilation.
            return BuildAssembly(new Action[] { GenerateClasses, GenerateProxy });
        }

        protected Assembly BuildAssembly(params Action[] methods)
        {
            // Null steps are skipped, so a subclass can pass null to leave out a generation stage.
            foreach (Action method in methods.Where(m => m != null)) { method(); }

            var compilerParameters = new CompilerParameters();
            compilerParameters.AddReferencedAssemblies("System.dll", "System.Core.dll", "System.Data.dll", "System.Xml.dll");
            // GetType() gives the concrete subclass, so the generated code can also reference
            // types from the assembly that holds the subclass.
            compilerParameters.AddReferencedAssemblies(typeof(RestClient),
                                                       typeof(JsonProperty),
                                                       typeof(HttpException),
                                                       typeof(System.Xml.Linq.XElement),
                                                       typeof(IEndpointFormatter),
                                                       typeof(RestBrokerException),
                                                       GetType());
            compilerParameters.CompilerOptions = "/optimize";
            // The assembly is loaded in memory, yet an output path is still set; the finally block
            // below removes any file written there.
            compilerParameters.GenerateInMemory = true;
            compilerParameters.OutputAssembly = Path.Combine(Path.GetDirectoryName(compilerParameters.TempFiles.BasePath)??String.Empty, AssemblyName);
            return BuildAssembly(compilerParameters);
        }

        private Assembly BuildAssembly(CompilerParameters compilerParameters)
        {
            try
            {
                // Requests the v4.0 C# compiler, and disposes the provider once compilation is
                // over.
                var codeDomProvider = new CSharpCodeProvider(new Dictionary<String, String>() { { "CompilerVersion", "v4.0" } });
                using (codeDomProvider)
                {
                    var results = CompileAssembly(compilerParameters, codeDomProvider);
                    if (results.Errors.HasErrors)
                    {
                        var error = new StringBuilder();
                        foreach (CompilerError err in results.Errors)
                        {
                            // Only errors count; warnings never fail the build or appear in the
                            // report.
                            if (err.IsWarning)
                            {
                                continue;
                            }
                            if (err.ErrorText.Contains("is too long or invalid"))
                            {
                                // If the over-long name is the only error, it is thrown on its own
                                // without the generic "unable to create" header.
                                if (results.Errors.Cast<CompilerError>().Count(e => !e.IsWarning) == 1)
                                {
                                    throw new RestBrokerException(String.Format(CultureInfo.CurrentCulture, Resources.Error_FeatureNameTooLong));
                                }
                                error.AppendFormat(CultureInfo.CurrentCulture, Resources.Error_FeatureNameTooLong);
                            }
                            else
                            {
                                // Each other error is listed as number, text and (line,column)
                                // position within the generated source.
                                error.AppendFormat(CultureInfo.CurrentCulture, "{0}: {1} - {2} ({3},{4})", Resources.Error_Compiler, err.ErrorNumber, err.ErrorText, err.Line, err.Column);
                            }
                            error.AppendLine();
                        }
                        // Reached only when at least one error exists; every error line is
                        // gathered into a single exception.
                        throw new RestBrokerException(Resources.Error_UnableToCreateFeature + System.Environment.NewLine + error);
                    }
                    return results.CompiledAssembly;
                }
            }
            finally
            {
                // Runs on success and on failure, so no compiled file is left behind in the
                // temporary directory.
                if (File.Exists(compilerParameters.OutputAssembly))
                {
                    File.Delete(compilerParameters.OutputAssembly);
                }
            }
        }

        /// <summary>
        /// Subclasses decide what to compile, for example which generated sources, using the
        /// prepared parameters and provider.
        /// </summary>
        protected abstract CompilerResults CompileAssembly(CompilerParameters compilerParameters, CodeDomProvider codeProvider);
    }
}
