<%@ Page Language="C#" Inherits="Management_Plugins_K2Server_Pages_TaskRightUsers" %>
<%@ Register Src="~/Management/Controls/Users.ascx" TagPrefix="uc" TagName="Users" %>
<html>
<head id="Head1" runat="server">
</head>
<body>
<form id="form1" runat="server">
<uc:Users ID="Users1" runat="server" />
</form>
</body>
</html>
