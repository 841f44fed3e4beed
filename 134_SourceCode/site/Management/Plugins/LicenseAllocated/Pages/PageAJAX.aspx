<%@ Page Language="C#" Inherits="Management_Plugins_LicenseAllocated_Pages_PageAJAX" %>
