<%@ Page Language="C#" AutoEventWireup="true" Async="true" Inherits="SourceCode.Forms.Web.Runtime.View" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Substitution ID="OutputCacheSubstitution" runat="server" MethodName="PerformOutputSubstitutions" />
        <asp:Literal ID="CustomOutputCacheSubstitution" runat="server" />
    </form>
</body>
</html>
