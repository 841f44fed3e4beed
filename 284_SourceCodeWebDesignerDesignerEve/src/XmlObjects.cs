using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Sourcecode.WebDesigner.Designer.Controls;
using Sourcecode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.Utilities;
using SourceCode.WebDesigner.Designer.WebService;


namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
    /// <summary>
    /// Helper object for StartEventSmartWizard
    /// </summary>
    public class XmlObjects
    {
        /// <summary>
        /// Used for the <see cref="Resource.FilterControlTemplateXml"/> to find 'properties'.
        /// </summary>
        public class Property
        {
            /// <summary>
            /// Name of the Property
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Description of the Property
            /// </summary>
            public string Description { get; set; }

            /// <summary>
            /// Type of the Property
            /// </summary>
            public string Type { get; set; }

            /// <summary>
            /// Parts of the Property
            /// </summary>
            public string Parts { get; set; }

            /// <summary>
            /// Value of the Property
            /// </summary>
            public string Value { get; set; }
        }
    }
}
