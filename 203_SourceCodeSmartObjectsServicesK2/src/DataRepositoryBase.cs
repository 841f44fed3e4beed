namespace SourceCode.SmartObjects.Services.K2Management
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Security.Principal;

    using SourceCode.Data;

    /// <summary>
    /// Base class for RDBMS based repositories/Data access objects.
    /// </summary>
    public class DataRepositoryBase
    {
        /// <summary>
        /// This is the name of a connection string, not the string itself. DacSettings resolves it.
        /// </summary>
        internal string _connectionStringName;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataRepositoryBase" /> class.
        /// </summary>
        /// <param name="connectionStringName">Name of the connection string.</param>
        public DataRepositoryBase(string connectionStringName)
        {
            _connectionStringName = connectionStringName;
        }

        /// <summary>
        /// Creates the dac settings.
        /// </summary>
        internal DacSettings CreateDacSettings()
        {
            // Impersonate(IntPtr.Zero) reverts to the process identity for the using block, so the
            // settings are built as the service account rather than the calling user. The returned
            // settings outlive the block.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                var dacSettings = new DacSettings(_connectionStringName);

                return dacSettings;
            }
        }

        /// <summary>
        /// Executes the non query.
        /// </summary>
        /// <param name="storedProcedureName">Name of the stored procedure.</param>
        /// <param name="parameters">The parameters.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">storedProcedureName</exception>
        /// <exception cref="System.ArgumentNullException">parameters</exception>
        internal int ExecuteNonQuery(string storedProcedureName, params object[] parameters)
        {
            // An empty name is rejected before any connection is created.
            if (string.IsNullOrEmpty(storedProcedureName))
            {
                throw new ArgumentOutOfRangeException("storedProcedureName");
            }

            // Passing a single null to a params array gives a null array, which throws here. An
            // empty array means no parameters.
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            // Each call uses its own Dac, disposed on return, so no connection is shared between
            // calls.
            using (var dac = new Dac(CreateDacSettings()))
            {
                return dac.ExecuteNonQuery(storedProcedureName, parameters);
            }
        }

        /// <summary>
        /// Executes the scalar.
        /// </summary>
        /// <param name="storedProcedureName">Name of the stored procedure.</param>
        /// <param name="parameters">The parameters.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">storedProcedureName</exception>
        /// <exception cref="System.ArgumentNullException">parameters</exception>
        internal T ExecuteScalar<T>(string storedProcedureName, params object[] parameters)
        {
            if (string.IsNullOrEmpty(storedProcedureName))
            {
                throw new ArgumentOutOfRangeException("storedProcedureName");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            using (var dac = new Dac(CreateDacSettings()))
            {
                // This is a direct cast, so for a value type such as Guid it throws when the
                // procedure returns no value or a value of another type.
                return (T)dac.ExecuteScalar(storedProcedureName, parameters);
            }
        }

        /// <summary>
        /// Executes the reader.
        /// </summary>
        /// <param name="storedProcedureName">Name of the stored procedure.</param>
        /// <param name="dataReaderMapper">The data reader mapper.</param>
        /// <param name="parameters">The parameters.</param>
        /// <exception cref="System.ArgumentNullException">dataReaderMapper</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">storedProcedureName</exception>
        internal List<T> ExecuteReader<T>(string storedProcedureName, Func<IDataReader, List<T>> dataReaderMapper, params object[] parameters)
        {
            if (string.IsNullOrEmpty(storedProcedureName))
            {
                throw new ArgumentOutOfRangeException("storedProcedureName");
            }

            if (dataReaderMapper == null)
            {
                throw new ArgumentNullException("dataReaderMapper");
            }

            List<T> result = null;

            using (var dac = new Dac(CreateDacSettings()))
            {
                using (var reader = dac.ExecuteReader(storedProcedureName, parameters))
                {
                    // The mapper must read everything it needs before returning, because the
                    // reader and the Dac are disposed right after.
                    result = dataReaderMapper(reader);
                }
            }

            return result;
        }
    }
}
