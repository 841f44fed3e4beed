/*
 * Returns the current environment's field collection, reading the cache first and, on a miss,
 * loading it from the environment settings manager and storing it in the cache so later calls can
 * skip that fetch.
 */
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Caching;

namespace SourceCode.Forms.AppFramework.Runtime.EnvField
{

    /// <summary>
    /// Provides the environment fields, using the cache where available.
    /// </summary>
    internal class ValueProvider : IEnvironmentFieldValueProvider
    {
        #region Methods
        public EnvironmentFieldCollection GetEnvironmentFields()
        {
            EnvironmentFieldCollection environmentFields = Cache.GetEnvironmentFields();
            // A null result from the cache counts as a miss.
            if (environmentFields == null)
            {
                environmentFields = ConnectionClass.GetEnvironmentSettingsManagerInstance().CurrentEnvironment.EnvironmentFields;
                Cache.SetEnvironmentFields(environmentFields);
            }

            return environmentFields;
        }
        #endregion Methods
    }
}
