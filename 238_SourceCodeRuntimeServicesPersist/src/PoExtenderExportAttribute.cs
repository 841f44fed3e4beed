/*
 * Marks a class, property or field as a composition export of IPoExtender under the given
 * identifier, with at most one per target and no inheritance.
 */
using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.PersistableObjects
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class PoExtenderExportAttribute : ExportAttribute
    {
        public PoExtenderExportAttribute(String extenderIdentifier)
            : base(extenderIdentifier, typeof(IPoExtender))
        {
        }
    }
}
