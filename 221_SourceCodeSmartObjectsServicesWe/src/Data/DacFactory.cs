/*
 * Builds Dac instances that all share one DacSettings, either the one passed in or, when that is
 * null, one created from DataConstants.HostServerDb.
 */
using SourceCode.Data;
using SourceCode.SmartObjects.Services.WebApiSettings.Interfaces;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Data
{
    internal class DacFactory : IDacFactory
    {
        private readonly DacSettings _dacSettings;
        public DacFactory() : this(null) { }
        public DacFactory(DacSettings dacSettings)
        {
            _dacSettings = dacSettings ?? CreateDacSettings();
        }
        public Dac Create() => new Dac(_dacSettings);
        private DacSettings CreateDacSettings()
        {
            return new DacSettings(DataConstants.HostServerDb);
        }
    }
}
