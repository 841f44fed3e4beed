/*
 * Event data that carries the ItemExportImportProperties of one imported object in a readonly
 * field set by the constructor.
 */
using System;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions.SharedClasses
{
    class ObjectImportedEventArgs : EventArgs
    {
        public readonly ItemExportImportProperties ItemExportImportProperties;

        public ObjectImportedEventArgs(ItemExportImportProperties exportImportProps)
        {
            this.ItemExportImportProperties = exportImportProps;
        }
    }
}
