<%@ WebHandler Language="C#" Class="SourceCode.Forms.Categories.CategoriesAjax" %>
