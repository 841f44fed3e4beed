<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.SmartObjects.AddPropertiesDialog" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls.Input" TagPrefix="sfi" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:Grid ID="AddSmartObjectProperties" runat="server">
            <Toolbars>
            <sfc:ToolbarGroup ID="SOPropertiesDialogToolbarGroup" runat="server">
                <sfc:Toolbar ID="SOPropertiesDialogToolbar" runat="server">
                    <sfc:ToolbarButton ID="SOPropertiesDialogAddPropertyButton" runat="server" />
                    <sfc:ToolbarDivider ID="ToolbarDivider1" runat="server" />
                    <sfc:ToolbarButton ID="SOPropertiesDialogEditPropertyButton" runat="server" />
                    <sfc:ToolbarDivider ID="ToolbarDivider2" runat="server" />
                    <sfc:ToolbarButton ID="SOPropertiesDialogRemovePropertyButton" runat="server" />
                    <sfc:ToolbarDivider ID="ToolbarDivider3" runat="server" />
                    <sfc:ToolbarButton ID="SOPropertiesDialogRemoveAllPropertiesButton" runat="server" />
                    <sfc:ToolbarDivider ID="ToolbarDivider4" runat="server" />
                    <sfc:ToolbarButton ID="SOPropertiesDialogMovePropertyUpButton" runat="server" />
                    <sfc:ToolbarDivider ID="ToolbarDivider5" runat="server" />
                    <sfc:ToolbarButton ID="SOPropertiesDialogMovePropertyDownButton" runat="server" />
                </sfc:Toolbar>
            </sfc:ToolbarGroup>
            </Toolbars>
            <Columns>
            <sfc:GridColumn Name="Name">
                <EditTemplate><sfi:Textbox ID="NewSOPropertyName" runat="server" /></EditTemplate>
            </sfc:GridColumn>
            <sfc:GridColumn Name="Description">
                <EditTemplate><sfi:Textbox ID="NewSOPropertyDescription" runat="server" /></EditTemplate>
            </sfc:GridColumn>
            <sfc:GridColumn Name="Key">
                <EditTemplate><sfi:Checkbox ID="NewSOPropertyKey" runat="server" /></EditTemplate>
            </sfc:GridColumn>
            <sfc:GridColumn Name="SmartBox">
                <EditTemplate><sfi:Checkbox ID="NewSOPropertySmartBox" runat="server" /></EditTemplate>
            </sfc:GridColumn>
            <sfc:GridColumn Name="Required" Hidden="true">
                <EditTemplate><sfi:Checkbox ID="NewSOPropertyRequired" runat="server" /></EditTemplate>
            </sfc:GridColumn>
            <sfc:GridColumn Name="Unique">
                <EditTemplate><sfi:Checkbox ID="NewSOPropertyUnique" runat="server" /></EditTemplate>
            </sfc:GridColumn>
            <sfc:GridColumn Name="TimePrecision">
                <EditTemplate><sfi:Textbox ID="NewSOPropertyTimePrecision" runat="server" /></EditTemplate>
            </sfc:GridColumn>
            <sfc:GridColumn Name="DecimalPlaces">
                <EditTemplate><sfi:Textbox ID="NewSOPropertyDecimalPlaces" runat="server" /></EditTemplate>
            </sfc:GridColumn>
            <sfc:GridColumn Name="ConstantSize">
                <EditTemplate><sfi:Checkbox ID="NewSOPropertyConstantSize" runat="server" /></EditTemplate>
            </sfc:GridColumn>
            <sfc:GridColumn Name="MaxSize">
                <EditTemplate><sfi:Textbox ID="NewSOPropertyMaxSize" runat="server" /></EditTemplate>
            </sfc:GridColumn>
            <sfc:GridColumn Name="Encrypted">
                <EditTemplate><sfi:Checkbox ID="NewSOPropertyEncrypted" runat="server" /></EditTemplate>
            </sfc:GridColumn>
            <sfc:GridColumn Name="Indexed">
                <EditTemplate><sfi:Checkbox ID="NewSOPropertyIndexed" runat="server" /></EditTemplate>
            </sfc:GridColumn>
            </Columns>
        </sfc:Grid>
    </form>
</body>
</html>
