// Stand-in for the data tools' AdoDotNetParameter: a data tools parameter over a provider's
// DbParameter, made by the provider's factory when none is given.
using System.Data.Common;

namespace Microsoft.VisualStudio.Data.AdoDotNet
{
    public abstract class AdoDotNetParameter : DataParameter
    {
        private readonly bool _isDerived;

        protected AdoDotNetParameter(string providerName, DbParameter parameter, bool isDerived)
        {
            Parameter = parameter ?? DbProviderFactories.GetFactory(providerName).CreateParameter();
            _isDerived = isDerived;
        }

        public DbParameter Parameter { get; }

        /// <summary>
        /// A parameter that was not derived from the command and has no type yet (the type that a
        /// null value gives) takes its type from the value set.
        /// </summary>
        public override object Value
        {
            get { return Parameter.Value; }
            set
            {
                bool untyped = !_isDerived && (string.IsNullOrEmpty(GetTypeImpl()) || GetTypeImpl() == GetTypeFrom(null));
                Parameter.Value = value;
                if (untyped)
                    SetTypeImpl(GetTypeFrom(value));
            }
        }

        protected abstract string GetTypeFrom(object value);
    }
}
