<%@ Page Language="C#" Inherits="Management_Plugins_K2Server_Pages_DeleteProcess" %>
<%@ Register Src="~/Management/Controls/TopButtonBar.ascx" TagPrefix="uc" TagName="Management_Controls_TopButtonBar" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<uc:Management_Controls_TopButtonBar ID="TopButtonBar1" runat="server" />
</form>
</body>
</html>
