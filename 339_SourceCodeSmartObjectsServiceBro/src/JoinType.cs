/*
 * Names join kinds; implicit values follow declaration order, so InnerJoin is 0 and the default,
 * and None is 4.
 */
namespace SourceCode.SmartObjects.ServiceBroker
{
    using System.Security.Permissions;
    using System.Xml.Serialization;
    using SourceCode.Data.SmartObjectsClient;

    public enum JoinType
    {
        InnerJoin,
        LeftOuterJoin,
        RightOuterJoin,
        FullOuterJoin,
        None
    }
}
