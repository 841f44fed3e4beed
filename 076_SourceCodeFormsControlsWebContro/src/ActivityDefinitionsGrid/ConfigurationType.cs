namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.ActivityDefinitionsGrid
{
    /// <summary>
    /// What a reporting grid's designer property configures: ColumnPropety marks a property that shows or hides one
    /// of the grid's columns.
    /// </summary>
    public enum ConfigurationType
    {
        Propety,
        ColumnPropety
    }
}
