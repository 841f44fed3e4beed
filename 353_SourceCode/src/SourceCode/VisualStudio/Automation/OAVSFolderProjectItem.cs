/*
 * Wraps a FolderNode as a VSLangProj project item for automation clients. ContainingProject, DTE
 * and ProjectItem read through the wrapped node on each call, so the node must be set before any
 * of them is read.
 */
using System;
using VSLangProj;
using Microsoft.VisualStudio;

namespace SourceCode.VisualStudio.Automation
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.CLSCompliant(false)]
    public class OAVSFolderProjectItem : VSProjectItem
    {
        private FolderNode folderNode;

        public OAVSFolderProjectItem(FolderNode node)
        {
            FolderNode = node;
        }

        public FolderNode FolderNode
        {
            get { return folderNode; }
            set { folderNode = value; }
        }

        public EnvDTE.Project ContainingProject
        {
            get { return folderNode.ProjectMgr.GetAutomationObject() as EnvDTE.Project; }
        }

        public EnvDTE.DTE DTE
        {
            // Looks the DTE service up through the project manager's site; the direct cast gives
            // null for a null result but throws InvalidCastException for an object of another
            // type.
            get { return (EnvDTE.DTE)folderNode.ProjectMgr.Site.GetService(typeof(EnvDTE.DTE)); }
        }

        public EnvDTE.ProjectItem ProjectItem
        {
            get { return folderNode.GetAutomationObject() as EnvDTE.ProjectItem; }
        }

        public void RunCustomTool()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
