<%@ Application Language="C#" Inherits="SourceCode.BeltaTia.Global" %>
