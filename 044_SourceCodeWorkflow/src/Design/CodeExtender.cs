/*
 * Describes how workflow code is built and run for an item. It picks C# or Visual Basic project
 * names, content and templates by language and build version. It also produces XML runtime data
 * naming the workflow and, in CustomContext mode, the context assembly and type. The language
 * defaults to the process language on first read and is persisted only once set that way or
 * assigned. ContextMode and the language are carried through OnSave, OnLoad and Clone.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    public sealed class CodeExtender : Extender
    {
        #region Public Enums

        /// <summary>
        /// KOServerContext leaves the context elements out of the runtime data and changes Name;
        /// CustomContext includes them.
        /// </summary>
        public enum ExtenderContextMode
        {
            KOServerContext,
            CustomContext
        }
        #endregion Public Enums

        #region Private Fields

        private ExtenderContextMode _contextMode;
        private SupportedLanguages _language;
        /// <summary>
        /// True once Language was assigned or taken from the process. It decides whether Language
        /// is saved and whether the getter returns _language or Unknown.
        /// </summary>
        private bool _hasLanguageBeenSet;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// A new instance starts in CustomContext mode with no language chosen.
        /// </summary>
        public CodeExtender()
        {
            _contextMode = ExtenderContextMode.CustomContext;
            _hasLanguageBeenSet = false;
        }

        /// <summary>
        /// Sets the mode through the property, which raises a ContextMode change notification.
        /// </summary>
        public CodeExtender(ExtenderContextMode mode)
        {
            this.ContextMode = mode;
        }
        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Returns empty when there are no code files or every file is null or whitespace. The
        /// assembly check runs before the mode is looked at, so even KOServerContext throws when
        /// code files exist without a context assembly name. For CustomContext with root namespace
        /// "A" and class "B", the result is
        /// &lt;Data&gt;&lt;ContextAssembly&gt;…&lt;/ContextAssembly&gt;&lt;WorkflowAssembly&gt;…&lt;/WorkflowAssembly&gt;&lt;WorkflowType&gt;…&lt;/WorkflowType&gt;&lt;ContextType&gt;A.B&lt;/ContextType&gt;&lt;/Data&gt;.
        /// KOServerContext yields only the two workflow elements.
        /// </summary>
        protected override string OnGetRuntimeData()
        {
            if (this.ContextAssemblyName == null && CodeFiles.Count != 0)
                throw new Exception(String.Format(Resources.ErrorExtenderProjectAssemblyMissing, typeof(CodeExtender).Name));

            if (this.CodeFiles.Count == 0)
                return String.Empty;

            bool codeIsEmpty = true;
            if (CodeFiles.Count > 0)
            {
                // The loop stops at the first file with non-whitespace content; one such file is
                // enough to produce runtime data.
                for (int index = 0; index < CodeFiles.Count; index++)
                {
                    if (CodeFiles[index].Content != null && CodeFiles[index].Content.Trim().Length > 0)
                    {
                        codeIsEmpty = false;
                        break;
                    }
                }
            }

            if (codeIsEmpty)
                return string.Empty;
                        
            System.Text.StringBuilder runtime = new System.Text.StringBuilder();
            runtime.Append("<Data>");

            if (this.ContextMode == ExtenderContextMode.CustomContext)
            {
                runtime.Append("<ContextAssembly>");
                runtime.Append(this.ContextAssemblyName.FullName);
                runtime.Append("</ContextAssembly>");
            }

            runtime.Append("<WorkflowAssembly>");
            runtime.Append(this.WorkflowAssemblyName.FullName);
            runtime.Append("</WorkflowAssembly>");

            runtime.Append("<WorkflowType>");
            runtime.Append(this.WorkflowType);
            runtime.Append("</WorkflowType>");

            if (this.ContextMode == ExtenderContextMode.CustomContext)
            {
                runtime.Append("<ContextType>");
                runtime.Append(this.ContextRootNamespace);
                runtime.Append(".");
                runtime.Append(this.ContextClassName);
                runtime.Append("</ContextType>");
            }

            runtime.Append("</Data>");
            return runtime.ToString();
        }

        public ExtenderContextMode ContextMode
        {
            get { return _contextMode; }
            set { OnNotifyPropertyChanged<ExtenderContextMode>("ContextMode", ref _contextMode, value); }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // ContextMode is always written. Language is written only after it was set or taken
            // from the process, so an unset language is not stored and is taken from the process
            // again after loading.
            content.SetProperty("ContextMode", ContextMode);
            if (_hasLanguageBeenSet)
                content.SetProperty("Language", Language);
        }

        /// <summary>
        /// Reading Language here can set it from the process. Assigning it on the copy marks the
        /// copy's language as set, so the copy saves a Language even when it is Unknown.
        /// </summary>
        public override T Clone<T>()
        {
            CodeExtender clonedItem = base.Clone<CodeExtender>();
            clonedItem.ContextMode = this.ContextMode;
            clonedItem.Language = this.Language;

            return clonedItem as T;
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("ContextMode"))
                this.ContextMode = (ExtenderContextMode)content.GetPropertyAsEnum("ContextMode", typeof(ExtenderContextMode));
            if (content.HasProperty("Language"))
                this.Language = (SupportedLanguages)content.GetPropertyAsEnum("Language", typeof(SupportedLanguages));
        }

        #endregion Protected Methods

        #region Public Properties

        protected override string Name
        {
            get
            {
                if (this.ContextMode == ExtenderContextMode.CustomContext)
                    return typeof(CodeExtender).Name;

                return "InteropCodeExtender";
            }
        }

        /// <summary>
        /// Built on each read by joining ItemRootNamespace and ItemClassName with a dot;
        /// OnGetRuntimeData writes it into the WorkflowType element.
        /// </summary>
        public string WorkflowType
        {
            get { return ItemRootNamespace + "." + ItemClassName; }
        }

        public override SourceCode.Framework.SupportedLanguages Language
        {
            // The first read with a process attached stores the process language in _language and
            // marks it as set; every later read then returns _language.
            get
            {
                // Track the langauge, default it to the process language if a process is set. 
                if (this.Process != null && _hasLanguageBeenSet == false)
                {
                    _hasLanguageBeenSet = true;
                    _language = this.Process.DefaultLanguage;
                    return _language;
                }

                if (_hasLanguageBeenSet == false)
                    return SupportedLanguages.Unknown;

                return _language;
            }
            // Any assignment, even Unknown, marks the language as set, so the process default is
            // never applied afterwards.
            set { _hasLanguageBeenSet = true;  OnNotifyPropertyChanged<SupportedLanguages>("Language", ref _language, value); }
        }

        /// <summary>
        /// The project file name keeps a {0} placeholder. Any language other than VisualBasic,
        /// including Unknown, selects the C# name.
        /// </summary>
        public override string ExtenderProjectBaseName
        {
            get
            {
                if (this.Language == SupportedLanguages.VisualBasic)
                    return "VBWinWF-{0}.vbproj";

                return "CSWinWF-{0}.csproj";
            }
        }

        /// <summary>
        /// Picks a resource by language and BuildVersion.Major: 4 or above takes the first, 3 takes
        /// the second, and anything lower the third. For example, Major 3 with C# returns the
        /// second C# resource. Each result has $configurationfolder$ replaced by
        /// ConfigurationManager.ConfigurationFolder.
        /// </summary>
        public override string ExtenderProjectContent
        {
            get
            {
                if (this.Language == SupportedLanguages.VisualBasic)
                {
                    if (BuildVersion.Major >= 4)
                        return Resources.WinWF2010ExtenderProjectContentVB.Replace("$configurationfolder$", SourceCode.Configuration.ConfigurationManager.ConfigurationFolder);
                    if (BuildVersion.Major > 2)
                        return Resources.WinWF2008ExtenderProjectContentVB.Replace("$configurationfolder$", SourceCode.Configuration.ConfigurationManager.ConfigurationFolder);
                    return Resources.WinWF2005ExtenderProjectContentVB.Replace("$configurationfolder$", SourceCode.Configuration.ConfigurationManager.ConfigurationFolder);
                }

                if (BuildVersion.Major >= 4)
                    return Resources.WinWF2010ExtenderProjectContentCS.Replace("$configurationfolder$", SourceCode.Configuration.ConfigurationManager.ConfigurationFolder);
                if (BuildVersion.Major > 2)
                    return Resources.WinWF2008ExtenderProjectContentCS.Replace("$configurationfolder$", SourceCode.Configuration.ConfigurationManager.ConfigurationFolder);
                return Resources.WinWF2005ExtenderProjectContentCS.Replace("$configurationfolder$", SourceCode.Configuration.ConfigurationManager.ConfigurationFolder);
            }
        }

        /// <summary>
        /// Same language rule as the project name: only VisualBasic selects the Visual Basic
        /// template archive.
        /// </summary>
        public override string ExtenderProjectTemplate
        {
            get 
            {
                if (this.Language == SupportedLanguages.VisualBasic)
                    return @"VisualBasic\EmptyWorkflowProject.zip";

                return @"CSharp\EmptyWorkflowProject.zip";
            }
        }

        #endregion Public Properties
    }
}
