using System;
using System.Collections;

namespace SourceCode.SharePoint.Utilities
{
    // Struct to hold key/value pairs
    public struct Setting
    {
        public string Group;
        /// <summary>
        /// Lookups by key compare only this field, ignoring Group.
        /// </summary>
        public string Key;          // Relative key of Setting object
        public string Value;

        public Setting(string group, string key, string value)
        {
            this.Group = group;
            this.Key = key;
            this.Value = value;
        }
    }

    /// <summary>
    /// key Collection of a group of key/value pairs 
    /// </summary>
    public class SettingCollection : CollectionBase
    {
        /// <summary>
        /// Indexer used to return a specific Setting item
        /// </summary>
        /// <seealso cref="SourceCode.SharePoint.Utilities.Setting" />
        public Setting this[int index]
        {
            get
            {
                return (Setting)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// Returns the first match by exact, case-sensitive Key. When no key matches, it returns a
        /// default Setting with all fields null instead of throwing.
        /// </summary>
        public Setting this[string key]
        {
            get
            {
                foreach(Setting s in this.List)
                {
                    if(s.Key == key)
                        return s;
                }
                return new Setting(); //Not Found
            }
        }


        public int Add(Setting value)
        {
            return List.Add(value);
        }

        /// <summary>
        /// Equality is field-by-field on the struct, so IndexOf, Contains and Remove match on
        /// Group, Key and Value together.
        /// </summary>
        public int IndexOf(Setting value)
        {
            return List.IndexOf(value);
        }

        public void Insert(int index, Setting value)
        {
            List.Insert(index, value);
        }

        public void Remove(Setting value)
        {
            List.Remove(value);
        }

        public bool Contains(Setting value)
        {
            return List.Contains(value);
        }
    }
}
