/*
 * Resolves an environment field whose name is the source ID, by building a ValueResolver over the
 * value provider. The provider defaults to a new ValueProvider on first use and can be replaced
 * through the setter.
 */
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.AppFramework.Runtime.EnvField;

namespace SourceCode.Forms.Runtime.Server.Execution.Sources
{
    internal class EnvironmentField : BaseSource
    {
        private IEnvironmentFieldValueProvider _environmentFieldValueProvider;

        internal IEnvironmentFieldValueProvider EnvironmentFieldValueProvider
        {
            get
            {
                if (this._environmentFieldValueProvider == null)
                {
                    this._environmentFieldValueProvider = new ValueProvider();
                }
                return this._environmentFieldValueProvider;
            }
            set
            {
                this._environmentFieldValueProvider = value;
            }
        }

        internal override string Evaluate()
        {
            string value = this.SourceModel.SourceID;

            // A new resolver is built on each evaluation, wrapping whichever provider is current
            // at that moment.
            ValueResolver valueResolver = new ValueResolver(EnvironmentFieldValueProvider);

            return valueResolver.GetEnvironmentFieldValue(value);
        }

    }
}
