<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/MasterPages/MasterPagePartial.master" Inherits="SourceCode.Forms.AppStudio.RunWithParameters" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls.Input" TagPrefix="sfi" %>
<asp:Content ContentPlaceHolderID="PartialPageContentPlaceHolder" runat="server">
    <sfc:Grid ID="ParmGrid" runat="server" />
    <sfc:ButtonGroup ID="ButtonGroupLeft" runat="server">
        <sfc:Button ID="btnHelp" runat="server" />
        <sfc:Button ID="btnTestLink" runat="server" />
    </sfc:ButtonGroup>
    <sfc:ButtonGroup ID="ButtonGroupRight" runat="server">
        <sfc:Button ID="btnRun" runat="server" />
        <sfc:Button ID="btnCancel" runat="server" />
    </sfc:ButtonGroup>
    <sfi:HiddenField ID="ParameterDef" runat="server" />
    <sfi:HiddenField ID="StateDef" runat="server" />
    <sfi:HiddenField ID="OriginalURL" runat="server" />
    <sfi:HiddenField ID="DataType" runat="server" />
    <sfi:HiddenField ID="HdnBreadcrumbXml" runat="server" />
</asp:Content>
