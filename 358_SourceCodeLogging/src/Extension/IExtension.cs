/*
 * Declares what a log output extension provides: a name, Init and Close, DoLogMessage receiving a
 * message object with its formatted string, named properties, and filters set from XML attributes
 * or four strings.
 */
using System.Xml;

namespace SourceCode.Logging.Extension
{
    public interface IExtension
    {
        string Name {get;set;}

        bool Init();

        void Close();

        void DoLogMessage(MessageObject messageObject, string logStrMsg);

        object GetProperty(string propertyName);

        void SetProperty(string propertyName, object propertyValue);

        void SetFilter(XmlAttributeCollection attributes);

        void SetFilter(string filterKey, string filterOperator, string filterValue, string filterAction);
    }
}
