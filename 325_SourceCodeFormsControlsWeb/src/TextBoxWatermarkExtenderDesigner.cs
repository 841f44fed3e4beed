/*
 * Ties the generic extender designer to TextBoxWatermarkExtender without adding any behavior of
 * its own.
 */
namespace SourceCode.Forms.Controls.Web
{
    using SourceCode.Forms.Controls.Web.Shared;
    using SourceCode.Forms.Controls.Web.Shared.Design;

    internal class TextBoxWatermarkExtenderDesigner : ExtenderControlBaseDesigner<TextBoxWatermarkExtender>
    {
    }
}
