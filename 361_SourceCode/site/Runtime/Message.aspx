<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Runtime.Message" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <h1 id="MessageHeading" runat="server"></h1>
        <div id="MessageBody" runat="server"></div>
    </form>
</body>
</html>
