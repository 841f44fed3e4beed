/*
 * Attribute that names a client resource by its full name on a class; AllowMultiple lets one class
 * carry several, one resource per attribute.
 */
using System;


namespace SourceCode.Forms.Controls.Web.Shared.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ClientResourcesAttribute : Attribute
    {
        public ClientResourcesAttribute(string fullResourceName)
        {
            FullResourceName = fullResourceName;
        }

        public string FullResourceName { get; set; }
    }
}
