/*
 * A Description attribute whose text is looked up by key in the DsTypes resources when the
 * attribute is built.
 */
using System;
using System.ComponentModel;
using SourceCode.SmartObjects.Services.DocuSign.Properties;

namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    [Serializable]
    public class DsDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// A key missing from the resources gives a null description.
        /// </summary>
        public DsDescriptionAttribute(string resourceKey) : base(DsTypes.ResourceManager.GetString(resourceKey))
        {
        }
    }
}
