/*
 * Action item whose generated code finishes the client event. The constructor attaches a
 * CodeExtender. After the base preparation, PrepareCodeFiles adds one code file when the extender
 * has none. The file's language follows the process default, or C# when the extender has no
 * process, and its body is a Main method that calls Finish on the action context, wrapped by
 * InteropCodeItem.GetCodeTemplate.
 */
using System;
using System.Text;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Configuration;


namespace SourceCode.Workflow.Design.Interop
{
    public class InteropFinishActionItem : ActionItem
    {
        #region Constructors

        public InteropFinishActionItem()
            : base()
        {
            // Set at construction, so the Extender property normally finds a CodeExtender ready
            // for PrepareCodeFiles.
            base.Extender = new CodeExtender(CodeExtender.ExtenderContextMode.KOServerContext);
        }

        #endregion

        #region Code Generation

        public new CodeExtender Extender
        {
            get { return base.Extender as CodeExtender; }
            set { base.Extender = value; }
        }

        /// <summary>
        /// Produces a Main method for Visual Basic or C#; any other language value yields an empty
        /// string.
        /// </summary>
        private string GetFinishActionContextCode(SupportedLanguages lang)
        {
            StringBuilder sb = new StringBuilder();

            if (lang == SupportedLanguages.VisualBasic)
            {
                sb.AppendLine("Public Sub Main(K2 As SourceCode.KO.ClientEventActionContext) ");
                sb.AppendLine("	K2.Finish() ");
                sb.AppendLine("End Sub ");
            }
            else if (lang == SupportedLanguages.CSharp)
            {
                sb.AppendLine("public void Main(SourceCode.KO.ClientEventActionContext K2) { ");
                sb.AppendLine("	K2.Finish(); ");
                sb.AppendLine("} ");
            }

            return sb.ToString();
        }

        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();

            // Files are added only when the extender has none, so repeated preparation neither
            // duplicates the generated file nor replaces one already present.
            if ((Extender != null) && (Extender.CodeFiles.Count == 0))
            {
                CodeFile codeFile = new CodeFile();

                string finishActionContextCode = String.Empty;
                SupportedLanguages lang = SupportedLanguages.CSharp;

                if (Extender.Process != null)
                {
                    // The process default overrides the C# fallback only when the extender is
                    // attached to a process.
                    lang = Extender.Process.DefaultLanguage;
                }
                // Every language other than C# takes the .vb file name.
                if (lang == SupportedLanguages.CSharp)
                {
                    codeFile.OriginalFileName = "@safeitemname@.cs";
                }
                else
                {
                    codeFile.OriginalFileName = "@safeitemname@.vb";
                }

                finishActionContextCode = GetFinishActionContextCode(lang);
                // The generated Main is passed with the same language to
                // InteropCodeItem.GetCodeTemplate, and its result becomes the file's whole
                // content.
                codeFile.Content = InteropCodeItem.GetCodeTemplate(finishActionContextCode, lang);

                Extender.CodeFiles.Add(codeFile);

            }
        }

        #endregion
    }
}
