using System;
using System.Drawing;
using SourceCode.MelneLin.Environment;
using SourceCode.ProjectSystem;

namespace SourceCode.MelneLin
{
    /// <summary>
    /// The one template of the project file type: a new, empty project in a folder of its own name.
    /// </summary>
    public class ProjectTemplate : IFileTypeTemplateHandler
    {
        private readonly K2ApplicationManager _applicationManager;
        private readonly ProjectFileTypeHandler _handler = new ProjectFileTypeHandler();

        public ProjectTemplate(K2ApplicationManager applicationManager)
        {
            _applicationManager = applicationManager;
            _handler.ApplicationManager = applicationManager;
        }

        public Image LargeImage { get { return _handler.LargeImage; } }

        public string Name { get { return _handler.Text; } }

        public string PreviewTitle { get { return _handler.Text; } }

        public string PreviewDescription { get { return _handler.Text; } }

        public Image PreviewImage { get { return _handler.LargeImage; } }

        public string DefaultProjectItemName { get { return _handler.Text; } }

        public string DefaultProjectItemLocation
        {
            get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments); }
        }

        /// <summary>
        /// Creates the project file ItemName in the folder ItemName under ItemLocation.
        /// </summary>
        public bool Create(string ItemName, string ItemLocation, ProjectFolder PrjFolder)
        {
            return _handler.Create(ItemName, ItemLocation.TrimEnd('\\') + "\\" + ItemName + "\\" + ItemName + _handler.ProjectItemExtension, PrjFolder);
        }
    }
}
