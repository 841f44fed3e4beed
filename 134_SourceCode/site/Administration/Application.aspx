<%@ Page Language="C#" Inherits="SourceCode.WorkSpace.Web.Administration_Application" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<table id="ApplicationTable" runat="server"><tr><td></td></tr></table>
<table id="CategoryTable" runat="server"><tr><td></td></tr></table>
<table id="ActionTable" runat="server"><tr><td></td></tr></table>
<textarea id="txtApplicationDescription" runat="server"></textarea>
</form>
</body>
</html>
