<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Warmup" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Literal ID="messages" runat="server" />
    </form>
</body>
</html>
