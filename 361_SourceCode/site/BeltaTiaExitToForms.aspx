<%@ Page Language="C#" AutoEventWireup="true" Inherits="SourceCode.Forms.BeltaTiaExitToForms" %>
