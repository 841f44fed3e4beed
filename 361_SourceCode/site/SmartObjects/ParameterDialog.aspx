<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.SmartObjects.ParameterDialog" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls.Input" TagPrefix="sfi" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:Panel ID="ParameterDialogPanel" runat="server">
            <Content>
            <sfc:FormField ID="ParameterNameFF" runat="server">
                <sfi:Textbox ID="ParameterName" runat="server" />
                <sfi:HiddenField ID="ParameterSystemName" runat="server" />
            </sfc:FormField>
            <sfc:FormField ID="ParameterDescFF" runat="server">
                <sfi:TextArea ID="ParameterDesc" runat="server" />
            </sfc:FormField>
            <sfc:FormField ID="ParameterTypeFF" runat="server" />
            </Content>
        </sfc:Panel>
    </form>
</body>
</html>
