/*
 * Extension methods that set an XmlReaderSettings to refuse DTDs, skip processing instructions,
 * cap entity expansion and drop the resolver, and that test a settings object or a reader for that
 * setup.
 */
using System;
using System.Xml;
namespace SourceCode.Xml
{
    public static partial class XmlExtensions
    {
        public static void DisableDtdProcessing(this XmlReaderSettings xmlReaderSettings)
        {
            if (xmlReaderSettings == null)
                throw new ArgumentNullException(nameof(xmlReaderSettings));

            // Completely disables DTDs, disables complicated attacks involving DTD (and a million way to access the net) and XmlResolver, deals with XEE attacks & DoS attacks
            xmlReaderSettings.IgnoreProcessingInstructions = true;
            xmlReaderSettings.ProhibitDtd = true;
            // IsDtdProcessingDisabled expects exactly this value, so any other limit, even a lower
            // one, reads as not disabled.
            xmlReaderSettings.MaxCharactersFromEntities = 1024;
            xmlReaderSettings.XmlResolver = null;
        }
        public static Boolean IsDtdProcessingDisabled(this XmlReaderSettings xmlReaderSettings)
        {
            if (xmlReaderSettings == null)
                throw new ArgumentNullException(nameof(xmlReaderSettings));

            // Only these three settings are compared.
            return xmlReaderSettings.IgnoreProcessingInstructions &&
                xmlReaderSettings.ProhibitDtd &&
                xmlReaderSettings.MaxCharactersFromEntities == 1024;
        }
        public static Boolean IsDtdProcessingDisabled(this XmlReader xmlReader)
        {
            if (xmlReader == null)
                throw new ArgumentNullException(nameof(xmlReader));

            // A reader whose Settings is null is reported as not disabled.
            return xmlReader.Settings != null && IsDtdProcessingDisabled(xmlReader.Settings);
        }
    }
}
