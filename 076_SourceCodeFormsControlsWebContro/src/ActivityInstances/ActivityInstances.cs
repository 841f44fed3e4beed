/*
 * Chart control type whose three settings are read and written by key through the inherited
 * GetOption and SetOption, with getters falling back to false or an empty string when a key is
 * unset. The constructor fixes the control type name and a value property.
 */
using SourceCode.Forms.Controls.Web.ControlPack.Common;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.Chart;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.ActivityInstances
{
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Reporting.ActivityInstances.Register.xml")]
    internal class ActivityInstances : BaseChart
    {
        public bool ShowSystemValues
        {
            get { return GetOption<bool>("showSystemValues", false); }
            set { SetOption("showSystemValues", value, false); }
        }

        public string ActivityDisplay
        {
            get { return GetOption<string>("activityDisplay", string.Empty); }
            set { SetOption("activityDisplay", value, string.Empty); }
        }

        public string ActivityDisplayName
        {
            get { return GetOption<string>("activityDisplayName", string.Empty); }
            set { SetOption("activityDisplayName", value, string.Empty); }
        }

        public ActivityInstances()
        {
            controltype = "ActivityInstances";
            // Runs at construction, so every instance starts with FullProcActName as its value
            // property.
            SetOption("valueProperty", "FullProcActName", "");
        }
    }
}
