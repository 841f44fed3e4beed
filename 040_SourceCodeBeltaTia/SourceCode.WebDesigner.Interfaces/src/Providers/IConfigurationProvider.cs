using Newtonsoft.Json;
using SourceCode.SmartObjects.Client;
using System;
using SourceCode.WebDesigner.Interfaces.Models;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the configuration provider (ConfigurationProvider implements it).
    /// </summary>
    public interface IConfigurationProvider
    {
        IClientAppConfiguration RetrieveConfiguration();
        string GetProcessDefinitionPlugins();
    }
}
