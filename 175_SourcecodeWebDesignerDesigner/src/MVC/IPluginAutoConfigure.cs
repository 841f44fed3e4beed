/*
 * Plug-in self-configuration contract: Initialize, a flag for asynchronous calls with a
 * CallsCompleted event, a success flag and default-value XML.
 */
using System;
using SourceCode.WebDesigner.DesignerPlugin;
using System.Xml.Linq;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    public interface IPluginAutoConfigure
    {
        void Initialize();

        bool ContainsAsyncCalls { get; }

        event EventHandler CallsCompleted;

        bool Succesful { get; }

        XElement GetDefaultValue();
    }
}
