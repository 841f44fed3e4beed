namespace SourceCode.SharePoint15.Client
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// Result of the client command execution
    /// </summary>
    public class SPClientCommandResult
    {
        /// <summary>
        /// Registers the type converters once, before any result is cast.
        /// </summary>
        static SPClientCommandResult()
        {
            /// type converters are set prior to any type cast is attempted
            TypeDescriptor.AddAttributes(typeof(IEnumerable<Microsoft.SharePoint.Client.List>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));
            // The collection registrations cover the sequence types handled by
            // SPClientCommandMultiResultConverter.
            TypeDescriptor.AddAttributes(typeof(IEnumerable<Microsoft.SharePoint.Client.ListItem>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));
            TypeDescriptor.AddAttributes(typeof(IEnumerable<Microsoft.SharePoint.Client.File>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));
            TypeDescriptor.AddAttributes(typeof(IEnumerable<Microsoft.SharePoint.Client.Folder>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));
            TypeDescriptor.AddAttributes(typeof(IEnumerable<Microsoft.SharePoint.Client.User>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));
            TypeDescriptor.AddAttributes(typeof(IEnumerable<Microsoft.SharePoint.Client.Group>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));
            TypeDescriptor.AddAttributes(typeof(IEnumerable<Microsoft.SharePoint.Client.ListTemplate>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));
            TypeDescriptor.AddAttributes(typeof(IEnumerable<Microsoft.SharePoint.Client.ContentType>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));
            TypeDescriptor.AddAttributes(typeof(IEnumerable<Microsoft.SharePoint.Client.ListItem>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));
            TypeDescriptor.AddAttributes(typeof(IEnumerable<Microsoft.SharePoint.Client.Field>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));
            TypeDescriptor.AddAttributes(typeof(IEnumerable<Microsoft.SharePoint.Client.Web>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));
            TypeDescriptor.AddAttributes(typeof(IEnumerable<Microsoft.SharePoint.Client.WebTemplate>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));
            TypeDescriptor.AddAttributes(typeof(IEnumerable<FileInfoStruct>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));
            TypeDescriptor.AddAttributes(typeof(IEnumerable<RecycleBinItem>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));
            TypeDescriptor.AddAttributes(typeof(IEnumerable<RoleDefinition>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));
            TypeDescriptor.AddAttributes(typeof(IEnumerable<EventReceiverDefinition>), new TypeConverterAttribute(typeof(SPClientCommandMultiResultConverter)));

            /// type converters are set prior to any type cast is attempted
            TypeDescriptor.AddAttributes(typeof(ClientObject), new TypeConverterAttribute(typeof(SPClientCommandSingleResultConverter)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPClientCommandResult" /> class.
        /// </summary>        
        /// <param name="value">result value of the command execution</param>
        public SPClientCommandResult(object value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Gets or sets command execution result value
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets the command execution result value cast to specified type
        /// </summary>
        /// <typeparam name="T">type to which the result will be cast</typeparam>
        /// <returns>result of the command execution cast to the specified type</returns>
        public T GetCommandResultValueOfType<T>()
        {
            // A null result gives default(T): null for reference types, zero values for structs
            // such as FileInfoStruct.
            if (this.Value == null)
            {
                return default(T);
            }
            else
            {
                // The converter is looked up by T, not by the value's type, so T must be one of
                // the registered types; an unregistered T uses the default converter, which
                // usually throws NotSupportedException.
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(this.Value);
            }
        }
    }
}
