<%@ Page Language="C#" Inherits="UserSearch" %>
<html>
<head id="Head1" runat="server"><title></title></head>
<body>
  <form id="frmUserSearch" runat="server">
    <input type="hidden" id="IsUserSearch" value="true" runat="server" />
    <input type="hidden" id="ServiceUrl" runat="server" />
    <input type="hidden" id="SiteUrl" runat="server" />
  </form>
</body>
</html>
