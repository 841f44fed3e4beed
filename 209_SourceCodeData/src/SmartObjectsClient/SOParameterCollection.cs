using System;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using Collections = System.Collections;
using System.Data;
using System.Security.Permissions;
using System.Security;
using SourceCode.Data.Common;

namespace SourceCode.Data.SmartObjectsClient
{
    /// <summary>
    /// Represents a collection of parameters for the <see cref="SOCommand"/>.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    public sealed class SOParameterCollection : DbParameterCollection, IList<SOParameter>, IDisposable
    {
        #region Fields

        private bool _disposed = false;
        /// <summary>
        /// Holds parameters in insertion order. Names are not checked for duplicates, so every name
        /// lookup returns the first match.
        /// </summary>
        private List<SOParameter> _parameters = new List<SOParameter>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SOParameterCollection"/> class.
        /// </summary>
        public SOParameterCollection()
        {
        }

        /// <summary>
        /// Releases the resources used by the <see cref="SOParameterCollection"/>.
        /// </summary>
        ~SOParameterCollection()
        {
            // Finalizer path drops the list without disposing any parameter.
            Dispose(false);
        }

        #endregion

        #region DbParameterCollection

        /// <summary>
        /// Gets a value that indicates whether the <see cref="SOParameterCollection"/> has a fixed size.
        /// </summary>
        /// <returns>true if the collection is a fixed size; otherwise false. The default is false.</returns>
        public override bool IsFixedSize
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return false;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the <see cref="SOParameterCollection"/> is read-only.
        /// </summary>
        /// <returns>true if the collection is read-only; otherwise false. The default is false.</returns>
        public override bool IsReadOnly
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return false;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the <see cref="SOParameterCollection"/> is synchronized.
        /// </summary>
        /// <returns>true if the collection is synchronized; otherwise false. The default is false.</returns>
        public override bool IsSynchronized
        {
            get
            {
                // No locking is done, so callers sharing the collection across threads must
                // synchronize access themselves.
                if (_disposed) throw new ObjectDisposedException(ToString());

                return false;
            }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the <see cref="SOParameterCollection"/>.
        /// </summary>
        /// <returns>An object that can be used to synchronize access to the collection.</returns>
        public override object SyncRoot
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return null;
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Releases resources used by the <see cref="SOParameterCollection"/> class.
        /// </summary>
        public void Dispose()
        {
            // Later calls return at once because _disposed is already set.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing && null != _parameters)
            {
                foreach (SOParameter parameter in _parameters)
                {
                    // Only parameters marked non-disposable are disposed here: those created
                    // through the Add overloads and AddWithValue, plus any clone that was added.
                    // The flag is flipped first because SOParameter.Dispose returns early while it
                    // is false. Other added parameters keep their own lifetime.
                    if (!parameter.IsDisposable)
                    {
                        parameter.IsDisposable = true;
                        parameter.Dispose();
                    }
                }

                _parameters.Clear();
            }

            _parameters = null;

            _disposed = true;
        }

        #endregion

        #region IEnumerable

        /// <summary>
        /// Returns an enumerator that iterates through a <see cref="SOParameterCollection"/>.
        /// </summary>
        /// <returns>An IEnumerator for the <see cref="SOParameterCollection"/>.</returns>
        public override IEnumerator GetEnumerator()
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            // Changing the collection while enumerating makes the enumerator throw on its next
            // step.
            return _parameters.GetEnumerator();
        }

        #endregion

        #region DbParameterCollection

        /// <summary>
        /// Adds the specified <see cref="SOParameter"/> object to the <see cref="SOParameterCollection"/>.
        /// </summary>
        /// <param name="item">The <see cref="SOParameter"/> to add to the collection.</param>
        public void Add(SOParameter item)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            Add(item as object);
        }

