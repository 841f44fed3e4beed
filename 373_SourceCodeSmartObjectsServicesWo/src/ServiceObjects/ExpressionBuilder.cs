/*
 * Turns notebook files with the .jsonata-book extension in a specs folder into .jsonata expression
 * files and reports each one as a row of a result table. DescribeServiceObject builds the schema:
 * three properties, and two methods whose input, required and return properties are picked by
 * method name. At run time the constructor resolves the specs folder, and Execute dispatches on
 * the first method's name. It passes each notebook to
 * JsonataExpressionBuilder.ExtractJsonataExpressions, writes the text beside the notebook and adds
 * a row to the base class's ResultTable. Extraction or write failures are logged and recorded as
 * rows with Success false rather than thrown.
 */
using Newtonsoft.Json.Linq;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces;
using SourceCode.SmartObjects.Services.WorkflowImporter.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using ExpressionBuilderResx = SourceCode.SmartObjects.Services.WorkflowImporter.Resources.ExpressionBuilder;
using MetaData = SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.ServiceObjects
{
    /// <summary>
    /// Utility service object to automatically build expressions.
    /// </summary>
    [ServiceObject("ExpressionBuilder", "Expression Builder", "Utility service object to build expressions for the Workflow Importer.")]
    public class ExpressionBuilder : ServiceObjectBase
    {
        /// <summary>
        /// These names serve both as schema property names and as ResultTable column names in
        /// Execute, so they must stay in step.
        /// </summary>
        private const string PropNotebook = "Notebook";
        private const string PropOutputFile = "OutputFile";
        private const string PropSuccess = "Success";

        /// <summary>
        /// Execute's switch compares against these names, so a method renamed here but not there
        /// ends in the NotSupportedException branch.
        /// </summary>
        private const string MethodBuildExpressionFromNotebook = "BuildExpressionFromNotebook";
        private const string MethodBuildAllExpressions = "BuildAllExpressions";

        internal const string ServiceObjectName = "ExpressionBuilder";

        private Serilog.ILogger Logger { get; set; }
        /// <summary>
        /// Folder that is searched for notebooks and that also receives the generated .jsonata
        /// files.
        /// </summary>
        private string SpecsPath { get; set; }

        public ExpressionBuilder(ServiceObject svcServiceObject,
                      ServiceConfiguration serviceConfiguration,
                      Serilog.ILogger logger,
                      IDesignerManagementClient designerManagementClient,
                      IServiceManagementClient serviceManagementClient,
                      IServiceMarshalling serviceMarshalling,
                      IServerMarshaling serverMarshalling) :
            base(svcServiceObject, serviceMarshalling, serverMarshalling)
        {
            Logger = logger;

            // A rooted value is used unchanged; anything else is combined with the host base
            // directory, so "Specs" under base "C:\Host\" gives "C:\Host\Specs". A missing setting
            // is null, IsPathRooted(null) is false, and the built-in relative default is used. An
            // empty string is not null, so it resolves to the base directory itself.
            var specsPath = serviceConfiguration["Specs Path"]?.ToString();
            SpecsPath = Path.IsPathRooted(specsPath) ? specsPath : @Path.Combine(AppDomain.CurrentDomain.BaseDirectory, specsPath ?? @"..\..\ServiceBroker\Conversion\Specs");
        }

        public static ServiceObject DescribeServiceObject()
        {
            ServiceObject serviceObject = new ServiceObject(ServiceObjectName)
            {
                MetaData =
                {
					DisplayName = ExpressionBuilderResx.ObjectDisplayName,
                    Description = ExpressionBuilderResx.ObjectDescription
                },
                Active = true
            };

            // default values for optional ServiceObject properties
            serviceObject.MetaData.ServiceProperties.Add("type", typeof(ExpressionBuilder).FullName);

            // Properties must exist before AddMethods runs, because the method helpers look them
            // up by name in serviceObject.Properties.
            AddProperties(serviceObject);
            AddMethods(serviceObject);

            serviceObject.Version = "2.0";

            return serviceObject;
        }

        private static void AddMethods(ServiceObject serviceObject)
        {
            // Read method that takes the notebook name as its input and produces a single row.
            serviceObject.Methods.Create(new Method(MethodBuildExpressionFromNotebook)
                                {
                                    MetaData = { DisplayName = ExpressionBuilderResx.BuildExpressionFromNotebookMethodDisplayName, Description = ExpressionBuilderResx.BuildExpressionFromNotebookMethodDescription },
                                    Type = ServiceSDK.Types.MethodType.Read,
                                    Validation = GetRequiredProperties(serviceObject, MethodBuildExpressionFromNotebook),
                                    InputProperties = GetInputProperties(serviceObject, MethodBuildExpressionFromNotebook),
                                    ReturnProperties = GetReturnProperties(serviceObject, MethodBuildExpressionFromNotebook),
                                    MethodParameters = GetMethodParameters(methodName: MethodBuildExpressionFromNotebook)
                                });

            // List method with no inputs that yields one row per notebook found.
            serviceObject.Methods.Create(new Method(MethodBuildAllExpressions)
                                {
                                    MetaData = { DisplayName = ExpressionBuilderResx.BuildAllExpressionsMethodDisplayName, Description = ExpressionBuilderResx.BuildAllExpressionsMethodDescription },
                                    Type = ServiceSDK.Types.MethodType.List,
                                    Validation = GetRequiredProperties(serviceObject, MethodBuildAllExpressions),
                                    InputProperties = GetInputProperties(serviceObject, MethodBuildAllExpressions),
                                    ReturnProperties = GetReturnProperties(serviceObject, MethodBuildAllExpressions),
                                    MethodParameters = GetMethodParameters(methodName: MethodBuildAllExpressions)
                                });
        }

        private static void AddProperties(ServiceObject serviceObject)
        {
            serviceObject.Properties.Create(new Property(PropNotebook, SoType.Text.GetNetType(), SoType.Text, new MetaData(ExpressionBuilderResx.NotebookPropLabel, ExpressionBuilderResx.NotebookPropDescription)));
            serviceObject.Properties.Create(new Property(PropOutputFile, SoType.File.GetNetType(), SoType.File, new MetaData(ExpressionBuilderResx.OutputFilePropLabel, ExpressionBuilderResx.OutputFilePropDescription)));
            serviceObject.Properties.Create(new Property(PropSuccess, SoType.YesNo.GetNetType(), SoType.YesNo, new MetaData(ExpressionBuilderResx.SuccessPropertyLabel, ExpressionBuilderResx.SuccessPropertyDescription)));
        }

        private static ReturnProperties GetReturnProperties(ServiceObject serviceObject, string methodName)
        {
            ReturnProperties returnProperties = new ReturnProperties();

            // Both methods return all three properties; any other name gets an empty set.
            if (methodName == MethodBuildExpressionFromNotebook ||
                methodName == MethodBuildAllExpressions)
            {
                returnProperties.Add(serviceObject.Properties[PropNotebook]);
                returnProperties.Add(serviceObject.Properties[PropOutputFile]);
                returnProperties.Add(serviceObject.Properties[PropSuccess]);
            }

            return returnProperties;
        }

        private static InputProperties GetInputProperties(ServiceObject serviceObject, string methodName)
        {
            InputProperties inputProperties = new InputProperties();

            // Only the single-notebook method takes an input; BuildAllExpressions runs on the
            // whole folder.
            if (methodName == MethodBuildExpressionFromNotebook)
            {
                inputProperties.Add(serviceObject.Properties[PropNotebook]);
            }

            return inputProperties;
        }

        /// <summary>
        /// Returns an empty collection whatever methodName is, so neither method declares
        /// parameters.
        /// </summary>
        private static MethodParameters GetMethodParameters(string methodName)
        {
            MethodParameters methodParameters = new MethodParameters();

            return methodParameters;
        }

        /// <summary>
        /// Makes Notebook mandatory for the single-notebook method; BuildAllExpressions gets an
        /// empty requirement list.
        /// </summary>
        private static Validation GetRequiredProperties(ServiceObject serviceObject, string methodName)
        {
            RequiredProperties requiredProperties = new RequiredProperties();

            if (methodName == MethodBuildExpressionFromNotebook)
            {
                requiredProperties.Add(serviceObject.Properties[PropNotebook]);
            }

            return new Validation() { RequiredProperties = requiredProperties };
        }

        public override DataTable Execute()
        {
            var methodParameters = ServiceObject.Methods[0].MethodParameters.Where(parameter => parameter.Value is not null && !string.IsNullOrEmpty(parameter.Value.ToString().Trim())).ToDictionary(parameter => parameter.Name, parameter => parameter.Value);
            // Null values and values that are blank after trimming are dropped, so a Notebook of "
            // " counts as not supplied and hits the ArgumentException below.
            var properties = ServiceObject.Properties.Where(prop => prop.Value != null && !string.IsNullOrEmpty(prop.Value.ToString().Trim())).ToDictionary(prop => prop.Name, prop => prop.Value);
            // The folder is listed before the switch, so a missing SpecsPath throws for either
            // method. The returned entries are full paths because SpecsPath is absolute.
            var notebookFiles = Directory.GetFiles(SpecsPath, "*.jsonata-book");
            switch (ServiceObject.Methods[0].Name)
            {
                case MethodBuildExpressionFromNotebook:

                    // verify if all required parameters are supplied
                    if (!properties.ContainsKey(PropNotebook))
                    {
                        throw new ArgumentException(string.Format("The required parameter '{0}' was not supplied.", PropNotebook));
                    }

                    {
                        var notebook = properties[PropNotebook].ToString();
                        // Matches on the file name without extension, ignoring case, so Notebook
                        // "orders" finds ".../Orders.jsonata-book". FirstOrDefault yields null
                        // when nothing matches.
                        var file = notebookFiles.FirstOrDefault(file => Path.GetFileNameWithoutExtension(file).Equals(notebook, StringComparison.OrdinalIgnoreCase));
                        // File.Exists(null) is false, so an unmatched name throws here with the
                        // supplied notebook name instead of becoming a failed row.
                        if (!File.Exists(file))
                        {
                            throw new FileNotFoundException(string.Format("The notebook file '{0}' was not found.", file ?? notebook));
                        }

                        DataRow row = this.ResultTable.NewRow();
                        try
                        {
                            // file is already a full path, and Path.Combine returns a rooted
                            // second argument unchanged, so this resolves to file itself.
                            var expression = JsonataExpressionBuilder.ExtractJsonataExpressions(Path.Combine(SpecsPath, file));

                            // The output name comes from the supplied value, not from the matched
                            // file's casing, so "ORDERS" writes ORDERS.jsonata. WriteAllText
                            // replaces any existing file.
                            var outputFile = Path.Combine(SpecsPath, $"{notebook}.jsonata");
                            File.WriteAllText(outputFile, expression);
                            // The expression is base64-encoded from its UTF-8 bytes so it can be
                            // embedded in the file XML below.
                            var base64Encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(expression));
                            Logger.Information($"Successfully built expression from notebook '{notebook}' and saved to '{outputFile}'.");
                            row[PropNotebook] = notebook;
                            row[PropSuccess] = true;
                            // A File-typed property carries its value as an XML fragment holding
                            // the file name and base64 content.
                            row[PropOutputFile] = $"<file><name>{notebook}.jsonata</name><content>{base64Encoded}</content></file>";
                        }
                        catch (Exception ex)
                        {
                            // Any failure in extraction, writing or logging lands here and is
                            // reported through the row rather than rethrown.
                            Logger.Error(ex, $"An error occurred while building the expression from notebook '{notebook}'.");
                            row[PropNotebook] = notebook;
                            row[PropSuccess] = false;
                            // No output file is produced on failure, so the column is set to
                            // DBNull instead of being left unset.
                            row[PropOutputFile] = DBNull.Value;
                        }
                        // The row is added after either branch, so the caller always gets exactly
                        // one row for the requested notebook.
                        ResultTable.Rows.Add(row);

                        break;
                    }

                case MethodBuildAllExpressions:
                    // Each notebook is handled in its own try block, so one failure does not stop
                    // the rest. An empty folder yields an empty table.
                    foreach (var file in notebookFiles)
                    {
                        DataRow row = this.ResultTable.NewRow();
                        try
                        {
                            var expression = JsonataExpressionBuilder.ExtractJsonataExpressions(Path.Combine(SpecsPath, file));

                            // The output takes the notebook's own base name, so
                            // "Orders.jsonata-book" becomes "Orders.jsonata" in the same folder.
                            var outputFile = Path.Combine(SpecsPath, $"{Path.GetFileNameWithoutExtension(file)}.jsonata");
                            File.WriteAllText(outputFile, expression);
                            var base64Encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(expression));
                            Logger.Information($"Successfully rebuilt expression from notebook '{file}' and saved to '{outputFile}'.");
                            // The Notebook column holds the base name rather than the full path,
                            // matching the value the single-notebook method accepts.
                            row[PropNotebook] = $"{Path.GetFileNameWithoutExtension(file)}";
                            row[PropSuccess] = true;
                            row[PropOutputFile] = $"<file><name>{Path.GetFileNameWithoutExtension(file)}.jsonata</name><content>{base64Encoded}</content></file>";
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, $"An error occurred while rebuilding the expression from notebook '{file}'.");
                            row[PropNotebook] = $"{Path.GetFileNameWithoutExtension(file)}";
                            row[PropSuccess] = false;
                            row[PropOutputFile] = DBNull.Value;
                        }
                        // Rows keep the order returned by Directory.GetFiles, which is not
                        // guaranteed to be sorted.
                        ResultTable.Rows.Add(row);
                    }
                    break;

                default:
                    // Reached when the first method's name matches neither constant. The folder
                    // listing above has already run by this point.
                    throw new NotSupportedException(string.Format("The method '{0}' is not supported.", ServiceObject.Methods[0].Name));
            }

            // The base class builds ResultTable lazily from the service object's properties, so
            // its columns are Notebook, OutputFile and Success.
            return this.ResultTable;
        }
    }
}
