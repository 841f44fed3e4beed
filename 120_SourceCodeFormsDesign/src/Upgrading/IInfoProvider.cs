/*
 * Looks up view and form definition strings and SmartObject complex types by Guid, and control
 * type information by name.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.Forms.Management;

namespace SourceCode.Forms.Design.Upgrading
{
    public interface IInfoProvider
    {
        string GetViewDefinition(Guid guid);
        string GetFormDefinition(Guid guid);
        ComplexType GetSmartObjectComplexType(Guid guid);
        ControlTypeInfo GetControlType(string name);
    }
}
