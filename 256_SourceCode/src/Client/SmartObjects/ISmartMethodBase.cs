/*
 * A method's parameters and input properties, each exposed through a proxy collection.
 */
namespace SourceCode.Client.SmartObjects
{
    public interface ISmartMethodBase
    {
        SmartParameterCollectionProxy Parameters { get; }

        SmartInputPropertyCollectionProxy InputProperties { get;  }
    }
}
