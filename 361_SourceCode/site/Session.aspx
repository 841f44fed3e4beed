<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Session" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
    <form id="form1" runat="server">
        <sfc:Button ID="CloseButton" runat="server" />
    </form>
</body>
</html>
