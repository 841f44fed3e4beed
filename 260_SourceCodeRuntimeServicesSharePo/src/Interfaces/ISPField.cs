/*
 * Describes one field of a SharePoint list: its internal, display, entity-property and title
 * names, its SharePoint field type and object model type strings, whether it is hidden, whether
 * FieldKind marks it custom or SharePoint, and a string metadata map.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    public interface ISPField
    {
        string InternalName { set; get; }
        string Name { set; get; }
        string EntityPropertyName { set; get; }
        Guid Id { set; get; }
        ISPList List { set; get; }
        
        /// <summary>
        /// SharePoint Field Type
        /// </summary>
        string FieldTypeAsString { set; get; }
        
        /// <summary>
        /// SharePoint Object Model Type
        /// </summary>
        string SmoType { set; get; }
        string FieldTitle { set; get; }
        bool IsHidden { set; get; }
        FieldType FieldKind { set; get; }
        Dictionary<string, string> MetaData { set; get; }
    }
}
