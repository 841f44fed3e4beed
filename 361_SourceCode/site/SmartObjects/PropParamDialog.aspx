<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.SmartObjects.PropParamDialog" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls.Input" TagPrefix="sfi" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:Panel ID="PropertyParameterDialogPanel" runat="server">
            <Content>
            <sfc:FormField ID="PropParamNameFF" runat="server">
                <sfi:Textbox ID="PropParamName" runat="server" />
                <sfi:HiddenField ID="PropParamType" runat="server" />
            </sfc:FormField>
            </Content>
        </sfc:Panel>
    </form>
</body>
</html>
