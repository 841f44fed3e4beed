/*
 * Base class that holds a MetadataModel. The object constructor casts to dynamic so that the
 * MetadataModel constructor is chosen at run time from the instance's actual type.
 */
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
    public abstract class EntityModel
    {
        public MetadataModel Metadata { get; }

        internal EntityModel(object instance)
        {
            Metadata = new MetadataModel((dynamic)instance);
        }

        internal EntityModel(MetadataModel metadata)
        {
            Metadata = metadata;
        }
    }
}
