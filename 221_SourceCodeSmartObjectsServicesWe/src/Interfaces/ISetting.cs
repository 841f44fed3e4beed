/*
 * Declares a named setting with a description and its service configuration, plus calls to get one
 * setting, list settings and update.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Interfaces
{
    public interface ISetting : ISettingBase, INameValue
    {
        ServiceConfiguration ServiceConfiguration { get; set; }

        string Description { get; set; }

        ISetting Get();

        IList<ISetting> List();

        void Update();
    }
}
