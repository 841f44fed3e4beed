<%@ Page Language="C#" Inherits="Management_Plugins_K2Server_Pages_ServerMgmnt" %>
<%@ Register Src="~/Management/Controls/TopButtonBar.ascx" TagPrefix="uc" TagName="TopButtonBar" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<asp:Label ID="lblPageDesc" runat="server" />
<uc:TopButtonBar ID="TopButtonBar1" runat="server" />
</form>
</body>
</html>
