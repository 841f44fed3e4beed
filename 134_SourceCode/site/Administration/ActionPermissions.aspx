<%@ Page Language="C#" Inherits="Administration_ActionPermissions" %>
<%@ Register Src="~/Management/Controls/TopButtonBar.ascx" TagPrefix="uc" TagName="TopButtonBar" %>
<%@ Register Src="~/Management/Controls/Users.ascx" TagPrefix="uc" TagName="Users" %>
<html>
<head id="Head1" runat="server">
</head>
<body>
<form id="form1" runat="server">
<uc:TopButtonBar ID="TopButtonBar1" runat="server" />
<table id="ActionPermissionTable" runat="server"><tr><td></td></tr></table>
<uc:Users ID="Users1" runat="server" />
<input type="hidden" id="txtApplicationID" runat="server" />
<input type="hidden" id="txtCategoryID" runat="server" />
<input type="hidden" id="txtActionID" runat="server" />
</form>
</body>
</html>
