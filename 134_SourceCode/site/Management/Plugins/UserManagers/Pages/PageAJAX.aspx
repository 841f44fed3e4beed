<%@ Page Language="C#" Inherits="Management_Plugins_UserManagers_Pages_PageAJAX" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
