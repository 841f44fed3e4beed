<%@ Page Language="C#" Inherits="ReportDesigner_Wizard_Test" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
