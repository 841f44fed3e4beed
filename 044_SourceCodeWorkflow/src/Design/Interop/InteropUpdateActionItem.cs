/*
 * Action item whose generated code updates the client event. The constructor attaches a
 * CodeExtender. After the base preparation, PrepareCodeFiles adds a single code file when the
 * extender has none. The language comes from the process default, or C# without a process, and the
 * body is a Main method calling Update on the action context, wrapped by
 * InteropCodeItem.GetCodeTemplate.
 */
using System;
using System.Text;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Design.Interop
{
    public class InteropUpdateActionItem : ActionItem
    {
        public InteropUpdateActionItem()
            : base()
        {
            // Assigned at construction, so Extender is normally a CodeExtender by the time
            // PrepareCodeFiles runs.
            base.Extender = new CodeExtender(CodeExtender.ExtenderContextMode.KOServerContext);
        }

        #region Code Generation

        /// <summary>
        /// Emits a Visual Basic or C# Main method; any other language value gives an empty string.
        /// </summary>
        private string GetUpdateActionContextCode(SupportedLanguages lang)
        {
            StringBuilder sb = new StringBuilder();

            if (lang == SupportedLanguages.VisualBasic)
            {
                sb.AppendLine("Public Sub Main(K2 As SourceCode.KO.ClientEventActionContext) ");
                sb.AppendLine("	K2.Update() ");
                sb.AppendLine("End Sub ");
            }
            else if (lang == SupportedLanguages.CSharp)
            {
                sb.AppendLine("public void Main(SourceCode.KO.ClientEventActionContext K2) { ");
                sb.AppendLine("	K2.Update(); ");
                sb.AppendLine("} ");
            }

            return sb.ToString();
        }

        public new CodeExtender Extender
        {
            get { return base.Extender as CodeExtender; }
            set { base.Extender = value; }
        }

        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();

            // Adds a file only when none exists, so repeated calls keep any existing file and
            // never add a second one.
            if ((Extender != null) && (Extender.CodeFiles.Count == 0))
            {
                CodeFile codeFile = new CodeFile();

                string updateActionContextCode = String.Empty;
                SupportedLanguages lang = SupportedLanguages.CSharp;

                if (Extender.Process != null)
                {
                    // Without a process the C# default chosen above stays in effect.
                    lang = Extender.Process.DefaultLanguage;
                }
                // Every non-C# language gets the .vb file name.
                if (lang == SupportedLanguages.CSharp)
                {
                    codeFile.OriginalFileName = "@safeitemname@.cs";
                }
                else
                {
                    codeFile.OriginalFileName = "@safeitemname@.vb";
                }

                updateActionContextCode = GetUpdateActionContextCode(lang);
                // The Main body is wrapped by InteropCodeItem.GetCodeTemplate for the same
                // language, and that result is the whole file content.
                codeFile.Content = InteropCodeItem.GetCodeTemplate(updateActionContextCode, lang);

                Extender.CodeFiles.Add(codeFile);

            }
        }
        #endregion
    }
}
