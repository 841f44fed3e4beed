<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.NotAuthorised" %>
<!DOCTYPE html>
<html dir="<%= HtmlDirectionality() %>">
<head id="Head1" runat="server"><title>Not authorised</title></head>
<body>
    <form id="form1" runat="server">
        <p>You are not authorised to view this page.</p>
    </form>
</body>
</html>
