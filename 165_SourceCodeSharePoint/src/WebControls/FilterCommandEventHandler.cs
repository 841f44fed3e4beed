namespace SourceCode.SharePoint.WebControls
{
    /// <summary>
    /// Handles a K2GridView's Filtering event, raised when its filter boxes are applied.
    /// </summary>
    public delegate void FilterCommandEventHandler(object sender, FilterCommandEventArgs e);
}
