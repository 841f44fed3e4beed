using System;

namespace SourceCode.SharePoint.WebPartPages
{
    /// <summary>
    /// The kind of grid field a view column becomes in the K2SPGridView. Stored by name with the
    /// view settings, so members keep their names.
    /// </summary>
    [Serializable]
    public enum ColumnType
    {
        BoundField,
        SPMenuField,
        HyperLinkField,
        SPUserHyperlinkField,
        ButtonField,
        CheckBoxField,
        ExpansionField
    }
}
