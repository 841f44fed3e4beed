/*
 * Contract for a CORS setting that can be added, bulk added or deleted from JSON text, fetched,
 * listed, updated and deleted.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.WebApiSettings.Interfaces;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Interfaces
{
    public interface ICorsSetting : ISettingBase
    {
        int Id { get; set; }
        string Origin { get; set; }

        /// <summary>
        /// Read-only, unlike the other members here.
        /// </summary>
        bool IsSuccessful { get; }

        ICorsSetting Add();

        ICorsSetting BulkAdd(string json);

        ICorsSetting BulkDelete(string json);

        void Delete();

        ICorsSetting Get();

        IList<ICorsSetting> List();

        void Update();
    }
}
