<%@ Page Language="C#" Inherits="SourceCode.WorkSpace.Web.Management.Plugins.AuthenticationManagement.Pages.SFiFrame" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
