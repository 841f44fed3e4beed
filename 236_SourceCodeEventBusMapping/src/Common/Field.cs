/*
 * Groups FieldPart entries into one field; the parameterless and single-part constructors build a
 * new list, while the list constructor keeps the caller's list by reference.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SourceCode.Security.UserRoleManager.Client;

namespace SourceCode.EventBus.Mapping.Common
{
    [Serializable]
    public class Field
    {
        private List<FieldPart> _fieldParts;

        public Field()
        {
            this._fieldParts = new List<FieldPart>();
        }

        public Field(FieldPart fieldPart)
        {
            this._fieldParts = new List<FieldPart>();
            this._fieldParts.Add(fieldPart);
        }

        /// <summary>
        /// A null argument leaves FieldParts null, and later edits to the passed list show through
        /// FieldParts.
        /// </summary>
        public Field(List<FieldPart> fieldParts)
        {
            this._fieldParts = fieldParts;
        }

        public List<FieldPart> FieldParts
        {
            get { return _fieldParts; }
            set { _fieldParts = value; }
        }
    }
}
