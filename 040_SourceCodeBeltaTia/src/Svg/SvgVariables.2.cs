/*
 * Holds a list of SVG variable items, each pairing a variable name with a value, with lookups in
 * both directions that ignore case. Items come in through Load, from JSON or SvgVariableData,
 * which rejects repeated names. Add rejects a repeated name or value, and MergeItems skips names
 * already present. Items hands out a ReadOnlyCollection wrapper that is cached until a mutator
 * sets the dirty flag. Reverse lookup expands three-digit hex colours on both sides before
 * comparing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SourceCode.BeltaTia.Svg
{
    class SvgVariables : IEnumerable<SvgVariableItem>
    {
        #region Fields
        /// <summary>
        /// Set when _items changes or is replaced, so Items rebuilds its wrapper on the next read;
        /// it starts true so the first read builds one.
        /// </summary>
        private bool _isDirty;

        /// <summary>
        /// Cached wrapper over _items, returned by Items.
        /// </summary>
        private ReadOnlyCollection<SvgVariableItem> _readOnlyItems;

        private List<SvgVariableItem> _items;
        #endregion

        #region Ctor
        public SvgVariables()
        {
            _items = new List<SvgVariableItem>();
            _isDirty = true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Get the Variable for the given value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string GetVariableFromValue(string value)
        {
            //Expand C G B
            string normValue = value;
            // Expands a shorthand colour so both forms match, for example "#abc" becomes
            // "#aabbcc"; value must not be null, or StartsWith throws.
            if (value.StartsWith("#") && value.Length == 4)
            {
                normValue = $"#{value[1]}{value[1]}{value[2]}{value[2]}{value[3]}{value[3]}";
            }

            // A linear scan returns the first item whose normalized value matches, ignoring case,
            // so a stored "#FFF" matches a query of "#ffffff"; null if nothing matches.
            foreach (var item in _items)
            {
                string itemValue = item.Value;
                // The expansion only affects the comparison; the stored value is not changed.
                if (itemValue.StartsWith("#") && itemValue.Length == 4)
                {
                    itemValue = $"#{itemValue[1]}{itemValue[1]}{itemValue[2]}{itemValue[2]}{itemValue[3]}{itemValue[3]}";
                }

                if (itemValue.Equals(normValue, StringComparison.OrdinalIgnoreCase))
                {
                    return item.Variable;
                }
            }

            return null;
        }

        /// <summary>
        /// Merge new config values in
        /// </summary>
        /// <param name="config"></param>
        public void Merge(SvgVariables config)
        {
            // Variables already present win over those in the incoming config.
            MergeItems(config.Items);
        }

        /// <summary>
        /// Merge in new items
        /// </summary>
        /// <param name="items"></param>
        public void MergeItems(IEnumerable<SvgVariableItem> items)
        {
            foreach (var item in items)
            {
                bool exists = false;

                // An incoming item is kept only if no existing name matches it, ignoring case.
                // Values are not checked. Accepted items join _items at once, so a later repeat of
                // a name in the same input is also skipped.
                foreach (var checkItem in _items)
                {
                    if (checkItem.Variable.Equals(item.Variable, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        exists = true;
                        break;
                    }
                }

                if (exists == false)
                {
                    _items.Add(item);
                }
            }
        }

        /// <summary>
        /// Add a new item to the collection
        /// </summary>
        /// <param name="item"></param>
        public void Add(SvgVariableItem item)
        {
            // ArgumentException here carries "item" as its message.
            if (item == null)
            {
                throw new ArgumentException("item");
            }

            if (string.IsNullOrEmpty(item.Variable) == true)
            {
                throw new InvalidOperationException(Properties.Exceptions.SvgVariableConfig_VariableName);
            }

            // Both name and value must be unique, ignoring case. Values are compared as raw
            // strings, so "#fff" and "#ffffff" can coexist.
            foreach (var checkItem in _items)
            {
                if (checkItem.Variable.Equals(item.Variable, StringComparison.OrdinalIgnoreCase) == true)
                {
                    throw new InvalidOperationException(string.Format(Properties.Exceptions.SvgVariableConfig_VariableAlreadyExists, item.Variable));
                }

                if (checkItem.Value.Equals(item.Value, StringComparison.OrdinalIgnoreCase) == true)
                {
                    throw new InvalidOperationException(string.Format(Properties.Exceptions.SvgVariableConfig_ValueAlreadyExists, item.Value, item.Variable));
                }
            }

            _items.Add(item);
            _isDirty = true;
        }

        /// <summary>
        /// Remove an item from the collection
        /// </summary>
        /// <param name="item"></param>
        public void Remove(SvgVariableItem item)
        {
            if (item == null)
            {
                throw new ArgumentException("item");
            }

            // The flag is set even when the item is absent; only the first equal entry is removed,
            // and a missing item is ignored.
            _isDirty = true;
            int index = this._items.IndexOf(item);

            if (index > -1)
            {
                _items.RemoveAt(index);
            }
        }

        /// <summary>
        /// Remove an item at an index
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index)
        {
            // An out-of-range index throws from the list before the flag is set.
            _items.RemoveAt(index);

            _isDirty = true;
        }

        /// <summary>
        /// Clear the collection
        /// </summary>
        public void Clear()
        {
            _isDirty = true;
            _items.Clear();
        }
        #endregion

        #region Static Methods
        public static SvgVariables Load(string json)
        {
            // Deserializes the whole document, then rejects it if any variable name repeats,
            // ignoring case.
            var data = JsonConvert.DeserializeObject<SvgVariableData>(json);

            string variable = GetDuplicateVariable(data);
            if (string.IsNullOrEmpty(variable) == false)
            {
                var err = string.Format(Properties.Exceptions.SvgVariableConfig_DuplicateVariableInConfig, variable);
                throw new InvalidOperationException(err);
            }

            var config = new SvgVariables();
            // Items skip Add's checks, so repeated values are accepted here.
            config._items.AddRange(data.Items);
            return config;
        }

        /// <summary>
        /// Applies the same duplicate-name check as the JSON overload to data that is already
        /// deserialized.
        /// </summary>
        public static SvgVariables Load(SvgVariableData data)
        {
            string variable = GetDuplicateVariable(data);
            if (string.IsNullOrEmpty(variable) == false)
            {
                var err = string.Format(Properties.Exceptions.SvgVariableConfig_DuplicateVariableInConfig, variable);
                throw new InvalidOperationException(err);
            }

            var config = new SvgVariables();
            config._items.AddRange(data.Items);
            return config;
        }

        /// <summary>
        /// Returns the stored first occurrence of the first repeated name: names "Primary",
        /// "accent", "PRIMARY" yield "Primary". Returns null when all names are unique. Each item
        /// is checked against every earlier one.
        /// </summary>
        static string GetDuplicateVariable(SvgVariableData data)
        {
            List<SvgVariableItem> items = new List<SvgVariableItem>();
            foreach (var item in data.Items)
            {
                var found = items.Where(x => x.Variable.Equals(item.Variable, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (found != null)
                {
                    return found.Variable;
                }
                else
                {
                    items.Add(item);
                }
            }

            return null;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Returns how many items exist
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Get all config items as a read-only items source
        /// </summary>
        public IReadOnlyCollection<SvgVariableItem> Items
        {
            get
            {
                // The wrapper is a view over the current list, so it reflects in-place changes to
                // that list but not a replacement made by the setter.
                if (_isDirty == true)
                {
                    _readOnlyItems = new ReadOnlyCollection<SvgVariableItem>(_items);
                    _isDirty = false;
                }

                return _readOnlyItems;
            }
            set
            {
                // Copies the given items into a new list without Add's uniqueness checks and
                // forces a new wrapper on the next read.
                this._items = new List<SvgVariableItem>(value);
                _isDirty = true;
            }
        }

        /// <summary>
        /// Get a SvgVariableItem at the specified index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public SvgVariableItem this[int index]
        {
            get
            {
                return _items[index];
            }
        }

        /// <summary>
        /// Get the value for a specfied variable
        /// </summary>
        /// <param name="variable"></param>
        /// <returns></returns>
        public string this[string variable]
        {
            get
            {
                // Takes the first item whose name matches, ignoring case; null if none does.
                var found = _items.Where(x => x.Variable.Equals(variable, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (found != null)
                {
                    return found.Value;
                }

                return null;
            }
        }
        #endregion

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Both enumerators walk _items directly, so changing the collection during enumeration
            // makes the list enumerator throw.
            return _items.GetEnumerator();
        }

        IEnumerator<SvgVariableItem> IEnumerable<SvgVariableItem>.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
