<%@ Page Language="C#" Inherits="Navigation_Landing" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
