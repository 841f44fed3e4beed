using System;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Attributes
{
    /// <summary>
    /// An assembly-level marker with no data; only its presence on the assembly matters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ServiceInstanceCreateDomainAttribute : Attribute
    {
        /// <summary>
        /// <para>
        /// This attribute is for the request from a Service Instance when CALRELIO tried to create a new instance of the ServiceAssembly.
        /// This is required for backwards compatability since the static methods on the Servce do not have access
        /// to the SmoBase.Service.ServiceAssemblies and we neeed the calling property of the AppDomain.
        /// </para>
        /// <para/>
        /// <para>
        /// Assemblies marked with this Attribute will be createApp'd into the AppDomain that is
        /// requesting the call from CALRELIO. Services without this Attribute will be created in the CALRELIO AppDomain.
        /// </para>
        /// <para>
        /// Disclaimer: You do NOT require this attribute if you are loading new AppDomains in your Service manually.
        /// </para>
        /// <para>
        /// Warning: This can be an intensive operation as it loads a new DLL copy per instance call to a new AppDomain.
        /// </para>
        /// </summary>
        public ServiceInstanceCreateDomainAttribute()
        {
        }
    }
}
