<%@ Page Language="C#" Inherits="SourceCode.WorkSpace.Web.Administration_ApplicationStructure" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<table id="CategoryTable" runat="server"><tr><td></td></tr></table>
<input type="hidden" id="selectedApp" runat="server" />
</form>
</body>
</html>
