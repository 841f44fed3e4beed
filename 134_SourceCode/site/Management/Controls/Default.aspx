<%@ Page Language="C#" Inherits="Management_Controls_Default" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
