/*
 * Plugin contract for the handler of one project file type. It creates items in a project folder,
 * optionally through its template list. It opens, activates and deactivates those items through a
 * designer loader, and closes them. It also exposes the item's extension, name, full file name,
 * images for included and excluded solution items, undo manager, project folder and file, and an
 * Order string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SourceCode.MelneLin.Common;
using SourceCode.MelneLin.Environment.Project;

namespace SourceCode.MelneLin.Environment
{
    public interface IFileTypeHandler : IPlugin
    {
        List<IFileTypeTemplateHandler> Templates { get; set; }

        bool IsActive { get; }

        bool Create(string Name, string Location, SourceCode.ProjectSystem.ProjectFolder folder);

        string ProjectItemExtension { get; }

        string ProjectItemName { get; set; }

        bool Close();

        Guid Guid { get; }

        string FullFileName { get; }

        Image LargeImage { get; }

        Image SolutionIncludeImage { get; }

        Image SolutionExcludeImage { get; }

        void ActivateProjectItem(ProjectItemDesignerLoader processController);

        void DeActivate();

        void OpenProjectItem(SourceCode.ProjectSystem.ProjectFile projectFile);

        SourceCode.Framework.Design.IOleUndoManager OleUndoManager { get; }

        ProjectItemDesignerLoader ProjectItemDesignerLoader { get; set; }

        SourceCode.ProjectSystem.ProjectFolder ProjectFolder { get; set; }

        SourceCode.Framework.IProjectFile ProjectFile { get; }

        string Order { get; }

        /// <summary>
        /// Returns the designer type for a component; implementers must also assign runbase,
        /// because it is an out parameter.
        /// </summary>
        Type DesignerType(object component, out bool runbase);
    }
}
