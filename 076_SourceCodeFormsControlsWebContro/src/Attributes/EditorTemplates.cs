namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Attributes
{
    /// <summary>
    /// The designer editor a reporting control property is edited with.
    /// </summary>
    public enum EditorTemplates
    {
        DropDown,
        CheckBox,
        SOBrowser
    }
}
