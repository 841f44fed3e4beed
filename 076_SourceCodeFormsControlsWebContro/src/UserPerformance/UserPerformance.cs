/*
 * A chart control built on BaseChart for the UserPerformance type. Its constructor records that
 * type name and sets the valueProperty option to the Full_User field, passing an empty third
 * argument to SetOption.
 */
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.Chart;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UserPerformance
{
    /// <summary>
    /// ControlPack.Reporting user performance chart control
    /// </summary>
    [ControlTypeDefinitionAttribute("SourceCode.Forms.Controls.Web.ControlPack.Reporting.UserPerformance.Register.xml")]
    class UserPerformance : BaseChart
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserPerformance"/> chart
        /// </summary>
        public UserPerformance()
        {
            this.controltype = "UserPerformance";
            this.SetOption("valueProperty", "Full_User", "");
        }
    }
}
