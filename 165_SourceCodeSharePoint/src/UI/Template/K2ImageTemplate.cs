using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.SharePoint.UI.Template
{
    /// <summary>
    /// Cell of an image column: the same image in every row.
    /// </summary>
    class K2ImageTemplate : ITemplate
    {
        public string ImageUrl { get; set; }

        void ITemplate.InstantiateIn(Control container)
        {
            Image image = new Image();
            image.ImageUrl = ImageUrl;
            container.Controls.Add(image);
        }
    }
}
