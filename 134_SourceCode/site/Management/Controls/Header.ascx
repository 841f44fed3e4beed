<%@ Control Language="C#" Inherits="Management_Controls_Header" %>
<%@ Register Src="~/Management/Controls/TopButtonBar.ascx" TagPrefix="uc" TagName="Management_Controls_TopButtonBar" %>
<asp:Label ID="lblHeader" runat="server" />
<uc:Management_Controls_TopButtonBar ID="TopButtonBar1" runat="server" />
