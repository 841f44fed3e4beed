using System;
using SourceCode.Framework.Data;
using System.Reflection;

namespace SourceCode.EventBus.Mapping
{
    public class PropertyValueDataResolver : RuntimeDataResolverBase
    {
        /// <summary>
        /// Must stay equal to the provider's identifier or provider and resolver will no longer be
        /// paired.
        /// </summary>
        const string _id = "EBC6C614-8240-4BFD-98D5-0D1B6CB6E1E4";

        /// <summary>
        /// <para>Gets a unique identifier for the resolver.</para>
        /// </summary>
        /// <value>
        /// <para>The resolver's unique identifier.</para>
        /// </value>
        public override string Id
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Gets the runtime value for the specified data argument.
        /// </summary>
        /// <param name="data">The data argument.</param>
        /// <returns>
        /// A runtime value.
        /// </returns>
        ///  <exception cref="System.ArgumentNullException">Thrown when the resolver manager is null.</exception>
        public override object OnGetValue(string data)
        {
            if (ResolverManager == null)
                throw new ArgumentNullException("ResolverManager");

            object context;
            context = ResolverManager.Context;
            
            if (context != null)
            {
                // Case-sensitive lookup of a public instance property; a null or empty name, a
                // missing property or a null context yields null rather than an error.
                PropertyInfo prop = context.GetType().GetProperty(data);
                if (prop != null)
                    return prop.GetValue(context, null);
            }
            return (null);
        }
    }
}
