<%@ Page Language="C#" Inherits="BaseForm" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
