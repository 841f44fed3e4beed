<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Runtime.Default" %>
<!DOCTYPE html>
<html dir="<%= HtmlDirectionality() %>">
<head><title></title></head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
