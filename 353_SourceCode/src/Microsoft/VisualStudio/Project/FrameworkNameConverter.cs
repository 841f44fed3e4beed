/*
 * Converts between strings and System.Runtime.Versioning.FrameworkName for property grids. A
 * string is parsed into a FrameworkName, and a FrameworkName going to string is written out as its
 * FullName. Any other source or destination type falls through to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Versioning;

namespace Microsoft.VisualStudio.Project
{
    public class FrameworkNameConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
        
            return base.CanConvertFrom (context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var fxString = value as string;
            if (fxString != null)
            {
                // The FrameworkName constructor parses the moniker and throws ArgumentException
                // when it is malformed; nothing here catches that.
                return new FrameworkName(fxString);
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                var frameworkName = value as FrameworkName;
                if (frameworkName != null)
                {
                    return frameworkName.FullName;
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Tells the property grid that a drop-down of standard values is offered; the values
            // themselves come from GetStandardValues, which subclasses override.
            return true;
        }   
    }
}
