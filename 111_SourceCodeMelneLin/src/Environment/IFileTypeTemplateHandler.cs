/*
 * Contract for one creatable project item template: its name and images, preview title,
 * description and image, and a default item name and location, plus Create, which adds the item to
 * a project folder.
 */
using SourceCode.ProjectSystem;
using System;
using System.Drawing;

namespace SourceCode.MelneLin.Environment
{
    public interface IFileTypeTemplateHandler
    {
        #region Properties

        Image LargeImage { get; }

        string Name { get; }

        string PreviewTitle { get; }

        string PreviewDescription { get; }

        Image PreviewImage { get; }

        string DefaultProjectItemName { get; }

        string DefaultProjectItemLocation { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates a new instance of the template.
        /// </summary>
        bool Create(string ItemName, string ItemLocation, ProjectFolder PrjFolder);

        #endregion Methods
    }
}
