namespace SourceCode.Data
{
    using System;
    using System.Data;
    using SourceCode.Data.Properties;

    /// <summary>
    /// Represents a .NET Framework value that can enter into a database as input or output.
    /// </summary>
    /// <typeparam name="T">The .NET Framework <see langword="Type"/> of the value.</typeparam>
    public sealed class DbRefValue<T> : IDbDataParameterSetup
    {
        private readonly ParameterDirection _direction;
        private IDbDataParameter _parameter;
        private object _value;
        private IDataAccessProvider _provider;
        private ReliableDbType _reliableType;

        IDataAccessProvider IDbDataParameterSetup.DataAccessProvider
        {
            set { _provider = value; }
        }

        /// <summary>
        /// Retrieves the result value of the parameter.
        /// </summary>
        /// <returns>The result value of the parameter.</returns>
        public T Result
        {
            get
            {
                // Before setup, or when no provider has been set, returns the stored value cast
                // straight to T, with no conversion from a database value.
                if (_parameter == null || _provider == null) return (T)_value;

                return _provider.CoerceFromDbValue<T>(_parameter.Value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DbRefValue{T}"/> class with a parameter direction.
        /// </summary>
        /// <param name="direction">The direction of the parameter.</param>
        public DbRefValue(ParameterDirection direction)
            : this(direction, default(T))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DbRefValue{T}"/> class with a parameter direction and an initial value.
        /// </summary>
        /// <param name="direction">The direction of the parameter.</param>
        /// <param name="value">The initial value of the parameter.</param>
        public DbRefValue(ParameterDirection direction, T value)
        {
            _direction = direction;
            _value = value;
            _parameter = null;
        }

        /// <summary>
        /// Configures a connector command parameter for this value.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="parameter"/> is <see langword="null"/>.</exception>
        public void SetupParameter(IDbDataParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            _parameter = parameter;
            _parameter.Direction = _direction;
            _parameter.Value = _value;

            // _reliableType is set only by GetParameterType, so that must run before this for the
            // size rule to apply. Size -1 marks an unbounded (max) binary or string value.
            switch (_reliableType)
            {
                case ReliableDbType.Binary:
                case ReliableDbType.String:
                    _parameter.Size = -1;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Calculates the database type of this value.
        /// </summary>
        /// <exception cref="InvalidOperationException">No data access provider has been assigned.</exception>
        public void GetParameterType(out ReliableDbType type, out string subType)
        {
            if (_provider == null)
            {
                throw new InvalidOperationException(Resources.IDbDataParameterSetup_NeedsProvider);
            }

            // The stored value is swapped for its database form, so Result read before setup gives
            // the converted value and not the original.
            _value = _provider.CoerceToDbValue(_value, typeof(T), out type, out subType);

            _reliableType = type;
        }
    }
}
