/*
 * Designer for the dynamic populate extender on any WebControl; the private delegate, tagged with
 * a page method signature attribute naming ServicePath and ServiceMethod, declares the
 * string(string contextKey) method shape.
 */
namespace SourceCode.Forms.Controls.Web.Shared
{
    using System.ComponentModel.Design;
    using System.Web.UI;
    using System.Web.UI.Design;

    using SourceCode.Forms.Controls.Web.Shared.Design;


    [TargetControlType(typeof(System.Web.UI.WebControls.WebControl))]
    public class DynamicPopulateDesigner : ExtenderControlBaseDesigner<DynamicPopulateExtender>
    {
        #region Inner Members        
        [PageMethodSignature("Dynamic Populate", "ServicePath", "ServiceMethod")]
        private delegate string GetDynamicContent(string contextKey);
        
        #endregion
    }
}
