/*
 * Free/busy states used by calendar items and by attendee conflict data; Free is the default
 * value.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public enum LegacyFreeBusyType
    {
        Free,
        Tentative,
        Busy,
        OOF,
        NoData
    }
}
