<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Rules.ProcessMapping" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:PaneContainer ID="pcDetails" runat="server">
            <Panes>
            <sfc:Pane ID="Top" runat="server" />
            <sfc:Pane ID="Bottom" runat="server" />
            </Panes>
        </sfc:PaneContainer>
    </form>
</body>
</html>
