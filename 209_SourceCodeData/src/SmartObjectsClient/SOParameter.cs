using System;
using System.Data.Common;
using System.ComponentModel;
using ComponentModel = System.ComponentModel;
using System.Data;
using System.Security.Permissions;
using System.Security;
using SourceCode.Data.Common;
using SourceCode.Data.Design.Parameters;

namespace SourceCode.Data.SmartObjectsClient
{
    /// <summary>
    /// Parameter for the SODataAdapter.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    [TypeConverter(typeof(SOParameterConverter))]
    public sealed class SOParameter : DbParameter, IDbDataParameter, ICloneable, IDisposable
    {
        #region Fields

        private bool _disposed = false;
        /// <summary>
        /// While false, the public Dispose returns at once. SOParameterCollection sets it back to
        /// true when it disposes its own parameters.
        /// </summary>
        private bool _disposable = true;
        private bool _isNullable = true;
        private bool _sourceColumnNullMapping = false;
        /// <summary>
        /// -1 in _dbType and _soType means no type has been chosen yet. The DbType and SODbType
        /// getters then report String and Text, and the Value setter may infer a type. Every
        /// constructor and setter updates both fields together.
        /// </summary>
        private int _dbType = -1;
        private int _size = 0;
        private int _soType = -1;
        private ParameterDirection _direction = ParameterDirection.Input;
        private string _name = null;
        private string _sourceColumn = null;
        private object _value = null;
        private DataRowVersion _version = DataRowVersion.Current;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SOParameter"/> class.
        /// </summary>
        public SOParameter()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SOParameter"/> class.
        /// </summary>
        /// <param name="name">The name of the parameter to map.</param>
        /// <param name="dataType">One of the <see cref="DbType"/> values.</param>
        public SOParameter(string name, DbType dataType)
            : this()
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

            _name = ValidateName(name);
            _dbType = (int)dataType;
            _soType = (int)SOUtils.DbTypeToSOType(dataType);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SOParameter"/> class.
        /// </summary>
        /// <param name="name">The name of the parameter to map.</param>
        /// <param name="value">An <see cref="Object"/> that is the value of the <see cref="SOParameter"/>.</param>
        public SOParameter(string name, object value)
            : this()
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (null == value) throw new ArgumentNullException("value");

            _name = ValidateName(name);
            // _direction is still Input here, so a value whose type code is Object maps to
            // DbType.Object.
            _dbType = InferDbType(value);
            _soType = (int)SOUtils.DbTypeToSOType((DbType)_dbType);
            _value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SOParameter"/> class.
        /// </summary>
        /// <param name="name">The name of the parameter to map.</param>
        /// <param name="dataType">One of the <see cref="DbType"/> values.</param>
        /// <param name="size">The length of the parameter.</param>
        public SOParameter(string name, DbType dataType, int size)
            : this()
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

            _name = ValidateName(name);
            _dbType = (int)dataType;
            _soType = (int)SOUtils.DbTypeToSOType(dataType);
            _size = size;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SOParameter"/> class.
        /// </summary>
        /// <param name="name">The name of the parameter to map.</param>
        /// <param name="dataType">One of the <see cref="DbType"/> values.</param>
        /// <param name="size">The length of the parameter.</param>
        /// <param name="srcColumn">The name of the source column.</param>
        public SOParameter(string name, DbType dataType, int size, string srcColumn)
            : this()
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (string.IsNullOrEmpty(srcColumn)) throw new ArgumentNullException("srcColumn");

