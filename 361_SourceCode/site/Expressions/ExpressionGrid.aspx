<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Expressions.ExpressionGrid" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:Grid ID="ExpressionsGrid" runat="server">
            <Toolbars>
            <sfc:ToolbarGroup ID="ExpressionsGridToolbarGroup" runat="server">
                <sfc:Toolbar ID="ExpressionsGridToolbar" runat="server">
                    <sfc:ToolbarButton ID="ExpressionsGridAddButton" runat="server" />
                    <sfc:ToolbarDivider ID="ToolbarDivider14" runat="server" />
                    <sfc:ToolbarButton ID="ExpressionsGridEditButton" runat="server" />
                    <sfc:ToolbarDivider ID="ToolbarDivider15" runat="server" />
                    <sfc:ToolbarButton ID="ExpressionsGridRemoveButton" runat="server" />
                </sfc:Toolbar>
            </sfc:ToolbarGroup>
            </Toolbars>
        </sfc:Grid>
    </form>
</body>
</html>
