/*
 * Holds a command's text, type and parameters and runs it through a Dac. That Dac is either
 * created lazily from the settings and disposed with the command, or handed in by a Dac that keeps
 * ownership of it. Each Execute method flattens the parameters into name/value pairs and passes
 * them, with the command type and text, to the matching Dac call.
 */
namespace SourceCode.Data.DacClient
{
    using System;
    using System.Data;
    using System.Xml;

    /// <summary>
    /// A command against the database that a <see cref="DacSettings"/> names: its text, type and
    /// parameters, run through a <see cref="Dac"/> that the command creates on first use and
    /// disposes with itself.
    /// </summary>
    public sealed class DacCommand : IDisposable
    {
        private readonly DacSettings _settings;
        /// <summary>
        /// Only the Dac-taking constructor clears this, so Dispose skips a Dac the command did not
        /// create.
        /// </summary>
        private readonly bool _ownsDac = true;
        private Dac _dac;

        internal DacCommand(DacSettings settings, string commandText, CommandType commandType)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            _settings = settings;
            this.CommandText = commandText;
            this.CommandType = commandType;
            this.Parameters = new DacParameterCollection();
        }

        // A command that a Dac creates runs on that Dac (and so in its transaction), which it
        // leaves open.
        internal DacCommand(Dac dac, string commandText, CommandType commandType)
        {
            _dac = dac ?? throw new ArgumentNullException(nameof(dac));
            _ownsDac = false;
            this.CommandText = commandText;
            this.CommandType = commandType;
            this.Parameters = new DacParameterCollection();
        }

        public string CommandText { get; set; }

        public CommandType CommandType { get; set; }

        public DacParameterCollection Parameters { get; private set; }

        public Dac Dac
        {
            // The Dac is created on first access. If an owned Dac has been disposed, a later
            // access creates a new one from the settings.
            get { return _dac ?? (_dac = _settings.Create()); }
        }

        public IDataReader ExecuteReader()
        {
            return this.ExecuteReader(CommandBehavior.Default);
        }

        public IDataReader ExecuteReader(CommandBehavior commandBehavior)
        {
            // Parameters are read at call time, so edits made after construction apply. For
            // example, "@id" with value 5 is sent as the pair "id", 5.
            return this.Dac.ExecuteReader(commandBehavior, this.CommandType, this.CommandText, this.Parameters.ToValues());
        }

        public T ExecuteScalar<T>()
        {
            return this.Dac.ExecuteScalar<T>(this.CommandType, this.CommandText, this.Parameters.ToValues());
        }

        public int ExecuteNonQuery()
        {
            return this.Dac.ExecuteNonQuery(this.CommandType, this.CommandText, this.Parameters.ToValues());
        }

        public DataTable ExecuteDataTable()
        {
            return this.Dac.ExecuteDataTable(this.CommandType, this.CommandText, this.Parameters.ToValues());
        }

        public XmlReader ExecuteXmlReader()
        {
            return this.Dac.ExecuteXmlReader(this.CommandType, this.CommandText, this.Parameters.ToValues());
        }

        public void Dispose()
        {
            if (_ownsDac)
            {
                // Clearing the field keeps a second Dispose from disposing the same Dac again.
                _dac?.Dispose();
                _dac = null;
            }
        }
    }
}
