/*
 * Defines a single service lookup by type with the same shape as IServiceProvider.GetService.
 */
using System;

namespace SourceCode.WebDesigner.Framework.SmartForms.Interfaces
{
    public interface IFormsServiceProvider
    {
        object GetService(Type serviceType);
    }
}
