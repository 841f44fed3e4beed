<%@ Page Language="C#" Inherits="Administration_ThemeRender" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
