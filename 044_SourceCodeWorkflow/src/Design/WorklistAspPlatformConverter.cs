using System;
using System.ComponentModel;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Offers the worklist platforms (<see cref="ClientEventItem.WorklistPlatform"/>) as the values
    /// of a platform property; other names may still be typed in.
    /// </summary>
    public class WorklistAspPlatformConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Enum.GetNames(typeof(ClientEventItem.WorklistPlatform)));
        }
    }
}
