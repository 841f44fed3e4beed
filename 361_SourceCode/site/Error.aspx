<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/MasterPages/ErrorPage.master" Inherits="SourceCode.Forms.Error" %>
<asp:Content ContentPlaceHolderID="ErrorContentPlaceHolder" runat="server">
    <div id="MainLogo" runat="server"></div>
    <h1 id="ErrorHeader" runat="server"><asp:Literal ID="ErrorTitle" runat="server" /></h1>
    <p><asp:Literal ID="ErrorHTML" runat="server" /></p>
    <p id="ErrorCode" runat="server"><%= GetResource("errordescription") %></p>
    <span id="refreshLink" runat="server"></span>
    <div id="ErrorDetails" runat="server">
        <h2><%= GetResource("errordetails") %></h2>
        <div id="ErrorStackTrace" runat="server"><asp:Literal ID="ErrorExcHTML" runat="server" /></div>
    </div>
    <asp:Literal ID="ErrorExcHTMLCopy" runat="server" />
    <input type="hidden" id="IsCustomException" runat="server" />
</asp:Content>