            _name = ValidateName(name);
            _dbType = (int)dataType;
            _soType = (int)SOUtils.DbTypeToSOType(dataType);
            _size = size;
            _sourceColumn = srcColumn;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SOParameter"/> class.
        /// </summary>
        /// <param name="name">The name of the parameter to map.</param>
        /// <param name="dbType">One of the <see cref="DbType"/> values.</param>
        /// <param name="size">The length of the parameter.</param>
        /// <param name="direction">One of the <see cref="ParameterDirection"/> values.</param>
        /// <param name="isNullable"><b>true</b> if the value of the field can be null, otherwise <b>false</b>.</param>
        /// <param name="srcColumn">The name of the source column.</param>
        /// <param name="srcVersion">One of the <see cref="DataRowVersion"/> values.</param>
        /// <param name="value">An <see cref="Object"/> that is the value of the <see cref="SOParameter"/>.</param>
        public SOParameter(string name, DbType dbType, int size, ParameterDirection direction, bool isNullable, string srcColumn, DataRowVersion srcVersion, object value)
            : this()
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (string.IsNullOrEmpty(srcColumn)) throw new ArgumentNullException("srcColumn");

            _name = ValidateName(name);
            _dbType = (int)dbType;
            _soType = (int)SOUtils.DbTypeToSOType(dbType);
            _size = size;
            _direction = direction;
            _isNullable = isNullable;
            _sourceColumn = srcColumn;
            _version = srcVersion;
            _value = value;
        }

        /// <summary>
        /// Copy used by Clone. The copy shares the same Value object, so disposing one side's value
        /// affects the other. The copy starts undisposed and not disposable, so its own Dispose
        /// does nothing unless IsDisposable is set back to true.
        /// </summary>
        internal SOParameter(SOParameter source)
            : this()
        {
            _disposable = false;
            _dbType = source._dbType;
            _direction = source._direction;
            _isNullable = source._isNullable;
            _name = source._name;
            _size = source._size;
            _soType = source._soType;
            _sourceColumn = source._sourceColumn;
            _sourceColumnNullMapping = source._sourceColumnNullMapping;
            _value = source._value;
            _version = source._version;
        }

        /// <summary>
        /// Releases the resources used by the <see cref="SOParameter"/>.
        /// </summary>
        ~SOParameter()
        {
            // Finalizer path only clears references and never disposes Value, since that object
            // may already have been finalized.
            Dispose(false);
        }

        #endregion

        #region Properties

        [CLSCompliant(false)]
        [RefreshProperties(RefreshProperties.All)]
        [DbProviderSpecificTypeProperty(true)]
        public SODbType SODbType
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                // An unset type reports Text without changing the stored -1, so a later Value
                // assignment can still infer a type.
                if (_soType == -1) return SODbType.Text;

