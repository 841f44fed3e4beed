/*
 * Describes one list field and defines equality on its id, name, list, field type string and
 * hidden flag. InternalName, EntityPropertyName, SmoType, FieldTitle, MetaData and FieldKind play
 * no part in Equals or GetHashCode.
 */
using System;
using System.Collections.Generic;
using STA = SourceCode.Runtime.Services.SharePoint.Interfaces;

namespace SourceCode.Runtime.Services.SharePoint.Objects
{
    [Serializable()]
    public class SPField : STA.ISPField, IEquatable<STA.ISPField>
    {
        public string InternalName { get; set; }

        public string EntityPropertyName { get; set; }

        public string Name { get; set; }

        public Guid Id { get; set; }

        public STA.ISPList List { get; set; }

        public string FieldTypeAsString { get; set; }

        public string SmoType { get; set; }

        public string FieldTitle { get; set; }

        public bool IsHidden { get; set; }

        public Dictionary<string, string> MetaData { get; set; }

        public FieldType FieldKind { get; set; }

        /// <summary>
        /// Name, List and FieldTypeAsString are called on this instance, so each must be non-null
        /// here or a NullReferenceException follows; the other side's values may be null. List
        /// equality defers to the list's own Equals.
        /// </summary>
        public bool Equals(STA.ISPField field)
        {
            if (field == null)
            {
                return false;
            }

            bool condition1 = Id.Equals(field.Id);
            bool condition2 = Name.Equals(field.Name);
            bool condition3 = List.Equals(field.List);
            bool condition4 = FieldTypeAsString.Equals(field.FieldTypeAsString);
            bool condition5 = IsHidden.Equals(field.IsHidden);

            return condition1 && condition2 && condition3 && condition4 && condition5;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj is STA.ISPField && Equals(obj as STA.ISPField);
        }

        /// <summary>
        /// XOR of the same five fields Equals uses; like Equals, it needs Name, List and
        /// FieldTypeAsString to be non-null.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode() ^
                List.GetHashCode() ^
                FieldTypeAsString.GetHashCode() ^
                IsHidden.GetHashCode() ^
                Name.GetHashCode();
        }
    }
}
