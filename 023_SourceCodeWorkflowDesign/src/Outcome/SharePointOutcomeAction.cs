/*
 * A SharePoint outcome action that, before the base class prepares its code files, loads the code
 * files under two resource paths from disk into the extender's collection. Any file whose name is
 * already in that collection is skipped. The constructor sets a Windows Workflow extender as the
 * target of that loading.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using System.Web;
using SourceCode.Workflow.Authoring;

#pragma warning disable 1591

namespace SourceCode.Workflow.Design.Outcome
{
    public class SharePointOutcomeAction : Base.OutcomeAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointOutcomeAction"/> class.
        /// </summary>
        public SharePointOutcomeAction() : base()
        {
			this.Extender = new WindowsWorkflowExtender();
        }

        /// <summary>
        /// Prepares the code files for adding to the process folder and defered process.
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            if(this.Extender != null)
            {
                CodeFileResolver resolver = new CodeFileResolver(this.Extender, "Outcome.Action\\SharePointAction");

                foreach (CodeFile codeFile in resolver.GetCodeFilesFromDisk())
                {
                    // The check is by file name, so repeated preparation adds no second copy.
                    if(!this.Extender.CodeFiles.Contains(codeFile.FileName))
                    {
                        this.Extender.CodeFiles.Add(codeFile);
                    }
                }

                // The helper files load after the action files, so an action file with the same
                // name is the one kept.
                resolver = new CodeFileResolver(this.Extender, "Outcome.Action\\SharePointHelper");
                foreach (CodeFile codeFile in resolver.GetCodeFilesFromDisk())
                {
                    if(!this.Extender.CodeFiles.Contains(codeFile.FileName))
                    {
                        this.Extender.CodeFiles.Add(codeFile);
                    }
                }
            }

            // The base step runs after both loads, and also runs when Extender is null.
            base.PrepareCodeFiles();
        }
    }
}
#pragma warning restore 1591
