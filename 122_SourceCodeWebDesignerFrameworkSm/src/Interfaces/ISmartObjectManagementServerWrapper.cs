/*
 * Defines retrieval of a SmartObject definition string by system name or by SmartObject Guid.
 */
using System;
using SourceCode.SmartObjects.Management;

namespace SourceCode.WebDesigner.Framework.SmartForms.Interfaces
{
    public interface ISmartObjectManagementServerWrapper
    {
        String GetSmartObjectDefinition(String systemName);
        String GetSmartObjectDefinition(Guid smartObjectGuid);
    }
}
