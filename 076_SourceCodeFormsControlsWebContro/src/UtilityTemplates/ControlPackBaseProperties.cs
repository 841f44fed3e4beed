namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    /// <summary>
    /// Names of the workflow properties the reporting controls (BaseGrid, BaseChart) store as
    /// options, which the reporting analyzer reads for their process and activity references.
    /// </summary>
    public static class ControlPackBaseProperties
    {
        public const string FullProcName = "FullProcName";
        public const string FullProcNameDisp = "FullProcNameDisp";
        public const string ActivityName = "ActivityName";
    }
}
