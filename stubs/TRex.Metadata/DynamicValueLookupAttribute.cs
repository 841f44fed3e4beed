using System;

// Stand-in (see the project file): a parameter whose values a designer lists by calling another
// operation of the API: the collection it reads, and the value and title of each entry.
namespace TRex.Metadata
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property, AllowMultiple = false)]
    public class DynamicValueLookupAttribute : Attribute
    {
        public DynamicValueLookupAttribute(string lookupOperation, string valueCollection, string valuePath, string valueTitle)
        {
            LookupOperation = lookupOperation;
            ValueCollection = valueCollection;
            ValuePath = valuePath;
            ValueTitle = valueTitle;
        }

        public string LookupOperation { get; }

        public string ValueCollection { get; }

        public string ValuePath { get; }

        public string ValueTitle { get; }
    }
}
