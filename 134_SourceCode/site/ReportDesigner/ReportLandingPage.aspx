<%@ Page Language="C#" Inherits="ReportDesigner_ReportLandingPage" %>
<%@ Register TagPrefix="wc" Namespace="wizardControls" Assembly="SourceCode.WorkSpace.Web" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<wc:wizardButton ID="cmdImportReports" runat="server" buttonType="normal" buttonWidth="120px" buttonName="Import Reports" onclick="" />
</form>
</body>
</html>
