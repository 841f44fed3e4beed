using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

[assembly: SourceCode.Forms.Controls.Web.Shared.Attributes.Web(
    Handlers = new[] { "{AppPath}/AppDesigner.aspx|Smart Forms Designer" },
    Dependancies = new[] { "K2BridgeForSharePoint" },
    CrossDomainURLS = new[]
        {
            "/smartobject/services/run/GetStatus",
            "/smartobject/services/run/GetStatusWithCredentials",
            "/K2Viewers",
            "/k2viewers",
            "/_controltemplates/15/K2Viewers",
            "/_controltemplates/15/k2viewers",
            "/Styles/Platinum/CSSLoader",
            "/_controltemplates/15/K2Wizard",
            "/Utilities/AJAXCall.ashx?method=getbirthtvalue",
            "/utilities/ajaxcall.ashx?method=getbirthtvalue",
            "/Utilities/RunTimeBroker.ashx?XI_METHOD=calendarresources",
            "/workflow/SubWorkflow.ashx?ProcessID={ProcessID}&SerialNumber={SerialNumber}",
            "/workflow/SubWorkflow.ashx?ProcessID=1111&SerialNumber=12cd&caption=customcaption&colWidth={0}&width={0}&height={0}",
            "/SmartForms/Reporting/Viewer.aspx?Form={formname}",
            "/sitepages/AppÂ Studio/Forms/appotide.aspx?datafile=null&formview=default&type=print&dataguid=null&printmethod=filenet&workflowid=%27+WorkflowID&processid=%27+ProcessID"
        }
)]

[assembly: AssemblyTitle("SmartForms Artifact Page")]
[assembly: AssemblyDescription("CALRELIO SmartForms Artifact Page and DLL for Microsoft SharePoint 2010.")]
[assembly: NeutralResourcesLanguage("en")]
