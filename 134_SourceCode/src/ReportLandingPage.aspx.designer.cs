// The controls of the page's markup (site/) that the code-behind uses.
public partial class ReportDesigner_ReportLandingPage
{
    protected global::wizardControls.wizardButton cmdImportReports;
}
