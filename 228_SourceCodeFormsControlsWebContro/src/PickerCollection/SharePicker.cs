/*
 * Returns a fixed HTML fragment for the share picker: an icon column, and a right column with a
 * header showing the SharedWith resource text above a box whose header holds Add and Remove
 * toolbar links over an empty body. Only the text taken from the PickerCollection resources
 * varies, and the response is marked no-cache.
 */
using System.Web;
using System.Web.UI;
using System.IO;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.ControlPack.Properties;

namespace SourceCode.Forms.Controls.Web.ControlPack.PickerCollection
{
	[ClientAjaxHandler("PickerCollectionSharePicker.sdk")]
	class SharePicker : IHttpHandler
    {
        /// <summary>
        /// Returning true lets ASP.NET reuse one instance across requests; the handler keeps no
        /// fields.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Nothing from the request is read, so every call gets the same markup apart from the
        /// resource text.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            StringWriter contentBuilder = new StringWriter();
            // The HtmlTextWriter only wraps the StringWriter; the finished text is read back from
            // contentBuilder.
            using (HtmlTextWriter writer = new HtmlTextWriter(contentBuilder))
            {
                // Resource strings are concatenated into element text and into the title
                // attributes of the two links, so their wording follows the culture the resource
                // lookup uses.
                writer.Write(@"
				<div id='picker-collection-share-container' class='picker-unselectable' unselectable='on'>
					<div id='picker-collection-share-base-position'>
						<div id='picker-collection-layout-left'>
							<div id='picker-collection-share-icon'></div>
						</div>
						<div id='picker-collection-layout-right'>
							<div id='picker-collection-share-header' class='picker-collection-header-theme-color'>
								<span class='picker-collection-text-theme-color'>" + Properties.PickerCollection.SharedWith + @"</span>
							</div>

							<div id='picker-collection-share-operation-box' class='grid picker-unselectable' unselectable='on'>
								<div id='picker-collection-share-operation-box-header' class='picker-collection-header-theme-color'>
									<a href='javascript:void(0);' id='picker-collection-share-add-button' class='toolbar-button picker-collection-share-toolbar-button' title='" + Properties.PickerCollection.SharePickerAddUser + @"'>
										<span id='picker-collection-share-add-icon'></span>
										<span class='picker-collection-share-grid-header-label picker-collection-share-grid-label-add picker-collection-text-theme-color'>" + SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Add + @"</span>
									</a>
									<div class='picker-collection-grid-column-header-divider'></div>
									<a href='javascript:void(0);' id='picker-collection-share-remove-button' class='toolbar-button picker-collection-share-toolbar-button' title='" + Properties.PickerCollection.SharePickerRemoveUser + @"'>
										<span id='picker-collection-share-remove-icon'></span>
										<span class='picker-collection-share-grid-header-label picker-collection-share-grid-label-remove picker-collection-text-theme-color'>" + SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Remove + @"</span>
									</a>
									<div class='clearFloats'></div>
								</div>
								<div id='picker-collection-share-operation-box-body'>
									
								</div>
							</div>
						</div>
					</div>
				</div>");

                // Setting CacheControl to no-cache keeps clients from reusing a stored copy of the
                // fragment.
                context.Response.CacheControl = "no-cache";
                context.Response.Write(contentBuilder.ToString());
            }

        }
    }
}
