<%@ Page Language="C#" Inherits="OOO_Tasklist_UserBrowser" %>
<%@ Register Src="~/Management/Controls/Users.ascx" TagPrefix="uc" TagName="Users" %>
<html>
<head id="Head1" runat="server">
</head>
<body>
<form id="FormUsers" runat="server">
<uc:Users ID="TasklistUsers" runat="server" />
</form>
</body>
</html>
