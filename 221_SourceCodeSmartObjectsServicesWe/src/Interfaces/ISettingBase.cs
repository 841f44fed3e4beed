/*
 * Contract that gives a setting a readable and writable LastModified timestamp.
 */
using System;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Interfaces
{
    public interface ISettingBase
    {
        DateTime LastModified { get; set; }
    }
}
