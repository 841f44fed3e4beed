<%@ Page Language="C#" MasterPageFile="~/Generic.Master" Inherits="SourceCode.Viewflow.HTML5Viewer.Web.ViewFlow" %>
<asp:Content ContentPlaceHolderID="PageVariables" runat="server">
    <input type="hidden" id="WebSiteUrl" runat="server" />
    <input type="hidden" id="WebServiceURL" runat="server" />
    <input type="hidden" id="InstanceID" runat="server" />
    <input type="hidden" id="ViewFlowRefreshTime" runat="server" />
    <input type="hidden" id="ErrorMessage" runat="server" />
    <input type="hidden" id="Version" runat="server" />
    <input type="hidden" id="DateCulture" runat="server" />
    <input type="hidden" id="TimeCulture" runat="server" />
    <input type="hidden" id="LanguageCulture" runat="server" />
</asp:Content>
