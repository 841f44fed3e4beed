/*
 * Holds packaging options: administrator mode, file name and description. It answers service
 * requests only for its own type.
 */
namespace SourceCode.Management.Controls.Framework
{
    using System;
    using SourceCode.HostClientAPI;

    public class PackagingSettings : IServiceProvider, IDisposable
    {
        private IServiceProvider _serviceProvider;

        public bool AdministratorMode { get; set; }

        public string FileName { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Administrator mode starts off, and the provider constructor chains here, so it does too.
        /// </summary>
        public PackagingSettings() => this.AdministratorMode = false;

        public PackagingSettings(IServiceProvider serviceProvider)
            : this()
        {
            this._serviceProvider = serviceProvider;
        }

        #region IServiceProvider Members

        /// <inheritdoc />
        public object GetService(Type serviceType) => serviceType == typeof(PackagingSettings) ? this : (object)null;

        #endregion

        #region Dispose Pattern

        /// <summary>
        /// Clears the strings and the provider reference whatever the flag is, so disposal leaves
        /// the settings empty.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            this.FileName = null;
            this.Description = null;
            this._serviceProvider = null;
        }

        public void Dispose() => this.Dispose(true);

        #endregion
    }
}
