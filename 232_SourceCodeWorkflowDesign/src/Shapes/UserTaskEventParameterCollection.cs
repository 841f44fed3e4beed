/*
 * Holds the ordered key and value parameter mappings of a user task event item. It finds a mapping
 * by its key, copies all mappings onto a new parent, and flattens them into one list field for the
 * build configuration.
 */
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Authoring;
using System;

namespace SourceCode.Workflow.Design.Shapes
{
    public class UserTaskEventParameterCollection : PersistableObjectCollectionBase<UserTaskEventItem, UserTaskEventParameterMapping>
    {
        public UserTaskEventParameterCollection(UserTaskEventItem parent) : base(parent) { }

        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < InnerList.Count; i++)
            {
                // The key comparison ignores case, so "Amount" matches "amount". The first match
                // wins, and -1 means no mapping has that key.
                if (string.Equals(this[i].Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        public UserTaskEventParameterCollection Clone(UserTaskEventItem parent)
        {
            var result = new UserTaskEventParameterCollection(parent);
            foreach (UserTaskEventParameterMapping item in this)
            {
                // Each mapping is deep-cloned, so the new collection shares no mapping objects
                // with this one.
                result.Add(item.Clone<UserTaskEventParameterMapping>());
            }
            return result;
        }

        internal K2Field AsK2Field()
        {
            // Builds a simple list of strings whose parts are one two-part list per mapping; for
            // example, two mappings give two parts, each holding a key followed by its value.
            var result = new K2Field(Parent);
            result.IsList = true;
            result.ListType = ListType.Simple;
            result.ValueType = typeof(string);
            foreach (UserTaskEventParameterMapping item in InnerList)
            {
                result.Parts.Add(item.AsK2Field());
            }
            return result;
        }
    }
}
