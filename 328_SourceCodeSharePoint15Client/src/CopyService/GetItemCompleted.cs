namespace SourceCode.SharePoint15.Client.CopyService
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void GetItemCompletedEventHandler(object sender, GetItemCompletedEventArgs e);
}
