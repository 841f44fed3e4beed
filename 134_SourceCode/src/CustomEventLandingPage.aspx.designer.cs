// The controls of the page's markup (site/) that the code-behind uses.
public partial class EventBus_CustomEventLandingPage
{
    protected global::System.Web.UI.HtmlControls.HtmlTableCell tdEventBusTopCenter;
    protected global::System.Web.UI.HtmlControls.HtmlImage Help_Button;
}
