// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    public class PropertySet
    {
        public PropertySet(BasePropertySet basePropertySet)
        {
            BasePropertySet = basePropertySet;
        }

        public BasePropertySet BasePropertySet { get; private set; }
    }
}
