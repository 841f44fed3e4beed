namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    using System;

    /// <summary>
    /// SmartObject Property for a SharePoint Link to Item generated from a <see cref="SmoSPFields"/> instances.
    /// </summary>
    public class SmoSPLinkToItemField : SmoSPField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SmoSPLinkToItemField"/> class.
        /// </summary>
        /// <param name="settings">The Settings.</param>
        public SmoSPLinkToItemField(Settings settings)
        {
            this.Id = Guid.NewGuid();
            // The title follows the internal-name setting, but InternalName is always
            // "LinkToItem".
            this.Title = settings.UseInternalFieldNames ? "LinkToItem" : "Link to Item";
            this.InternalName = "LinkToItem";
            this.StaticName = "LinkToItem";
            this.ServiceDefined = true;
            this.TypeAsString = "Link";
            // The column is read-only because the link is produced by the service and cannot be
            // written.
            this.ReadOnly = true;
            this.Hidden = false;
            this.Sealed = false;
        }
    }
}
