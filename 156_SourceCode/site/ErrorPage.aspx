<%@ Page Language="C#" MasterPageFile="~/Site1.Master" Inherits="SourceCode.Deployment.SharePoint.Web.ErrorPage" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>Error</h1>
</asp:Content>
