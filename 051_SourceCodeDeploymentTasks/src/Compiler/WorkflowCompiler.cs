/*
 * Compiles each non-excluded project file whose content type is compilable, then writes a small
 * assembly that holds only version attributes to OutputAssembly, and reports the combined result
 * to MSBuild. The project is the task's host object or, when there is none, a copy loaded from the
 * path of the MSBuild project instance reached through non-public fields of the build engine. Only
 * a project loaded this way is unloaded at the end. Before a file's content is compiled it is
 * validated: a non-warning validation error skips that compile and makes the task fail. Compiler
 * output, errors and warnings are forwarded to the MSBuild log.
 */
using System;
using System.Reflection;

using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

using System.CodeDom.Compiler;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Deployment;

namespace SourceCode.DeploymentTasks.Compiler
{
    /// <summary>
	/// MSBuild Task to compile a workflow project into an assembly
	/// </summary>
    public class WorkflowCompiler : Task
    {
        /// <summary>
        /// Backing field for OutputAssembly, the path the CodeDOM provider writes the version
        /// assembly to.
        /// </summary>
        private string _outputAssembly;
        private string _requestedTargetName;

        /// <summary>
        /// Returns true only when every compiled content reported success, no validation error was
        /// logged and the version assembly compiled without errors. Any exception that escapes is
        /// logged with its stack trace and gives false.
        /// </summary>
        public override bool Execute()
        {
            // Set only when this method loads the project itself, so the outer finally unloads
            // that copy and leaves a host-supplied project loaded.
            bool loadedProject = false;
            IProject project = null;
            try
            {
                // success is combined with each compile result, while errored records validation
                // errors; files with validation errors never reach Compile, so their failure shows
                // only through errored.
                bool success = true;
                bool errored = false;

                project = this.HostObject as IProject;
                
                if (project == null)
                {
                    // Any failure in this reflection walk is swallowed. project then stays null,
                    // and the task still builds the version assembly.
                    try
                    {
                        // Reads the engine's targetBuilderCallback field and then its
                        // projectInstance field. Each step is null-checked, so a missing field
                        // leaves project null instead of throwing.
                        BindingFlags b = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
                        if (this.BuildEngine != null)
                        {
                            FieldInfo f = this.BuildEngine.GetType().GetField("targetBuilderCallback", b);
                            if (f != null)
                            {
                                object targetBuilderCallback = f.GetValue(this.BuildEngine);
                                
                                if (targetBuilderCallback != null)
                                {
                                    FieldInfo f2 = targetBuilderCallback.GetType().GetField("projectInstance", b);
                                    if (f2 != null)
                                    {
                                        Microsoft.Build.Execution.ProjectInstance p = (Microsoft.Build.Execution.ProjectInstance)f2.GetValue(targetBuilderCallback);
                                        if (p != null)
                                        {
                                            project = new ProjectSystem.Project();
                                            // The project system loads its own copy from the
                                            // MSBuild project file's full path.
                                            project.Load(p.FullPath);
                                            loadedProject = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    { 
                    
                    }

                }


                if (project != null)
                {
                    // The cast to the concrete ProjectItemContainer throws InvalidCastException
                    // for any other IProject implementation; the outer catch logs that and returns
                    // false.
                    System.Collections.Generic.IList<IProjectFile> files = ((ProjectSystem.ProjectItemContainer)project).GetAllFiles(true);
                    foreach (IProjectFile file in files)
                    {
                        if (!file.Excluded && typeof(IProjectFileContent).IsAssignableFrom(file.ContentType))
                        {
                            // Only files opened here are closed in the inner finally, so files
                            // that were already open stay open.
                            bool wasOpened = false;
                            if (!file.IsOpen)
                            {
                                wasOpened = true;
                                file.Open(false);
                            }

                            IProjectFileContent content = file.Content as IProjectFileContent;
                            try
                            {
                                if (content != null)
                                {
                                    bool validationErrors = false;

                                    // The collection is disposed after enumeration. Non-warning
                                    // entries fail the task and warnings are only logged. Line and
                                    // column are passed as 0, so MSBuild reports the file without
                                    // a position.
                                    using (ValidationErrorCollection validationErrorCollection = ((IValidationContainer)content).Validate())
                                    {
                                        foreach (ValidationError validationError in validationErrorCollection)
                                        {
                                            if (!validationError.IsWarning)
                                            {
                                                errored = true;
                                                validationErrors = true;
                                                Log.LogError(validationError.Message, string.Empty, validationError.HelpKeyword, validationError.FileName, 0, 0, 0, 0, validationError.Message, validationError);
                                            }
                                            else
                                            {
                                                Log.LogWarning(string.Empty, string.Empty, validationError.HelpKeyword, validationError.FileName, 0, 0, 0, 0, validationError.Message, validationError);
                                            }
                                        }
                                    }

                                    // continue still runs the inner finally, so a file opened here
                                    // is closed even when its compile is skipped.
                                    if (validationErrors) continue;

                                    using (DeploymentResults results = content.Compile())
                                    {
                                        try
                                        {
                                            foreach (string output in results.Output)
                                            {
                                                Log.LogMessage(Microsoft.Build.Framework.MessageImportance.High, output);
                                            }

                                            foreach (CompilerError error in results.Errors)
                                            {
                                                if (!error.IsWarning)
                                                {
                                                    Log.LogError(string.Empty, error.ErrorNumber, string.Empty, error.FileName, 0, 0, 0, 0, error.ErrorText);
                                                }
                                                else
                                                {
                                                    Log.LogWarning(string.Empty, error.ErrorNumber, string.Empty, error.FileName, 0, 0, 0, 0, error.ErrorText, null);
                                                }
                                            }

                                            // Once any compile fails, success stays false, but
                                            // later files are still compiled and their errors
                                            // logged.
                                            success = success & results.Successful;
                                        }
                                        finally
                                        {
                                            content = null;
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                if (wasOpened)
                                {
                                    file.Close();
                                }
                            }
                        }
                    }
                }

                // Both attributes receive the same argument object, so the assembly version and
                // the file version are always the fixed 1.0.0.0.
                System.CodeDom.CodeCompileUnit assemblyVersion = new System.CodeDom.CodeCompileUnit();

                string sAssemblyVersion = "1.0.0.0";

                System.CodeDom.CodeAttributeArgument arg = new System.CodeDom.CodeAttributeArgument(new System.CodeDom.CodePrimitiveExpression(sAssemblyVersion));
                System.CodeDom.CodeAttributeDeclaration attrDecl = new System.CodeDom.CodeAttributeDeclaration("System.Reflection.AssemblyVersion", new System.CodeDom.CodeAttributeArgument[] { arg });
                assemblyVersion.AssemblyCustomAttributes.Add(attrDecl);


                System.CodeDom.CodeAttributeDeclaration attrDeclAssemblyFileVersion = new System.CodeDom.CodeAttributeDeclaration("System.Reflection.AssemblyFileVersion", new System.CodeDom.CodeAttributeArgument[] { arg });
                assemblyVersion.AssemblyCustomAttributes.Add(attrDeclAssemblyFileVersion);

                CompilerParameters param = new CompilerParameters();
                CompilerResults resultsVersion = null;

                try
                {

                    // Only OutputAssembly is set on the parameters, so every other compiler option
                    // keeps the CompilerParameters default.
                    using (System.CodeDom.Compiler.CodeDomProvider prov = System.CodeDom.Compiler.CodeDomProvider.CreateProvider("CSharp"))
                    {

                        param.OutputAssembly = this.OutputAssembly;
                        resultsVersion = prov.CompileAssemblyFromDom(param, assemblyVersion);
                    }

                    // Errors from the version compile are not logged. They only make the result
                    // false.
                    return success && !resultsVersion.Errors.HasErrors && !errored;
                }
                finally
                {
                    assemblyVersion = null;
                    param = null;
                    resultsVersion = null;
                }
            }
            catch (Exception ex)
            {
                Log.LogErrorFromException(ex, true, true, null);
                return false;
            }
            finally
            {
                // The project is cast to IUnloadableFileContent; only a project created in this
                // method reaches this call.
                if (loadedProject)
                {
                    ((IUnloadableFileContent)project).Unload();
                }

                project = null;
            }
        }


        [Required]
        public string OutputAssembly
        {
            get { return this._outputAssembly; }
            set { this._outputAssembly = value; }
        }


        public string RequestedTargetName
        {
            get { return this._requestedTargetName; }
            set { this._requestedTargetName = value; }
        }
    }
}
