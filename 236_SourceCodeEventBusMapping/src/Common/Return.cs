/*
 * Describes a named, typed return made of Field entries, with flags for whether it is a list and
 * whether it is selected. The constructors form a ladder, each adding one more of name, type,
 * isList and isSelected. Each step comes in two forms: one builds a new one-element list from a
 * single Field, and the other keeps the caller's list by reference. Values not passed keep their
 * defaults, which are empty strings for name and type and false for both flags.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SourceCode.Security.UserRoleManager.Client;

namespace SourceCode.EventBus.Mapping.Common
{
    [Serializable]
    public class Return
    {
        private bool _isList;
        private bool _isSelected;
        private List<Field> _fields;
        private string _name = "";
        private string _type = "";

        /// <summary>
        /// Leaves Name and Type as empty strings and both flags false, with an empty Fields list to
        /// add to.
        /// </summary>
        public Return()
        {
            this._fields = new List<Field>();
        }

        public Return(string name)
        {
            this._name = name;
            this._fields = new List<Field>();
        }

        /// <summary>
        /// A null field is still added, giving a list with one null entry.
        /// </summary>
        public Return(string name, Field field)
        {
            this._name = name;
            this._fields = new List<Field>();
            this._fields.Add(field);
        }

        /// <summary>
        /// Keeps the passed list itself, so a null argument leaves Fields null and later edits by
        /// either side are shared.
        /// </summary>
        public Return(string name, List<Field> fields)
        {
            this._name = name;
            this._fields = fields;
        }

        public Return(string name, string type, Field field)
        {
            this._name = name;
            this._type = type;
            this._fields = new List<Field>();
            this._fields.Add(field);
        }

        public Return(string name, string type, List<Field> fields)
        {
            this._name = name;
            this._type = type;
            this._fields = fields;
        }

        public Return(string name, string type, bool isList, Field field)
        {
            this._name = name;
            this._type = type;
            this._isList = isList;
            this._fields = new List<Field>();
            this._fields.Add(field);
        }

        public Return(string name, string type, bool isList, List<Field> fields)
        {
            this._name = name;
            this._type = type;
            this._isList = isList;
            this._fields = fields;
        }

        public Return(string name, string type, bool isList, bool isSelected, Field field)
        {
            this._name = name;
            this._type = type;
            this._isList = isList;
            this._isSelected = isSelected;
            this._fields = new List<Field>();
            this._fields.Add(field);
        }

        /// <summary>
        /// Besides the IsSelected property, this pair of constructors is the only way to set
        /// isSelected.
        /// </summary>
        public Return(string name, string type, bool isList, bool isSelected, List<Field> fields)
        {
            this._name = name;
            this._type = type;
            this._isList = isList;
            this._isSelected = isSelected;
            this._fields = fields;
        }

        public List<Field> Fields
        {
            get { return _fields; }
            set { _fields = value; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        public bool IsList
        {
            get { return _isList; }
            set { _isList = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
