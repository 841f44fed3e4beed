/*
 * A time window; both DateTime elements are always written, since they have no Specified flags.
 */
using System;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public class Duration
    {
        public DateTime StartTime;

        public DateTime EndTime;
    }
}
