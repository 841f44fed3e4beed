using System;
using System.Text;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.IO;

namespace SourceCode.Workflow.Design.Interop
{
    /// <summary>
    /// Contains information related to the property template's code information.
    /// </summary>
    public sealed class InteropCodeItem
    {
        #region Fields

        private CodeExtender _codeExtender;
        private InteropPropertyTemplate _interopPropertyTemplate;

        #endregion

        #region Constructors

        internal InteropCodeItem(
            CodeExtender codeExtender,
            InteropPropertyTemplate interopPropertyTemplate)
        {
            _codeExtender = codeExtender;
            _interopPropertyTemplate = interopPropertyTemplate;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The code extender.
        /// </summary>
        public CodeExtender CodeExtender
        {
            get { return _codeExtender; }
        }

        /// <summary>
        /// Gets/sets the code for the property template.
        /// </summary>
        public string Code
        {
            get
            {
                // An empty string is returned when there is no extender or it holds no code files;
                // only the first code file is ever read.
                string code = string.Empty;
                if (_codeExtender != null && _codeExtender.CodeFiles.Count > 0)
                {
                    code = _codeExtender.CodeFiles[0].Content;
                }

                return code;
            }
            set
            {
                if (_codeExtender != null)
                {
                    // The language is fixed to C#, so new files always get the .cs name and the C#
                    // template.
                    SupportedLanguages language = SupportedLanguages.CSharp;

                    // Add an entry if none exist.
                    if (_codeExtender.CodeFiles.Count == 0)
                    {
                        CodeFile codeFile = new CodeFile();
                        if (language == SupportedLanguages.CSharp)
                            codeFile.OriginalFileName = "@safeitemname@.cs";
                        else
                            codeFile.OriginalFileName = "@safeitemname@.vb";

                        _codeExtender.CodeFiles.Add(codeFile);
                    }

                    // Check if we need to wrap the content.
                    // We'll just do a compare ignore case.
                    if (string.Compare(value, _codeExtender.CodeFiles[0].Content, StringComparison.InvariantCultureIgnoreCase) != 0)
                        // Get the template
                        _codeExtender.CodeFiles[0].Content = GetCodeTemplate(value, language);
                    else
                        _codeExtender.CodeFiles[0].Content = value;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Generates the code based on the template.
        /// </summary>
        /// <param name="content">The contents to generate.</param>
        /// <param name="language">The programming language.</param>
        /// <returns>The code template</returns>
        internal static string GetCodeTemplate(string content, SourceCode.Framework.SupportedLanguages language)
        {
            string code;

            if (language == SupportedLanguages.CSharp)
                code = Resources.InteropCodeTemplateCS;
            else
                code = Resources.InteropCodeTemplateVB;

            // Indent the content twice.
            string contents = IndentLines(content, 2);

            // Every "$content$" marker in the template is replaced, not just the first.
            code = code.Replace("$content$", contents);

            return code;
        }

        /// <summary>
        /// Indents the content.
        /// </summary>
        /// <param name="content">The content to indent.</param>
        /// <param name="indentCount">The number of levels to indent.</param>
        /// <returns>The indented content.</returns>
        private static string IndentLines(string content, int indentCount)
        {
            StringReader reader = new StringReader(content);
            StringBuilder builder = new StringBuilder();
            string indent = new string('\t', indentCount);
            // Peek returns -1 at the end of the text, so an empty string yields an empty result
            // and the last line still gets a trailing line break.
            while (reader.Peek() > -1)
            {
                string line = reader.ReadLine();
                builder.AppendLine(indent + line);
            }

            return builder.ToString();
        }

        #endregion

        /// <summary>
        /// Contains the property template configuration.
        /// </summary>
        public InteropPropertyTemplate PropertyTemplate
        {
            get{ return _interopPropertyTemplate; }
        }
    }
}
