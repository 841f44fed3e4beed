<%@ Page Language="C#" Inherits="Management_Plugins_Licensing_Pages_LicenseAdd" %>
<html>
<head runat="server">
</head>
<body>
<form id="form1" runat="server">
<asp:DropDownList ID="ddlServerName" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlServerName_SelectedIndexChanged" />
<asp:DropDownList ID="DropDownList1" runat="server" />
<asp:Label ID="SystemKey" runat="server" />
<asp:TextBox ID="NewLicenseKey" runat="server" />
<input type="text" id="currentServer" runat="server" />
<input type="text" id="currentPort" runat="server" />
</form>
</body>
</html>
