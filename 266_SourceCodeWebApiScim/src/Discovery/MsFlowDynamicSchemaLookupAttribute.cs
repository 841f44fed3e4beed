using Newtonsoft.Json.Linq;
using SourceCode.Web.Api.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Web.Api.Scim.Discovery
{
    /// <summary>Provides a programatic way to use Microsoft Flow references.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class MsFlowDynamicSchemaLookupAttribute : Attribute
    {
        /// <summary>
        /// Gets the name of the vendor extension.
        /// </summary>
        public string Name => "x-ms-dynamic-schema";

        /// <summary>
        /// Gets or sets the details of the value inside the top-level object that contains items which should be presented to the maker in the clients.
        /// </summary>
        public string ValuePath { get; set; }

        /// <summary>
        /// Gets or sets a key-value string which will be used as representation of the parameters that wish to be informed in the source operation.
        /// For more information on the content of this parameter see <see cref="ValuePath"/>.
        /// </summary>
        public string Parameters { get; set; }

        /// <summary>
        /// Gets or sets the id of the source operation.
        /// </summary>
        public string Operation { get; set; }

        /// <summary>
        /// Adds one "x-ms-dynamic-schema" entry; calling this twice on the same dictionary throws
        /// because the key already exists.
        /// </summary>
        public void AddVendorExtensions(Dictionary<string, object> vendorExtensions)
        {
            Requires.NotNull(vendorExtensions, nameof(vendorExtensions));

            vendorExtensions.Add(Name, new Dictionary<string, object>
            {
                { "operationId", Operation },
                { "parameters", ParseParameters(Parameters) },
                { "value-path", ValuePath ?? string.Empty }
            });
        }

        /// <summary>
        /// "a=x&amp;b=y" gives {"a":{"parameter":"x"},"b":{"parameter":"y"}}. Parameters must be
        /// set, a repeated key throws, and a pair without '=' uses its text as both key and value.
        /// </summary>
        private object ParseParameters(string parameters)
        {
            var items = parameters.Split('&').ToDictionary(k => k.Split('=').First(), v => v.Split('=').Last());
            var dic = new JObject();
            foreach (var input in items)
            {
                var item = new JObject();
                item.Add("parameter", JValue.CreateString(input.Value));
                dic.Add(input.Key, item);
            }

            return dic;
        }
    }
}
