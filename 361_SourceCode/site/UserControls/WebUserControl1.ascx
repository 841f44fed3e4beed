<%@ Control Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.UserControls.WebUserControl1" %>
<%@ Register Assembly="SourceCode.Forms.Web.Controls" Namespace="SourceCode.Forms.Web.Controls" TagPrefix="sfc" %>
<div id="NavigationPanel" runat="server">
    <div id="AppStudioPC" runat="server">
        <div id="AppStudioSearchPane" runat="server">
            <div id="AppStudioSearchFormPanel" runat="server">
                <sfc:SearchBox ID="SearchText" runat="server" />
            </div>
        </div>
        <div id="AppStudioNavigationPane" runat="server">
            <div id="AppStudioTree" runat="server"></div>
            <sfc:Grid ID="AppStudioSearchGrid" runat="server" />
        </div>
        <div id="BottomFilterMenuPane" runat="server">
            <div id="BottomFilterMenuPanel" runat="server">
                <a id="AppStudioFilterMenu" runat="server"></a>
            </div>
        </div>
    </div>
</div>
