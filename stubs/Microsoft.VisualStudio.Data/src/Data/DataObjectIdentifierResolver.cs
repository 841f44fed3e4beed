// Stand-in for the data tools' DataObjectIdentifierResolver: fills a partial identifier out to its
// full parts, and cuts a full one down, through the provider's overrides.
namespace Microsoft.VisualStudio.Data
{
    public abstract class DataObjectIdentifierResolver
    {
        public object[] ExpandIdentifier(string typeName, object[] partialIdentifier)
        {
            return QuickExpandIdentifier(typeName, partialIdentifier);
        }

        public object[] ContractIdentifier(string typeName, object[] fullIdentifier)
        {
            return QuickContractIdentifier(typeName, fullIdentifier);
        }

        protected virtual object[] QuickExpandIdentifier(string typeName, object[] partialIdentifier)
        {
            return partialIdentifier;
        }

        protected virtual object[] QuickContractIdentifier(string typeName, object[] fullIdentifier)
        {
            return fullIdentifier;
        }
    }
}
