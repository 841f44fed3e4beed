<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/MasterPages/Home.master" Inherits="SourceCode.Security.Claims.Web._trust.login" Title="Sign in" %>
<%@ Register TagPrefix="sc" Namespace="SourceCode.Security.Claims.Web.Controls" Assembly="SourceCode.Security.Claims.Web" %>
<asp:Content ContentPlaceHolderID="HomeContentPlaceHolder" runat="server">
    <sc:Panel ID="SignInPanel" runat="server">
        <Content>
            <asp:Label ID="LoginMethod" runat="server" Text="Sign in with" />
            <ul><asp:PlaceHolder ID="issuerList" runat="server" /></ul>
        </Content>
    </sc:Panel>
</asp:Content>