                return (SODbType)_soType;
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                _soType = (int)value;
                // DbType is derived using the current Direction, so set Direction before SODbType
                // when the mapping depends on it. A later Direction change does not recompute
                // DbType.
                _dbType = (int)SOUtils.SOTypeToDbType((SODbType)_soType, Direction);
            }
        }

        internal bool IsBoolean
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return (_soType == (int)SODbType.YesNo) ? true : false;
            }
        }

        internal bool IsDecimal
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return (_soType == (int)SODbType.Decimal) ? true : false;
            }
        }

        internal bool IsDisposable
        {
            set { _disposable = value; }
            get { return _disposable; }
        }

        internal bool IsNull
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                if (null == _value || DBNull.Value == _value) return true;
                return false;
            }
        }

        internal bool IsNumeric
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                // An unset type (-1) matches no case and counts as not numeric.
                switch ((SODbType)_soType)
                {
                    case SODbType.Number:
                    case SODbType.Decimal:
                    case SODbType.Autonumber:
                        return true;
                }

                return false;
            }
        }

        internal bool IsImage
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return (_soType == (int)SODbType.Image) ? true : false;
            }
        }

        internal bool IsFile
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return (_soType == (int)SODbType.File) ? true : false;
            }
        }

        internal bool IsHyperlink
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return (_soType == (int)SODbType.HyperLink) ? true : false;
            }
        }

        internal bool IsString
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                // Only these three server types count as strings here; every other type, including
                // an unset one, does not.
                switch ((SODbType)_soType)
                {
                    case SODbType.Text:
                    case SODbType.Memo:
                    case SODbType.MultiValue:
                        return true;
                }

                return false;
            }
        }

        internal bool IsSONull
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                // For non-string types an empty string counts as a server null, e.g. "" for a
                // Number parameter. For the string types "" is kept as a value, and only null or
                // DBNull count.
                if (!IsString && string.IsNullOrEmpty((null != _value) ? _value.ToString() : null)) return true;
                return IsNull;
            }
        }

        #endregion

        #region Methods

        internal static string ValidateName(string parameterName)
        {
            if (string.IsNullOrEmpty(parameterName)) throw new ArgumentNullException("parameterName");

            if (!parameterName.StartsWith("@"))
                return "@" + parameterName;

            return parameterName;
        }

        /// <summary>
        /// Maps the runtime type of value to a DbType as an int, with -1 meaning no type (null or
        /// DBNull). Char is sent as SByte. Types whose type code is Object become Object for input
        /// parameters and Binary for any other direction.
        /// </summary>
        private int InferDbType(object value)
        {
            if (null == value) return -1;

            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Empty:
                case TypeCode.DBNull:
                    return -1;

                case TypeCode.String:
                    return (int)DbType.String;

                case TypeCode.Object:
                    return (_direction == ParameterDirection.Input) ? (int)DbType.Object : (int)DbType.Binary;

                case TypeCode.Boolean:
                    return (int)DbType.Boolean;

                case TypeCode.Char:
                case TypeCode.SByte:
                    return (int)DbType.SByte;

                case TypeCode.Byte:
                    return (int)DbType.Byte;

                case TypeCode.Int16:
                    return (int)DbType.Int16;

                case TypeCode.UInt16:
                    return (int)DbType.UInt16;

                case TypeCode.Int32:
                    return (int)DbType.Int32;

                case TypeCode.UInt32:
                    return (int)DbType.UInt32;

                case TypeCode.Int64:
                    return (int)DbType.Int64;

                case TypeCode.UInt64:
                    return (int)DbType.UInt64;

                case TypeCode.Single:
                    return (int)DbType.Single;

                case TypeCode.Double:
                    return (int)DbType.Double;

                case TypeCode.Decimal:
                    return (int)DbType.Decimal;

                case TypeCode.DateTime:
                    return (int)DbType.DateTime;
            }

            if (value is Guid)
                return (int)DbType.Guid;

            throw new NotSupportedException();
        }

        #endregion

        #region DbParameter

        /// <summary>
        /// Gets or sets the parameter name, defaults to an empty string.
        /// </summary>
        /// <returns>The parameter name. The default is an empty string.</returns>
        [DefaultValue("")]
        public override string ParameterName
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return _name;
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(ToString());
                if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");

                _name = ValidateName(value);
            }
        }

        /// <summary>
        /// Indicates whether the parameter accepts null values.
        /// </summary>
        /// <returns>true if null values are accepted; otherwise false. The default is true.</returns>
        [DefaultValue(true)]
        public override bool IsNullable
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return _isNullable;
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                _isNullable = value;
            }
        }

        /// <summary>
        /// Gets or sets the ADO.NET data type of the parameter.
        /// </summary>
        /// <returns>One of the <see cref="DbType"/> values.</returns>
        [DefaultValue(DbType.String)]
        public override DbType DbType
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return (-1 == _dbType) ? DbType.String : (DbType)_dbType;
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                _dbType = (int)value;
                _soType = (int)SOUtils.DbTypeToSOType((DbType)_dbType);
            }
        }

        /// <summary>
        /// Gets or sets an <see cref="System.Int32"/> value that represent the maximum size in bytes.
        /// </summary>
        /// <returns>The maximum size, in bytes, of the parameter or 0 if no maximum is set.</returns>
        [DefaultValue(0)]
        public override int Size
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                // An explicit positive size always wins.
                if (0 < _size)
                    return _size;

                // A null or DBNull value reports 0 and clears any previously derived size.
                if (null == _value || DBNull.Value == _value)
                {
                    _size = 0;
                    return _size;
                }

                // Otherwise the maximum length for the server type is derived and stored in _size.
                // Because _size is then positive, it stays fixed after later type changes until
                // Size is set again.
                _size = SOUtils.GetPropertyMaxLength((SODbType)_soType);
                return _size;
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                _size = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the source column that is mapped to the <see cref="DataSet"/> and used for loading or returning the value.
        /// </summary>
        /// <returns>The name of the source column that is mapped to the <see cref="DataSet"/>. The default is an empty string.</returns>
        [DefaultValue("")]
        public override string SourceColumn
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return _sourceColumn;
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                _sourceColumn = value;
            }
        }

        /// <summary>
        /// Sets or gets a value which indicates whether the source column is nullable. This allows <see cref="SOCommandBuilder"/> to correctly generate Update statements for nullable columns.
        /// </summary>
        /// <returns>true if the source column is nullable; false if it is not.</returns>
        [DefaultValue(false)]
        public override bool SourceColumnNullMapping
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return _sourceColumnNullMapping;
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                _sourceColumnNullMapping = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataRowVersion"/> to use when loading <see cref="SOParameter.Value"/>.
        /// </summary>
        /// <returns>One of the <see cref="DataRowVersion"/> values. The default is Current.</returns>
        [DefaultValue(DataRowVersion.Current)]
        public override DataRowVersion SourceVersion
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return _version;
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                _version = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the parameter.
        /// </summary>
        /// <returns>An <see cref="System.Object"/> that is the value of the parameter. The default value is null.</returns>
        [DefaultValue((string)null)]
        [TypeConverterAttribute(typeof(StringConverter))]
        [RefreshPropertiesAttribute(RefreshProperties.All)]
        public override object Value
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return _value;
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                _value = value;

                // A type is inferred only while none is set, so assigning a value never overrides
                // an explicit DbType or SODbType. Going through the DbType property keeps _soType
                // in step.
                if (-1 == this._dbType)
                {
                    int index = InferDbType(value);

                    // Null or DBNull yield -1, which leaves the type unset.
                    if (0 <= index)
                        this.DbType = (DbType)index;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that describes if the parameter is input-only, output-only, bidirectional, or a stored procedure return value parameter.
        /// </summary>
        /// <returns>One of the <see cref="ParameterDirection"/> values.</returns>
        [DefaultValue(ParameterDirection.Input)]
        public override ParameterDirection Direction
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                return _direction;
            }
            set
            {
                if (_disposed) throw new ObjectDisposedException(ToString());

                _direction = value;
            }
        }

        /// <summary>
        /// Resets the DbType property to its original setting.
        /// </summary>
        public override void ResetDbType()
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            // Returns both types to the unset state, so DbType reads String again and the next
            // Value assignment infers a new type.
            _dbType = -1;
            _soType = -1;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Releases resources used by the <see cref="SOParameter"/> class.
        /// </summary>
        public void Dispose()
        {
            // Parameters created by the collection's Add overloads, by AddWithValue or by Clone
            // are not disposable here. For collection-created ones, the owning collection disposes
            // them instead.
            if (!_disposable) return;

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                // The parameter owns its value: an IDisposable value is disposed with it, and a
                // clone shares that same value.
                if ((null != _value) && (_value is IDisposable)) ((IDisposable)_value).Dispose();
            }

            _name = null;
            _sourceColumn = null;
            _value = null;

            // From here on, every property and Clone throws ObjectDisposedException, except
            // IsDisposable.
            _disposed = true;
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Creates a clone of this <see cref="SOParameter"/> object.
        /// </summary>
        /// <returns>a clone of this instance.</returns>
        public object Clone()
        {
            if (_disposed) throw new ObjectDisposedException(ToString());

            return new SOParameter(this);
        }

        #endregion
    }
}
