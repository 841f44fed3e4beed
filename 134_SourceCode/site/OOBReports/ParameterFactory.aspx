<%@ Page Language="C#" Inherits="OOBReports_ParameterFactory" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<!-- Panel ParameterUIHolder -->
</form>
</body>
</html>
