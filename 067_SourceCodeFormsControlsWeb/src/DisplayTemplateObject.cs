/*
 * Plain value record of three public strings: SourceType, SourceID and Value.
 */
#region Using directives


#endregion

namespace SourceCode.Forms.Controls.Web
{
    internal struct DisplayTemplateObject
    {
        public string SourceType;

        public string SourceID;

        public string Value;
    }
}
