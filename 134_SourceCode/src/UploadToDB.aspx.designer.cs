// The controls of the page's markup (site/) that the code-behind uses.
public partial class Administration_UploadToDB
{
    protected global::System.Web.UI.WebControls.FileUpload filImage;
    protected global::System.Web.UI.WebControls.Button cmdUpload;
    protected global::System.Web.UI.HtmlControls.HtmlInputButton closeButton;
}
