/*
 * Gets an object definition by type name and then executes it. ExecuteList returns many rows and
 * can take input properties, ADO filters and a subset of columns; ExecuteScalar returns a single
 * object.
 */
using SourceCode.Client.SmartObjects.Model;
using System.Collections.Generic;

namespace SourceCode.Client.SmartObjects
{
    public interface ISmartObjectServer
    {
        ISmartObject GetSmartObject(string objectType);

        ISmartObjectList ExecuteList(ISmartObject smartObject);

        ISmartObjectList ExecuteList(ISmartObject smartObject, List<ISmartProperty> parameters);

        ISmartObjectList ExecuteList(ISmartObject smartObject, List<ISmartProperty> parameters, List<AdoFilter> filterKeyValue, List<string> columns);

        ISmartObject ExecuteScalar(ISmartObject smartObject);
    }
}
