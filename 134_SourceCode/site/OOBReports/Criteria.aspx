<%@ Page Language="C#" Inherits="OOBReports_Criteria" %>
<%@ Register TagPrefix="wc" Namespace="wizardControls" Assembly="SourceCode.WorkSpace.Web" %>
<html>
<head id="Head1" runat="server">
</head>
<body>
<form id="form1" runat="server">
<div id="breadCrumb"><%= BreadCrumb %></div>
<table id="QuickSearch" runat="server"><tr><td></td></tr></table>
<div id="ActivityStatistics" runat="server">
<span id="lblProcessActivityStatisticsHeader" runat="server"></span>
<select id="selVersionActivityStatistics" runat="server"></select>
<select id="selStatusActivityStatistics" runat="server"></select>
<asp:RadioButtonList ID="radValueTypeActivityStatistics" runat="server" />
<select id="selChartTypeActivityStatistics" runat="server"></select>
</div>
<div id="ProcessInformation" runat="server">
<asp:CheckBoxList ID="radStatusProcessInformation" runat="server" />
<input type="checkbox" id="chkExcludeServerEventsProcessInformation" runat="server" />
<asp:RadioButtonList ID="selValueTypeProcessInformation" runat="server" />
<select id="selChartTypeProcessInformation" runat="server"></select>
<select id="selFolderProcessInformation" runat="server"></select>
<select id="selProcessesAvailable" runat="server"></select>
<select id="selProcessesLoaded" runat="server"></select>
</div>
<div id="ProcessStatistics" runat="server">
<span id="lblProcessStatisticsHeader" runat="server"></span>
<select id="ddlMonthFromProcessStatistics" runat="server"></select>
<select id="ddlYearFromProcessStatistics" runat="server"></select>
<select id="ddlMonthToProcessStatistics" runat="server"></select>
<select id="ddlYearToProcessStatistics" runat="server"></select>
<asp:RadioButtonList ID="selValueTypeProcessStatistics" runat="server" />
</div>
<div id="UserPerformance" runat="server">
<span id="lblUserPerformanceHeader" runat="server"></span>
<select id="selActivityUserPerformance" runat="server"></select>
<asp:RadioButtonList ID="radValueTypeUserPerformance" runat="server" />
</div>
<input type="hidden" id="hidReportID" runat="server" />
<input type="hidden" id="hidCurrentInstance" runat="server" />
<input type="hidden" id="hidCurrentFolder" runat="server" />
<wc:wizardButton ID="Back" runat="server" buttonType="leftarrow" buttonWidth="80px" buttonName="Back" />
<wc:wizardButton ID="Next" runat="server" buttonType="rightarrow" buttonWidth="80px" buttonName="Next" />
<wc:wizardButton ID="Cancel" runat="server" buttonType="rightendnormal" buttonWidth="80px" buttonName="Cancel" />
</form>
</body>
</html>
