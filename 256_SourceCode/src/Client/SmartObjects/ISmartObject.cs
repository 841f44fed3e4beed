/*
 * An object definition with properties, list methods and a MethodToExecute name; GetMethod returns
 * a named method's parameters and inputs.
 */
namespace SourceCode.Client.SmartObjects
{
    public interface ISmartObject
    {
        string MethodToExecute { get; set; }

        bool IsEmpty { get; set; }

        ISmartPropertyCollection Properties { get; set; }

        ISmartMethodListCollection ListMethods { get; set; }

        ISmartMethodBase GetMethod(string methodName);
    }
}
