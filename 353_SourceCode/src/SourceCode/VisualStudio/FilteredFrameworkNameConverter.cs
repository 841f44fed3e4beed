/*
 * Narrows the framework drop-down offered by FrameworkNameConverter to full .NET Framework targets
 * of version 3.5 or later, dropping Client profiles.
 */
using Microsoft.VisualStudio.Project;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Versioning;

namespace SourceCode.VisualStudio
{
    public class FilteredFrameworkNameConverter : FrameworkNameConverter
    {
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var collection = base.GetStandardValues(context);
            // For example, .NETFramework,Version=v4.0,Profile=Client and
            // .NETFramework,Version=v3.0 are removed, while .NETFramework,Version=v4.0 and v3.5
            // stay.
            var items = collection.Cast<FrameworkName>().AsQueryable()
                .Where(fx => fx.Profile != "Client" && fx.Identifier == ".NETFramework" && fx.Version >= new Version(3, 5));
            return new StandardValuesCollection(items.ToArray());
        }
    }
}