        /// <summary>
        /// Adds the specified <see cref="SOParameter"/> object to the <see cref="SOParameterCollection"/>.
        /// </summary>
        /// <param name="value">The <see cref="System.Object"/> to add to the collection.</param>
        /// <returns>The index of the <see cref="System.Object"/> object.</returns>
        public override int Add(object value)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());
            // A null value is rejected, while a value that is not an SOParameter is ignored and
            // reported as -1.
            if (null == value) throw new ArgumentNullException("value");

            SOParameter parameter = value as SOParameter;

            if (null != parameter)
            {
                _parameters.Add(parameter);

                // New items always go to the end, so the returned index is the last position.
                return (_parameters.Count - 1);
            }

            return -1;
        }

        /// <summary>
        /// Adds a value to the end of the <see cref="SOParameterCollection"/>.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="SOParameter"/>.</param>
        /// <param name="dataType">One of the <see cref="DbType"/> values.</param>
        /// <returns>The newly added <see cref="SOParameter"/> object.</returns>
        public SOParameter Add(string parameterName, DbType dataType)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            parameterName = SOParameter.ValidateName(parameterName);
            SOParameter parameter = new SOParameter(parameterName, dataType);

            if (null != parameter)
            {
                // The collection owns this parameter. The caller's Dispose on it does nothing, and
                // it is disposed when the collection is disposed.
                parameter.IsDisposable = false;
                Add(parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a value to the end of the <see cref="SOParameterCollection"/>.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="SOParameter"/>.</param>
        /// <param name="dataType">One of the <see cref="DbType"/> values.</param>
        /// <param name="size">The length of the parameter.</param>
        /// <returns>The newly added <see cref="SOParameter"/> object.</returns>
        public SOParameter Add(string parameterName, DbType dataType, int size)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            parameterName = SOParameter.ValidateName(parameterName);
            SOParameter parameter = new SOParameter(parameterName, dataType, size);

            if (null != parameter)
            {
                // Same ownership rule as Add(string, DbType): the collection disposes this
                // parameter.
                parameter.IsDisposable = false;
                Add(parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a value to the end of the <see cref="SOParameterCollection"/>.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="SOParameter"/>.</param>
        /// <param name="dataType">One of the <see cref="DbType"/> values.</param>
        /// <param name="size">The length of the parameter.</param>
        /// <param name="sourceColumn">The name of the source column.</param>
        /// <returns>The newly added <see cref="SOParameter"/> object.</returns>
        public SOParameter Add(string parameterName, DbType dataType, int size, string sourceColumn)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            parameterName = SOParameter.ValidateName(parameterName);
            SOParameter parameter = new SOParameter(parameterName, dataType, size, sourceColumn);

            if (null != parameter)
            {
                // Same ownership rule as Add(string, DbType): the collection disposes this
                // parameter.
                parameter.IsDisposable = false;
                Add(parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds the specified <see cref="SOParameter"/> objects to the <see cref="SOParameterCollection"/>.
        /// </summary>
        /// <param name="values">An array of <see cref="SOParameter"/> values the will be added to the collection.</param>
        public void AddRange(SOParameter[] values)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());
            if (null == values) throw new ArgumentNullException("values");

            if (0 == values.Length) return;

            // Items are added one at a time, so a null element throws after the earlier ones were
            // already added.
            foreach (SOParameter parameter in values)
            {
                this.Add(parameter);
            }
        }

        /// <summary>
        /// Adds the specified <see cref="SOParameter"/> objects to the <see cref="SOParameterCollection"/>.
        /// </summary>
        /// <param name="values">An array of <see cref="System.Object"/> values the will be added to the collection.</param>
        public override void AddRange(Array values)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());
            if (null == values) throw new ArgumentNullException("values");

            if (0 == values.Length) return;

            // Elements that are not SOParameter are skipped silently because Add(object) returns
            // -1 for them. A null element throws after the earlier ones were already added.
            foreach (object parameter in values)
            {
                this.Add(parameter);
            }
        }

        /// <summary>
        /// Adds a value to the end of the <see cref="SOParameterCollection"/>.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="SOParameter"/>.</param>
        /// <param name="value">The value to be added.</param>
        /// <remarks>This function is similar to UpdateWithValue, except that it ignores the current DbType that is set on the parameter. Instead, it uses the runtime type passed in as "value" to look up a type.</remarks>
        public SOParameter AddWithValue(string parameterName, object value)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            parameterName = SOParameter.ValidateName(parameterName);
            // The type is inferred from the runtime type of value, and a null value throws
            // ArgumentNullException.
            SOParameter parameter = new SOParameter(parameterName, value);

            if (null != parameter)
            {
                // Same ownership rule as Add(string, DbType): the collection disposes this
                // parameter.
                parameter.IsDisposable = false;
                Add(parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Removes all of the <see cref="SOParameter"/> object from the <see cref="SOParameterCollection"/>.
        /// </summary>
        public override void Clear()
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            // Removed parameters are not disposed, including those the collection created.
            _parameters.Clear();
        }

        /// <summary>
        /// Gets a value that indicates whether a <see cref="SOParameter"/> with the specified name exists in the collection.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="SOParameter"/>.</param>
        /// <returns><b>true</b> if the collection contains the parameter; otherwise, <b>false</b>.</returns>
        public override bool Contains(string parameterName)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            // Name lookups normalize the "@" prefix and ignore case under the current culture, so
            // "id" finds "@Id".
            parameterName = SOParameter.ValidateName(parameterName);

            foreach (SOParameter parameter in _parameters)
            {
                if (parameter.ParameterName.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase)) return true;
            }

            return false;
        }

        /// <summary>
        /// Gets a value that indicates whether a <see cref="SOParameter"/> with the specified value exists in the collection.
        /// </summary>
        /// <param name="value">The <see cref="System.Object"/> that refers to a object.</param>
        /// <returns><b>true</b> if the value exists in the collection; otherwise, <b>false</b>.</returns>
        public override bool Contains(object value)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            foreach (SOParameter parameter in _parameters)
            {
                // Matches either the parameter itself or a parameter whose Value equals the given
                // value, so two separately boxed value types, such as two boxed 5s, match.
                if (ReferenceEquals(parameter, value) || Equals(parameter.Value, value)) return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="SOParameter"/> is in this <see cref="SOParameterCollection"/>.
        /// </summary>
        /// <param name="item">The <see cref="SOParameter"/> to locate in this <see cref="SOParameterCollection"/>.</param>
        /// <returns>
        /// true if value is found in the <see cref="SOParameterCollection"/>; otherwise, false.
        /// </returns>
        public bool Contains(SOParameter item)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            // Found by instance: IndexOf goes through List.IndexOf, so only the same object is
            // reported as contained.
            return (-1 == IndexOf(item)) ? false : true;
        }

        /// <summary>
        /// Copies all of the items in the <see cref="SOParameterCollection"/> to a compatible single-dimensional array, starting at a particular index for the array.
        /// </summary>
        /// <param name="array">A single-dimensional array that is to be the destination of the elements copied from the <see cref="SOParameterCollection"/>.</param>
        /// <param name="arrayIndex">An <see cref="Int32"/> value that represents the zero-based index in the array at which copying begins.</param>
        public void CopyTo(SOParameter[] array, int arrayIndex)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            CopyTo((Array)array, arrayIndex);
        }

        /// <summary>
        /// Copies all of the items in the <see cref="SOParameterCollection"/> to an array, starting at the specified index of the array.
        /// </summary>
        /// <param name="array">A single-dimensional array that is to be the destination of the elements copied from the <see cref="SOParameterCollection"/>.</param>
        /// <param name="index">One <see cref="System.Int32" /> value that represents the zero-based index in the array at which copying begins.</param>
        public override void CopyTo(Array array, int index)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            if (null == array) throw new ArgumentNullException("array");

            for (int i = 0; i < _parameters.Count; i++)
            {
                // The target must have room for index + Count elements and accept SOParameter.
                // Otherwise SetValue throws part-way, leaving the earlier elements copied.
                array.SetValue(_parameters[i], index + i);
            }
        }

        /// <summary>
        /// Gets the number of <see cref="SOParameter"/> objects in the <see cref="SOParameterCollection"/>.
        /// </summary>
        /// <value>The number of <see cref="SOParameter"/> objects in the collection.</value>
        public override int Count
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return _parameters.Count;
            }
        }

        /// <summary>
        /// Returns the <see cref="SOParameter"/> object at the specified index in the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the parameter.</param>
        /// <returns>The <see cref="SOParameter"/> from the collection at the specified index.</returns>
        public new SOParameter this[int index]
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return (SOParameter) GetParameter(index);
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                SetParameter(index, value);
            }
        }

        /// <summary>
        /// Retrives the specified <see cref="SOParameter"/> object.
        /// </summary>
        /// <param name="parameterName">The name of the parameter in the collection.</param>
        /// <returns>the <see cref="SOParameter"/> object with the specified name.</returns>
        public new SOParameter this[string parameterName]
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                // Returns null when no parameter has that name, while the setter throws for an
                // unknown name.
                return (SOParameter) GetParameter(parameterName);
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                SetParameter(parameterName, value);
            }
        }

        /// <summary>
        /// Gets an array of values that contain all the <see cref="SOParameter"/> elements.
        /// </summary>
        /// <returns>An array of <see cref="SOParameter"/> values.</returns>
        public SOParameter[] ToArray()
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            // Returns a new array on each call, but the parameters in it are the same objects the
            // collection holds.
            return _parameters.ToArray();
        }

        /// <summary>
        /// Gets the location of the specified <see cref="SOParameter"/> within the <see cref="SOParameterCollection"/>.
        /// </summary>
        /// <param name="item">The <see cref="SOParameter"/> to locate in the <see cref="SOParameterCollection"/>.</param>
        /// <returns>The index of the <see cref="SOParameter"/> within the <see cref="SOParameterCollection"/>, or -1 if it is not found in the collection.</returns>
        public int IndexOf(SOParameter item)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            return IndexOf(item as object);
        }

        /// <summary>
        /// Gets the location of the specified <see cref="System.Object"/> within the <see cref="SOParameterCollection"/>.
        /// </summary>
        /// <param name="value">The <see cref="System.Object"/> to locate in the <see cref="SOParameterCollection"/>.</param>
        /// <returns>The index of the <see cref="System.Object"/> within the <see cref="SOParameterCollection"/>, or -1 if it is not found in the collection.</returns>
        public override int IndexOf(object value)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            return _parameters.IndexOf(value as SOParameter);
        }

        /// <summary>
        /// Gets the location of the specified <see cref="SOParameter"/> with the specified name.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="SOParameter"/> to find.</param>
        /// <returns>The zero-based location of the <see cref="SOParameter"/> in the collection.</returns>
        public override int IndexOf(string parameterName)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            parameterName = SOParameter.ValidateName(parameterName);
            int index = -1;

            foreach (SOParameter parameter in _parameters)
            {
                // Incremented before the test so that the first parameter is index 0.
                index++;

                if (parameter.ParameterName.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase)) return index;
            }

            return -1;
        }

        /// <summary>
        /// Inserts the specified <see cref="SOParameter"/> Object in the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="item">The <see cref="SOParameter"/> Object to insert.</param>
        public void Insert(int index, SOParameter item)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            Insert(index, item as object);
        }

        /// <summary>
        /// Inserts the specified <see cref="SOParameter"/> object into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="value">The <see cref="System.Object"/> to insert.</param>
        public override void Insert(int index, object value)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            _parameters.Insert(index, value as SOParameter);
        }

        /// <summary>
        /// Removes the specified <see cref="SOParameter"/> object from the collection.
        /// </summary>
        /// <param name="item">The <see cref="SOParameter"/> object to remove.</param>
        /// <returns>true upon sucessfull removal otherwise; false.</returns>
        public bool Remove(SOParameter item)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            // Removes only the first occurrence, and returns false when the instance is not
            // present.
            if (Contains(item))
            {
                Remove(item as object);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the specified <see cref="SOParameter"/> object from the collection.
        /// </summary>
        /// <param name="value">The <see cref="SOParameter"/> object to remove.</param>
        public override void Remove(object value)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            _parameters.Remove(value as SOParameter);
        }

        /// <summary>
        /// Removes the <see cref="SOParameter"/> object at the specified from the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the parameter to remove.</param>
        public override void RemoveAt(int index)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            // An out-of-range index throws ArgumentOutOfRangeException from the list.
            _parameters.RemoveAt(index);
        }

        /// <summary>
        /// Removes the <see cref="SOParameter"/> object with the specified name from the collection.
        /// </summary>
        /// <param name="parameterName">The name of the <see cref="SOParameter"/> object to remove.</param>
        public override void RemoveAt(string parameterName)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            parameterName = SOParameter.ValidateName(parameterName);
            int index = -1;

            foreach (SOParameter parameter in _parameters)
            {
                index++;

                if (parameter.ParameterName.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Returning right after the removal matters, because continuing the foreach
                    // over the changed list would throw InvalidOperationException. An unknown name
                    // removes nothing and does not throw.
                    RemoveAt(index);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the <see cref="SOParameter"/> object with the specified name.
        /// </summary>
        /// <param name="parameterName">The name of the parameter in the collection.</param>
        /// <returns>The <see cref="SOParameter"/> with the specified name, or null if it is not found.</returns>
        protected override DbParameter GetParameter(string parameterName)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            parameterName = SOParameter.ValidateName(parameterName);

            foreach (SOParameter parameter in _parameters)
            {
                if (parameter.ParameterName.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase)) return parameter;
            }

            return null;
        }

        /// <summary>
        /// Returns the <see cref="SOParameter"/> object at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the parameter.</param>
        /// <returns>The <see cref="SOParameter"/> at the specified index.</returns>
        protected override DbParameter GetParameter(int index)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            return _parameters[index];
        }

        /// <summary>
        /// Sets the <see cref="SOParameter"/> object with the specified name to a new value.
        /// </summary>
        /// <param name="parameterName">The name of the parameter in the collection.</param>
        /// <param name="value">The new parameter.</param>
        protected override void SetParameter(string parameterName, DbParameter value)
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            int index = IndexOf(parameterName);
            // An unknown name throws instead of adding a new parameter.
            if (0 > index) throw new ArgumentException(Properties.Resources.ADP_E_ParamUnknown, "parameterName");

            SetParameter(index, value);
        }

        /// <summary>
        /// Sets the <see cref="SOParameter"/> object at the specified index to a new value.
        /// </summary>
        /// <param name="index">The zero-based index of the parameter to SoParameter.</param>
        /// <param name="value">The new value.</param>
        protected override void SetParameter(int index, DbParameter value)
        {
            // Replaces the entry in place and does not dispose the old parameter. Only SOParameter
            // values are accepted, and an out-of-range index throws from the list.
            if (null == value) throw new ArgumentNullException("value");

            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if ((object)value is SOParameter)
            // ReSharper restore ConditionIsAlwaysTrueOrFalse
            {
                _parameters[index] = (SOParameter) value;
                return;
            }

            throw new ArgumentException(Properties.Resources.ADP_E_ParamType, "value");
        }

        #endregion

        #region IEnumerable

        IEnumerator<SOParameter> IEnumerable<SOParameter>.GetEnumerator()
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            return _parameters.GetEnumerator();
        }

        #endregion
    }
}
