using System;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.WorkflowTime
{
    /// <summary>
    /// WorkflowTime render class that creates chart for WorkflowTime.
    /// </summary>
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Reporting.WorkflowTime.Register.xml")]
    internal class WorkflowTime : Chart.BaseChart
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the RangeGroup.
        /// </summary>
        /// <value>
        /// The RangeGroup.
        /// </value>
        public string RangeGroup
        {
            // When no option has been stored, the getter falls back to "week", which matches the
            // default passed to SetOption.
            get { return GetOption<string>("rangeGroup", "week"); }
            set
            {
                // Strips any "this_" prefix before storing, so "this_week" and "week" are held as
                // the same option value "week". A null value would throw here before reaching
                // SetOption.
                string newvalue = value.Replace("this_", string.Empty);
                SetOption("rangeGroup", newvalue, "week");
            }
        }

        /// <summary>
        /// Gets or sets the RangeType.
        /// </summary>
        /// <value>
        /// Specifies whether the range is predefined or custom.
        /// </value>
        public string RangeType
        {
            get { return GetOption<string>("rangeType", "Predefined"); }
            set { SetOption("rangeType", value, "Predefined"); }
        }

        /// <summary>
        /// Gets or sets the RangeTokenDisplay.
        /// </summary>
        /// <value>
        /// used to display the range in the chart subtitle.
        /// </value>
        public string RangeTokenDisplay { get; set; }

        /// <summary>
        /// Gets or sets the CustomRange.
        /// </summary>
        /// <value>
        /// used to store the custom date range.
        /// </value>
        public string CustomRange { get; set; }

        /// <summary>
        /// Gets or sets the SelectedRange.
        /// </summary>
        /// <value>
        /// used to store the selected custom date range.
        /// </value>
        public string SelectedRange { get; set; }

        /// <summary>
        /// Gets or sets the WorkflowDisplay.
        /// </summary>
        /// <value>
        /// used to display the workflow list in the chart subtitle.
        /// </value>
        public string WorkflowDisplay
        {
            get { return GetOption<string>("workflowDisplay", "(All)"); }
            set { SetOption("workflowDisplay", value, "(All)"); }
        }

        /// <summary>
        /// Gets or sets the FullSpread.
        /// </summary>
        /// <value>
        /// Specifies whether chart is split or not.
        /// </value>
        public bool FullSpread
        {
            get { return GetOption<bool>("fullSpread", false); }
            set { SetOption("fullSpread", value, false); }
        }

        /// <summary>
        /// Gets or sets the FullClock.
        /// </summary>
        /// <value>
        /// Specifies the y-axis should be 24 hours filled.
        /// </value>
        public bool FullClock
        {
            get { return GetOption<bool>("fullClock", false); }
            set { SetOption("fullClock", value, false); }
        }

        #endregion Public Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowTime"/> class.
        /// </summary>
        public WorkflowTime()
        {
            // This value identifies the chart type to the base chart, so it must stay lower-case
            // "workflowtime" while WorkflowInstances uses "WorkflowInstances".
            controltype = "workflowtime";
            // Points the chart's value property at the "FullProcName" field instead of leaving it
            // empty.
            SetOption("valueProperty", "FullProcName", string.Empty);
        }
    }
}
