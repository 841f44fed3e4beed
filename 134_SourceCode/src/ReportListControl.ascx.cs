/// <summary>
/// The out-of-box reports' list control (OOBReports/Controls/ReportListControl.ascx) that the task list
/// and report pages place; its list is the markup's own.
/// </summary>
public partial class OOBReports_Controls_ReportListControl : System.Web.UI.UserControl
{
}
