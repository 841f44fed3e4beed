<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Rules.ReadOnly" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:Grid ID="rwReadOnlyGrid" runat="server" />
    </form>
</body>
</html>
