<%@ Page Language="C#" Inherits="ReportDesigner_ViewSubform_Ajax" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
