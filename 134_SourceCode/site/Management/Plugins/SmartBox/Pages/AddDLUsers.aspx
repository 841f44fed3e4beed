<%@ Page Language="C#" Inherits="Management_Plugins_SmartBox_Pages_AddDLUsers" %>
<%@ Register Src="~/Management/Controls/UserFilter.ascx" TagPrefix="uc" TagName="UserFilter" %>
<html>
<head id="Head1" runat="server">
</head>
<body>
<form id="form1" runat="server">
<uc:UserFilter ID="UserFilter1" runat="server" />
</form>
</body>
</html>
