namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    using System;

    /// <summary>
    /// SmartObject Property for a SharePoint Folder generated from a <see cref="SmoSPFields"/> instances.
    /// </summary>
    public class SmoSPFolderField : SmoSPField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SmoSPFolderField"/> class.
        /// </summary>
        public SmoSPFolderField()
        {
            // A new Guid is made for each instance, so the Folder column's Id differs every time
            // the set is built.
            this.Id = Guid.NewGuid();
            this.Title = "Folder";
            this.InternalName = "Folder";
            this.StaticName = "Folder";
            // Service-defined columns have no backing SharePoint field. Folder is always writable
            // and visible.
            this.ServiceDefined = true;
            this.TypeAsString = "Folder";
            this.ReadOnly = false;
            this.Hidden = false;
            this.Sealed = false;
        }
    }
}
