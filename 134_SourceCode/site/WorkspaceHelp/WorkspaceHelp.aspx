<%@ Page Language="C#" Inherits="WorkspaceHelp_WorkspaceHelp" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
