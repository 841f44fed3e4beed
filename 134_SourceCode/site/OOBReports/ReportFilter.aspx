<%@ Page Language="C#" Inherits="OOBReports_ReportFilter" %>
<html>
<head id="Head1" runat="server">
<link id="Link2" runat="server" rel="stylesheet" type="text/css" href="../Styles/DynamicStylesheet.css.aspx" />
</head>
<body>
<form id="form1" runat="server">
<div id="breadCrumb"><%= BreadCrumb %></div>
<input type="hidden" id="hidReportID" />
<div id="TaskPlaceHolder" runat="server"></div>
</form>
</body>
</html>
