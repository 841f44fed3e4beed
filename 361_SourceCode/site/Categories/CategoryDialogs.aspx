<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.Categories.CategoryDialogs" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls.Input" TagPrefix="sfi" %>
<!DOCTYPE html>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <sfc:Panel ID="CategoryDialogPanel" runat="server">
            <Content>
            <sfc:FormField ID="CategoryNameFF" runat="server">
                <sfi:Textbox ID="CategoryName" runat="server" />
            </sfc:FormField>
            <sfc:FormField ID="CategoryDescriptionFF" runat="server">
                <sfi:TextArea ID="CategoryDescription" runat="server" />
            </sfc:FormField>
            <input type="hidden" id="CategoryID" runat="server" />
            <input type="hidden" id="ParentCategoryID" runat="server" />
            <input type="hidden" id="CategorySystemID" runat="server" />
            </Content>
        </sfc:Panel>
    </form>
</body>
</html>
