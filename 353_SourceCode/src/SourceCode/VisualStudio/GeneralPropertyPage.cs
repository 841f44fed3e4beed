/*
 * Defines the General project property page, which shows the project file name and folder
 * read-only and lets the user pick a target framework from the filtered drop-down. BindProperties
 * copies the project's TargetFrameworkMoniker into a local field, and the property setter edits
 * only that field and marks the page dirty. ApplyChanges writes the field back to the project only
 * after the user accepts a reload prompt.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Versioning;
using SourceCode.Workflow.Authoring;
namespace SourceCode.VisualStudio
{
    [ComVisible(true)]
    [Guid("0EBD98F0-DA83-4d49-959F-EA1E5E78FF90")]
    public class GeneralPropertyPage : SettingsPage
    {
        #region Ctor
        /// <summary>
        /// Holds the edited framework until ApplyChanges; it keeps its prior value when the
        /// project's moniker cannot be read.
        /// </summary>
        private FrameworkName targetFrameworkMoniker;
        public GeneralPropertyPage()
        {
            Name = SR.GetString("GeneralCaption");

        }
        #endregion

        #region Properties
        [ResourcesCategoryAttribute("Project")]
        [LocDisplayName("ProjectFile")]
        [ResourcesDescriptionAttribute("ProjectFileDescription")]
        public string ProjectFile
        {
            get
            {
                return Path.GetFileName(ProjectMgr.ProjectFile);
            }
        }
        [ResourcesDescriptionAttribute("ProjectFolderDescription")]
        [ResourcesCategoryAttribute("Project")]
        [LocDisplayName("ProjectFolder")]
        public string ProjectFolder
        {
            get
            {
                // GetDirectoryName strips the last path segment, so a folder ending in a separator
                // such as C:\src\App\ yields C:\src\App, while one without it yields its parent.
                return Path.GetDirectoryName(ProjectMgr.ProjectFolder);
            }
        }

        /// <summary>
        /// The filtered converter supplies the drop-down entries and turns the chosen string back
        /// into a FrameworkName.
        /// </summary>
        [PropertyPageTypeConverter(typeof(FilteredFrameworkNameConverter))]
        [LocDisplayName("TargetFrameworkMoniker")]
        [ResourcesDescriptionAttribute("TargetFrameworkMonikerDescription")]
        [ResourcesCategoryAttribute("Project")]
        public FrameworkName TargetFrameworkMoniker
        {
            get
            {
                return targetFrameworkMoniker;
            }
            set
            {
                targetFrameworkMoniker = value;
                // Marking the page dirty is what tells the page frame there is a change to apply.
                IsDirty = true;
            }
        }
        #endregion

        #region Methods
        public override string GetClassName()
        {
            return GetType().FullName;
        }

        protected override void BindProperties()
        {
            if (ProjectMgr == null)
            {
                return;
            }
            try
            {
                targetFrameworkMoniker = ProjectMgr.TargetFrameworkMoniker;
            }
            catch (ArgumentException)
            {
                // FramwworkName is not a type converter friendly class, if the TargetFramworkMoniker
                // is malformed, VS will blow up here. So catch and ignore, just display the default property
                // value
            }
        }

        protected override int ApplyChanges()
        {
            if (ProjectMgr == null)
            {
                // Without a project manager there is nothing to write to, so the apply is reported
                // as failed.
                return VSConstants.E_INVALIDARG;
            }
            var frame = (IVsPropertyPageFrame)ProjectMgr.Site.GetService(typeof(SVsPropertyPageFrame));
            // FrameworkName overloads !=, so an equal moniker selected again does not count as a
            // change; reload is computed before the prompt and stays true even if the user answers
            // No.
            bool reload = ProjectMgr.TargetFrameworkMoniker != targetFrameworkMoniker;
            if (reload)
            {
                if (MessageBox.Show(SR.GetString("ReloadPromptOnTargetFxChanged"), 
                    SR.GetString("ReloadPromptOnTargetFxChangedCaption"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    ProjectMgr.TargetFrameworkMoniker = targetFrameworkMoniker;
                }
            }
            // Dirty is cleared whether or not the user accepted, so a declined change is not
            // offered for apply again.
            IsDirty = false;
            if (reload)
            {
                // The page frame is hidden after any attempted framework change, whichever answer
                // the user gave.
                frame.HideFrame();
            }
            return VSConstants.S_OK;
        }
        #endregion
    }
}
