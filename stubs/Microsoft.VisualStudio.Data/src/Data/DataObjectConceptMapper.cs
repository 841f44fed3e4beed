// Stand-in for the data tools' DataObjectConceptMapper: maps a provider's values to a concept.
namespace Microsoft.VisualStudio.Data
{
    public abstract class DataObjectConceptMapper
    {
        public abstract object MapValuesToConcept(string typeName, string conceptName, object[] values);
    }
}
