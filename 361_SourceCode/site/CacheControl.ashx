<%@ WebHandler Language="C#" Class="SourceCode.Forms.Caching.CacheControl" %>
