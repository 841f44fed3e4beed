<%@ Control Language="C#" Inherits="PageDesigner_menuTree" %>
<%@ Register Src="~/PageDesigner/CategoryTree.ascx" TagPrefix="uc" TagName="CategoryTree" %>
<uc:CategoryTree ID="CategoryTree1" runat="server" />
