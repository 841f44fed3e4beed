/*
 * Keeps a string-keyed bag of string properties and tells registered subscribers of every add,
 * change and removal made through the indexer. Each write goes to the dictionary first and its
 * notification follows. Each notification reaches every subscriber under a lock on the subscriber
 * list, even when earlier subscribers throw. Serialization stores one entry per key, and the
 * protected constructor rebuilds the dictionary from those entries. Union copies another bag
 * through the indexer, so it raises the same notifications.
 */
using SourceCode.ComponentModel.Design;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace SourceCode.ComponentModel
{
    [Serializable]
    public class ModelProperties : SourceCode.ComponentModel.IModelProperties, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>>, System.Collections.IEnumerable, System.Runtime.Serialization.ISerializable
    {
        private Dictionary<string, string> _items;
        /// <summary>
        /// Guarded by locking the list itself in subscribe, unsubscribe and every notify method.
        /// </summary>
        private readonly List<SourceCode.ComponentModel.Design.IModelPropertyChangeEvents> _subsribers;

        public ModelProperties()
        {
            _items = new Dictionary<string, string>();
            _subsribers = new List<Design.IModelPropertyChangeEvents>(0);
        }

        /// <summary>
        /// Every serialized entry becomes a property, with its value cast to string; a repeated
        /// name would make Dictionary.Add throw.
        /// </summary>
        protected ModelProperties(SerializationInfo info, StreamingContext context) : this()
        {
            SerializationInfoEnumerator e = info.GetEnumerator();

            while (e.MoveNext())
            {
                SerializationEntry entry = e.Current;
                _items.Add(entry.Name, (string)entry.Value);
            }
        }

        /// <summary>
        /// Adding the same subscriber twice has no effect, so it is notified once per change.
        /// </summary>
        public void Subscribe(IModelPropertyChangeEvents subscriber) 
        {
            lock (_subsribers)
            {
                if (!_subsribers.Contains(subscriber))
                {
                    _subsribers.Add(subscriber);
                }
            }
        }

        public void Unsubscribe(IModelPropertyChangeEvents subscriber)
        {
            lock (_subsribers)
            {
                if (_subsribers.Contains(subscriber))
                {
                    _subsribers.Remove(subscriber);
                }
            }
        }

        /// <summary>
        /// Failures are collected instead of stopping the loop: the first exception is kept and
        /// later ones are dropped. After every subscriber has run, that exception is rethrown
        /// wrapped in TargetInvocationException. The property is already stored by then, so it
        /// stays added even when this throws.
        /// </summary>
        private void OnAddModelProperty(string key, string value)
        {
            Exception exceptionThrown = null;

            lock (_subsribers)
            {
                for (int i = 0; i < _subsribers.Count; i++)
                {
                    try
                    {
                        this._subsribers[i].ModelPropertyAdded(key, value);
                    }
                    catch (Exception ex)
                    {
                        if (exceptionThrown == null)
                        {
                            exceptionThrown = ex;
                        }
                    }
                }
            }

            if (exceptionThrown != null)
            {
                throw new TargetInvocationException(exceptionThrown.Message, exceptionThrown);
            }
        }
        
        private void OnRemoveModelProperty(string key)
        {
            Exception exception = null;

            lock (_subsribers)
            {
                for (int i = 0; i < this._subsribers.Count; i++)
                {
                    try
                    {
                        this._subsribers[i].ModelPropertyRemoved(key);
                    }
                    catch (Exception caughtException)
                    {
                        if (exception == null)
                        {
                            exception = caughtException;
                        }
                    }
                }
            }

            if (exception != null)
            {
                throw new TargetInvocationException(exception.Message, exception);
            }
        }

        public string this[string propertyName]
        {
            get
            {
                // A missing key yields null instead of throwing.
                var val = null as string;
                this.TryGetvalue(propertyName, out val);
                return val;
            }
            set
            {
                // Null means delete. On an existing key, null removes it and raises a removal,
                // while a non-null value replaces it and raises a set. On a new key, null does
                // nothing and a value adds it. Example: p["a"]="1" adds, p["a"]="2" sets,
                // p["a"]=null removes and p["b"]=null is ignored.
                if (this._items.ContainsKey(propertyName))
                {
                    if (value == null)
                    {
                        this._items.Remove(propertyName);
                        OnRemoveModelProperty(propertyName);
                    }
                    else
                    {
                        this._items[propertyName] = value;
                        OnSetModelProperty(propertyName, value);
                    }
                    return;
                }

                if (value != null)
                {
                    this._items.Add(propertyName, value);
                    OnAddModelProperty(propertyName, value);
                }
            }
        }

        /// <summary>
        /// On a miss the out value is explicitly null and the result is false.
        /// </summary>
        public bool TryGetvalue(string propertyName, out string value)
        {
            if (this._items.ContainsKey(propertyName))
            {
                value = this._items[propertyName];
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Same collect-then-rethrow pattern as OnAddModelProperty, run after the new value has
        /// replaced the old one.
        /// </summary>
        private void OnSetModelProperty(string key, string value)
        {
            Exception exception = null;

            lock (_subsribers)
            {
                for (int i = 0; i < this._subsribers.Count; i++)
                {
                    try
                    {
                        this._subsribers[i].ModelPropertySet(key, value);
                    }
                    catch (Exception caughtException)
                    {
                        if (exception == null)
                        {
                            exception = caughtException;
                        }
                    }
                }
            }

            if (exception != null)
            {
                throw new TargetInvocationException(exception.Message, exception);
            }
        }

        #region IEnumerable<KeyValuePair<String,String>> Members
        /// <summary>
        /// Hands out the dictionary's own enumerator, so adding or removing a property during
        /// enumeration makes it throw InvalidOperationException.
        /// </summary>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }
        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
        #endregion

        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            
            foreach (var item in _items)
            {
                info.AddValue(item.Key, item.Value);
            }
        }
        #endregion

        /// <summary>
        /// The source is copied to a list first, then each pair goes through the indexer. A null
        /// value removes the key here, and a subscriber exception stops the union with only the
        /// earlier pairs applied.
        /// </summary>
        public void Union(IModelProperties modelProperties)
        {
            foreach(var prop in modelProperties.ToList())
                this[prop.Key] = prop.Value;
        }
    }
}
