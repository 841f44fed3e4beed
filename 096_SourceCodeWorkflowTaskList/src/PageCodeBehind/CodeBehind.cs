using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using SourceCode.Workflow.TaskList;
using Client = SourceCode.Workflow.Client;
using SourceCode.Workflow.Management;
using Mgt = SourceCode.Workflow.Management;
using System.Web.Security;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SOC = SourceCode.SmartObjects.Client;

#pragma warning disable 1591

namespace SourceCode.Workflow.TaskList.PageCodeBehind {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public delegate void GetOutOfOfficeForUserCompletedEventHandler(object sender, GetOutOfOfficeForUserCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public delegate void SetOutOfOfficeForUserCompletedEventHandler(object sender, SetOutOfOfficeForUserCompletedEventArgs e);
}

#pragma warning restore 1591
