/*
 * Holds one label name as a result object, set directly or through the one-argument constructor.
 */
using System.Web;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    public class LabelResult
    {
        public string Name { get; set; }

        public LabelResult()
        { }

        public LabelResult(string name)
        {
            Name = name;
        }
    }
}
