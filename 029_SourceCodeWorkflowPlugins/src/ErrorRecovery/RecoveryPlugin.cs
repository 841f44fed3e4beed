using System;
using SourceCode.Configuration;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.ErrorRecovery
{
    /// <summary>
    /// Takes the place of a configured plugin that could not be created, so the other plugins
    /// still load. Its one node names the plugin and describes why it failed.
    /// </summary>
    public class RecoveryPlugin : ObjectBrowserPlugin
    {
        private PluginElement _pluginElement;
        private Exception _exception;

        public RecoveryPlugin(PluginElement pluginElement, object plugin, Exception exception)
        {
            _pluginElement = pluginElement;
            _exception = exception;
            this.RootItem = new RecoveryItem(this, pluginElement.Text, exception.Message);
        }

        public PluginElement PluginElement
        {
            get { return _pluginElement; }
        }

        public Exception Exception
        {
            get { return _exception; }
        }
    }
}
