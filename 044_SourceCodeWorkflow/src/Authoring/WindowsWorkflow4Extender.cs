/*
 * Extender for Windows Workflow 4 code projects. It picks a C# or Visual Basic project name,
 * template and project content from its Language, and supplies a fixed list of assembly
 * references. It also turns the item's code files into an XML runtime data string that names the
 * context and workflow assemblies and types. Language starts unset and, on its first read, falls
 * back to the owning process's default language and caches it. Only once the language is set, by
 * that read, the setter, load or clone, is it written on save.
 */
using System;
using System.Drawing.Design;
using System.Text;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Workflow.Images;
using System.Windows.Forms;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Authoring
{
    public sealed class WindowsWorkflow4Extender : Extender
    {
        #region Fields

        /// <summary>
        /// Holds the language only after _hasLanguageBeenSet is true; before that the Language
        /// getter ignores this field.
        /// </summary>
        private SupportedLanguages _language;

        /// <summary>
        /// Reference list built on the first read of References, reused after that, and dropped on
        /// Dispose.
        /// </summary>
        private String[] _references;

        /// <summary>
        /// Marks whether _language holds a chosen or cached value; it controls both the Language
        /// getter's fallback and whether OnSave writes Language.
        /// </summary>
        private Boolean _hasLanguageBeenSet;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsWorkflow4Extender"/> class.
        /// </summary>
        public WindowsWorkflow4Extender()
        {
            _hasLanguageBeenSet = false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the type of the workflow.
        /// </summary>
        /// <value>The type of the workflow.</value>
        public String WorkflowType
        {
            // Full workflow type name, for example root namespace "Root.Sub" and class "Main" give
            // "Root.Sub.Main".
            get { return ItemRootNamespace + "." + ItemClassName; }
        }
        #endregion

        #region PersistableObject Members

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Content without a Language entry leaves the flag unset, so the getter keeps falling
            // back to the process default.
            if (content.HasProperty("Language"))
            {
                // Going through the setter marks the language as set, so a loaded value is written
                // again on the next save.
                Language = (SupportedLanguages) content.GetPropertyAsEnum("Language", typeof(SupportedLanguages));
            }
        }

        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        { 
            base.OnSave(content);

            // Written only once a language has been chosen or cached by the getter; otherwise the
            // entry is left out and a later load falls back again.
            if (_hasLanguageBeenSet)
            {
                content.SetProperty("Language", Language);
            }
        }
        #endregion

        #region PersistableContainerObject Members

        public override T Clone<T>()
        {
            WindowsWorkflow4Extender clone = base.Clone<WindowsWorkflow4Extender>();

            // Reading Language here may cache the process default, and the setter marks the
            // clone's language as set, so a clone always saves an explicit Language.
            clone.Language = Language;
            
            return clone as T;
        }

        #endregion

        #region Extender Members
        protected override String OnGetRuntimeData()
        {
            // Having code files without a context assembly raises an exception whose resource
            // message is formatted with this type's name.
            if (ContextAssemblyName == null && CodeFiles.Count > 0)
            {
                throw new Exception(String.Format(Resources.ErrorExtenderProjectAssemblyMissing, typeof(WindowsWorkflow4Extender).Name));
            }

            // With no code files, or (checked below) only files whose content is whitespace, the
            // result is an empty string rather than a Data element.
            if (CodeFiles.Count == 0)
            {
                return String.Empty;
            }

            Boolean empty = true;

            if (CodeFiles.Count > 0)
            {
                // Stops at the first file whose trimmed content is not empty; one such file is
                // enough to emit data.
                for (Int32 i = 0; i < CodeFiles.Count; i++)
                {
                    if (CodeFiles[i].Content.Trim().Length > 0)
                    {
                        empty = false;
                        break;
                    }
                }
            }

            if (empty)
            {
                return String.Empty;
            }

            // Builds one Data element with four children: the full names of the context and
            // workflow assemblies, WorkflowType, and ContextType made from ContextRootNamespace
            // and ContextClassName joined by a dot.
            StringBuilder data = new StringBuilder();
            data.Append("<Data>");
            data.Append("<ContextAssembly>");
            data.Append(ContextAssemblyName.FullName);
            data.Append("</ContextAssembly>");
            data.Append("<WorkflowAssembly>");
            data.Append(WorkflowAssemblyName.FullName);
            data.Append("</WorkflowAssembly>");
            data.Append("<WorkflowType>");
            data.Append(WorkflowType);
            data.Append("</WorkflowType>");
            data.Append("<ContextType>");
            data.Append(ContextRootNamespace);
            data.Append(".");
            data.Append(ContextClassName);
            data.Append("</ContextType>");
            data.Append("</Data>");


            return data.ToString();
        }

        protected override String Name
        {
            get { return typeof(WindowsWorkflow4Extender).Name; }
        }

        protected override String[] References
        {
            get
            {
                // Created once and reused by later reads until Dispose clears it.
                if (_references == null)
                {
                    _references = new String[]
                    {
                         "Microsoft.CSharp"
                        ,"System"
                        ,"System.Activities"
                        ,"System.Core"
                        ,"System.Data"
                        ,"System.ServiceModel"
                        ,"System.ServiceModel.Activities"
                        ,"System.Xaml"
                        ,"System.Xml"
                        ,"System.Xml.Linq"
                    };
                  

                }

                return _references;
            }
        }

        /// <summary>
        /// Gets the extender project base name.
        /// </summary>
        /// <value>The extender project base name.</value>
        public override String ExtenderProjectBaseName
        {
            get 
            {
                // Any language other than Visual Basic gets the C# name; the {0} in the result is
                // a format placeholder left for the caller.
                if (Language == SupportedLanguages.VisualBasic)
                {
                    return "VBWinWF4-{0}.vbproj";
                }
                else
                {
                    return "CSWinWF4-{0}.csproj";
                }
            }
        }
        /// <summary>
        /// Gets the extender project content.
        /// </summary>
        /// <value>The extender project content.</value>
        public override String ExtenderProjectContent
        {
            get
            {
                if (Language == SupportedLanguages.VisualBasic)
                {
                    // Only build major version 4 and above is supported, and an older version
                    // raises NotSupportedException for either language. Every
                    // "$configurationfolder$" token in the resource text is replaced with the
                    // configuration folder path.
                    if (BuildVersion.Major >= 4)
                    {
                        return Resources.WinWF2010ExtenderProjectContentVB.Replace("$configurationfolder$", ConfigurationManager.ConfigurationFolder);
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
                else
                {
                    if (BuildVersion.Major >= 4)
                    {
                        return Resources.WinWF2010ExtenderProjectContentCS.Replace("$configurationfolder$", ConfigurationManager.ConfigurationFolder);
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
            }
        }
        /// <summary>
        /// Gets the extender project template.
        /// </summary>
        /// <value>The extender project template.</value>
        public override String ExtenderProjectTemplate
        {
            get        
            {
                if (Language == SupportedLanguages.VisualBasic)
                {
                    // Relative template archive path, chosen by language in the same way as the
                    // project name.
                    return @"VisualBasic\EmptyWorkflowProject.zip";
                }
                else
                {
                    return @"CSharp\EmptyWorkflowProject.zip";
                }
            }
        }
        #endregion

        #region IHasCodeContent Members

        public override SupportedLanguages Language
        {
            get 
            {
                // The first read with an owning process and no chosen language copies
                // Process.DefaultLanguage and marks it set, so the value stays fixed even if the
                // process default later changes.
                if (Process != null && _hasLanguageBeenSet == false)
                {
                    _language = Process.DefaultLanguage;
                    _hasLanguageBeenSet = true;
                    return _language;
                }
                else if (_hasLanguageBeenSet == false)
                {
                    // Without a process, C# is returned but not cached, so a process attached
                    // later can still supply its default.
                    return SupportedLanguages.CSharp;
                }
                else
                {
                    return _language;
                }
            }
            set 
            {
                // The flag is raised whether or not the value differs, so any assignment counts as
                // a choice that OnSave will write.
                _hasLanguageBeenSet = true;
                OnNotifyPropertyChanged("Language", ref _language, value); 
            }
        }
        #endregion

        #region Disposable Members
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(Boolean disposing)
        {
            // A second Dispose returns here without reaching the base again.
            if (this.IsDisposed)
            {
                return;
            }

            // Drops the cached reference list; a later read of References would build it again.
            _references = null;

            base.Dispose(disposing); 
        }
        #endregion
    }
}
