/*
 * Builds the edit-cell contents of a grid column from a type keyword given at construction.
 * ITemplate.InstantiateIn adds the controls chosen for that keyword to whatever container it
 * receives.
 */
using SourceCode.Forms.Web.Controls.Input;

namespace SourceCode.Forms.Controls.Web.ManagementControlPack.SerializationGrid
{
    using System.Web.UI;
    public class FieldTemplate : ITemplate
    {

        /// <summary>
        /// Matched case-sensitively against the literal cases. A null value reaches the default
        /// branch, because a C# string switch sends null to default.
        /// </summary>
        private string fieldType;
        
        public FieldTemplate(string type)
        {
            this.fieldType = type;
        }
        public void InstantiateIn(Control container)
        {
            switch (fieldType)
            {
                case "text":
                    var txtbox = new Textbox();
                    txtbox.CssClass = "valuebox";
                    txtbox.Attributes.Add("data-type", "String");
                    txtbox.ReadOnly = false;
                    txtbox.Enabled = true;
                    txtbox.Disabled = false;
                    // The literal text {value} is placed in the box rather than a bound value. The
                    // "text" branch and the default branch build identical textboxes, so any
                    // unknown type renders as text.
                    txtbox.Value = "{value}";
                    container.Controls.Add(txtbox);
                    break;
                case "yesno":
                    // The checkbox is wrapped in a centred div; the selectallcheckbox case adds a
                    // bare checkbox marked with an extra CSS class instead.
                    var div = new HtmlGenericControlInternal { TagName = "div" };
                    div.Attributes.Add("style", "text-align:center;");
                    var checkboxbbb = new Checkbox();
                    div.Controls.Add(checkboxbbb);
                    container.Controls.Add(div);
                    break;
                case "selectallcheckbox":
                    var checkbox = new Checkbox() { AdditionalCssClass = "selectallcheckbox"};
                    container.Controls.Add(checkbox);
                    break;
                default:
                    var txtbox1 = new Textbox();
                    txtbox1.CssClass = "valuebox";
                    txtbox1.Attributes.Add("data-type", "String");
                    txtbox1.ReadOnly = false;
                    txtbox1.Enabled = true;
                    txtbox1.Disabled = false;
                    txtbox1.Value = "{value}";
                    container.Controls.Add(txtbox1);
                    break;
            }
        }
    }
}
