/*
 * Holds the source and target locations, the file name and the process settings for one item or
 * document being exported or imported. The two shorter constructors chain into the full one: the
 * item form passes an empty file name, and the document form passes empty source site, list and
 * folder values. The full constructor also resolves TargetParentUrl once, using the supplied
 * SPObject. The target values have private setters, so they stay as the constructor set them.
 */
using SourceCode.SharePoint.Common;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions.SharedClasses
{
    class ItemExportImportProperties
    {
        #region Properties

        internal string SourceSiteUrl { get; set; }
        internal string SourceListName { get; set; }
        internal string SourceListFolder { get; set; }
        /// <summary>
        /// Only the constructor sets the target values, so TargetParentUrl stays consistent with
        /// them.
        /// </summary>
        internal string TargetSiteUrl { get; private set; }
        internal string TragetListName { get; private set; }
        internal string TargetListFolder { get; private set; }
        internal string TargetParentUrl { get; private set; }
        internal bool PartOfProcess { get; set; }
        internal string ProcessFieldName { get; set; }
        internal int ID { get; set; }
        internal string FileName { get; set; }
        internal string RelativeUrl { get; set; }

        #endregion Properties

        #region Constructors
        // for items/list
        internal ItemExportImportProperties(string targetSiteUrl, string targetListName, string targetListFolder, string relativeUrl, bool partOfProcess, string processFieldName, SPObject spObject)
            : this(targetSiteUrl, targetListName, targetListFolder, string.Empty, relativeUrl, partOfProcess, processFieldName, spObject)
        { }

        // for document/library
        internal ItemExportImportProperties(string targetSiteUrl, string targetListName, string targetListFolder, string fileName, string relativeUrl, bool partOfProcess, string processFieldName, SPObject spObject)
            : this(string.Empty, string.Empty, string.Empty, targetSiteUrl, targetListName, targetListFolder, fileName, relativeUrl, partOfProcess, processFieldName, spObject)
        { }

        /// <summary>
        /// spObject must not be null, because it is dereferenced to compute TargetParentUrl.
        /// </summary>
        internal ItemExportImportProperties(string sourceSiteUrl, string sourceListName, string sourceListFolder, string targetSiteUrl, string targetListName, string targetListFolder, string fileName, string relativeUrl, bool partOfProcess, string processFieldName, SPObject spObject)
        {
            this.SourceSiteUrl = sourceSiteUrl;
            this.SourceListName = sourceListName;
            this.SourceListFolder = sourceListFolder;
            this.TargetSiteUrl = targetSiteUrl;
            this.TragetListName = targetListName;
            this.TargetListFolder = targetListFolder;
            this.RelativeUrl = relativeUrl;
            this.PartOfProcess = partOfProcess;
            this.ProcessFieldName = processFieldName;
            this.FileName = fileName;

            // Shared.CombineWebPaths joins the URL of spObject's web with the URL of the folder
            // that Shared.GetListFolder returns for the target list and folder.
            this.TargetParentUrl = Shared.CombineWebPaths(spObject.SPWeb.Url, Shared.GetListFolder(spObject, TragetListName, TargetListFolder).Url);
        }
        #endregion Constructors
    }
}
