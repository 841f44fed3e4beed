namespace SourceCode.SharePoint15.Client
{
    using System;
    using System.Collections.Generic;

    using Microsoft.SharePoint.Client;

    using SourceCode.SharePoint15.Client.Properties;

    /// <summary>
    /// Provides a custom page for CALRELIO form rendering.
    /// </summary>
    public class CustomPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomPage"/> class.
        /// </summary>
        /// <param name="pageType">The page type.</param>
        public CustomPage(CustomPageType pageType)
        {
            // An unknown page type leaves Name and Content null; callers must check before using
            // them.
            switch (pageType)
            {
                default:
                {
                    break;
                }

                case CustomPageType.K2DispForm:
                {
                    // The K2DispForm, K2EditForm and K2NewForm pages use the standard SharePoint
                    // file names, so writing them replaces the list's default form pages; the 14
                    // variants use their own names.
                    this.Name = "DispForm.aspx";
                    this.Content = Resources.K2DispForm;
                    break;
                }

                case CustomPageType.K2DispForm14:
                {
                    this.Name = "K2DispForm14.aspx";
                    this.Content = Resources.K2DispForm14;
                    break;
                }

                case CustomPageType.K2EditForm:
                {
                    this.Name = "EditForm.aspx";
                    this.Content = Resources.K2EditForm;
                    break;
                }

                case CustomPageType.K2EditForm14:
                {
                    this.Name = "K2EditForm14.aspx";
                    this.Content = Resources.K2EditForm14;
                    break;
                }

                case CustomPageType.K2NewForm:
                {
                    this.Name = "NewForm.aspx";
                    this.Content = Resources.K2NewForm;
                    break;
                }

                case CustomPageType.K2NewForm14:
                {
                    this.Name = "K2NewForm14.aspx";
                    this.Content = Resources.K2NewForm14;
                    break;
                }

                case CustomPageType.CheckSiteCollection:
                {
                    this.Name = "CheckSiteCollection.aspx";
                    this.Content = Resources.CheckSiteCollection;
                    break;
                }

                case CustomPageType.K2SharePointUserTaskForm:
                {
                    this.Name = "K2SharePointUserTaskForm.aspx";
                    this.Content = Resources.K2SharePointUserTaskForm;
                    break;
                }

                case CustomPageType.K2AppMaster:
                {
                    // The only entry that is a master page rather than an .aspx page.
                    this.Name = "K2App.master";
                    this.Content = Resources.K2App;
                    break;
                }
            }
        }

        /// <summary>
        /// Gets the page name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the page content.
        /// </summary>
        /// <value>
        /// The content.
        /// </value>
        public string Content { get; private set; }
    }

    /// <summary>
    /// Information about a file
    /// </summary>
    #pragma warning disable CA1815 // Override equals and operator equals on value types
    public struct FileInfoStruct
    #pragma warning restore CA1815 // Override equals and operator equals on value types
    {
        /// <summary>
        /// The SharePoint file
        /// </summary>
        public File File;

        /// <summary>
        /// The file contents
        /// </summary>
        public byte[] FileContents;

        /// <summary>
        /// The list item associated with the file.
        /// </summary>
        public ListItem ListItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileInfoStruct"/> struct.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="fileContents">The file contents.</param>
        /// <param name="listItem">The <see cref="ListItem"/>.</param>
        public FileInfoStruct(File file, byte[] fileContents, ListItem listItem)
        {
            // The byte array is stored by reference, so later changes by the caller are visible
            // through this struct.
            this.File = file;
            this.FileContents = fileContents;
            this.ListItem = listItem;
        }
    }

    /// <summary>
    /// Similar to the less flexible SharePoint field, but includes more information regarding specific types of data.
    /// </summary>
    public class RuntimeField
    {
        /// <summary>
        /// The display name
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// The internal name
        /// </summary>
        public string InternalName;

        /// <summary>
        /// The type as string.
        /// </summary>
        public string TypeAsString;

        /// <summary>
        /// Whether or not the field is readonly
        /// </summary>
        public bool ReadOnly;

        /// <summary>
        /// Whether or not the field should be hidden in the UI.
        /// </summary>
        public bool Hidden;

        /// <summary>
        /// The data/value of this field.
        /// </summary>
        public string Data;
        
        /// <summary>
        /// Gets or sets the unboxed field <see cref="Value"/>.
        /// </summary>
        /// <value>
        /// The unboxed value.
        /// </value>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the rich text field associatedy image also present on form.
        /// </summary>
        /// <value>
        /// The GUID associated image identifier.
        /// </value>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the smartobject property name of the field to push to property collection.
        /// </summary>
        /// <value>
        /// The smartobject property name.
        /// </value>
        public string EntityPropertyName { get; set; }

        /// <summary>
        /// Gets or sets the parent list to get image from.
        /// </summary>
        /// <value>
        /// The parent list relative URL.
        /// </value>
        public string ParentListRelativeUrl { get; set; }

        /// <summary>
        /// Gets or sets the associated runtime fields.
        /// </summary>
        /// <value>
        /// The associated runtime fields.
        /// </value>
        public List<RuntimeField> AssociatedRuntimeFields { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeField"/> class
        /// from a SharePoint field and given value.
        /// </summary>
        /// <param name="field">The SharePoint field.</param>
        /// <param name="value">The SharePoint value.</param>
        public RuntimeField(Field field, object value)
        {
            // Field properties must already be loaded in the client context, or reading them
            // throws; DisplayName and Data stay null with this overload.
            this.InternalName = field.InternalName;
            this.TypeAsString = field.TypeAsString;
            this.ReadOnly = field.ReadOnlyField;
            this.Hidden = field.Hidden;
            // Value keeps the unconverted SharePoint value; Data is a separate string form, set
            // only by the overloads that take it.
            this.Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeField" /> class.
        /// </summary>
        /// <param name="field">The SharePoint field.</param>
        /// <param name="value">The SharePoint value.</param>
        /// <param name="data">The field data/value to include.</param>
        public RuntimeField(Field field, object value, string data)
            : this(field, value)
        {
            this.Data = data;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeField" /> class.
        /// </summary>
        /// <param name="internalName">The SharePoint name.</param>
        /// <param name="value">The SharePoint value.</param>
        public RuntimeField(string internalName,  object value)
        {
            // Only the name and value are set; TypeAsString stays null and both flags stay false
            // unless a chaining overload sets them.
            this.InternalName = internalName;
            this.Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeField" /> class.
        /// </summary>
        /// <param name="internalName">The SharePoint name.</param>
        /// <param name="typeAsString">The field type as a string.</param>
        /// <param name="value">The SharePoint value.</param>
        public RuntimeField(string internalName, string typeAsString, object value)
            : this(internalName, value)
        {
            this.TypeAsString = typeAsString;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeField" /> class.
        /// </summary>
        /// <param name="internalName">Name of the internal.</param>
        /// <param name="value">The SharePoint value.</param>
        /// <param name="entityPropertyName">Name of the entity property.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="parentListRelativeUrl">The parent list relative URL.</param>
        public RuntimeField(string internalName, object value, string entityPropertyName, Guid id, string parentListRelativeUrl)
            : this(internalName, value)
        {
            // Id defaults to Guid.Empty in every other overload, so only this one links the field
            // to an image.
            this.EntityPropertyName = entityPropertyName;
            this.Id = id;
            this.ParentListRelativeUrl = parentListRelativeUrl;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeField" /> class.
        /// </summary>
        /// <param name="internalName">The SharePoint name.</param>
        /// <param name="typeAsString">The field type as a string.</param>
        /// <param name="readOnly">if set to <c>true</c> this field is read-only.</param>
        /// <param name="hidden">if set to <c>true</c> this field is hidden.</param>
        /// <param name="value">The SharePoint value.</param>
        public RuntimeField(string internalName, string typeAsString, bool readOnly, bool hidden, object value)
            : this(internalName, value)
        {
            this.TypeAsString = typeAsString;
            this.ReadOnly = readOnly;
            this.Hidden = hidden;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeField" /> class.
        /// </summary>
        /// <param name="displayName">Display name.</param>
        /// <param name="internalName">The SharePoint name.</param>
        /// <param name="typeAsString">The field type as a string.</param>
        /// <param name="readOnly">if set to <c>true</c> this field is read-only.</param>
        /// <param name="hidden">if set to <c>true</c> this field is hidden.</param>
        /// <param name="value">The SharePoint value.</param>
        /// <param name="data">The field data/value to include if applicable.</param>
        public RuntimeField(string displayName, string internalName, string typeAsString, bool readOnly, bool hidden, object value, string data)
            : this(internalName, typeAsString, readOnly, hidden, value)
        {
            this.DisplayName = displayName;
            this.Data = data;
        }
    }

    /// <summary>
    /// Helper for formatting Term GUIDs.
    /// </summary>
    public static class ParameterFormatter
    {
        #region Public Methods

        /// <summary>
        /// Returns a string of the term store identifier.
        /// </summary>
        /// <param name="termStoreId">The term store identifier.</param>
        /// <returns>a string of the term store identifier.</returns>
        public static string TermStoreId(string termStoreId)
        {
            // The term store id is inserted as given, without XML escaping, so it must already be
            // a plain identifier.
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "<termStoreId>{0}</termStoreId>", termStoreId);
        }

        /// <summary>
        /// Returns a string of the term set identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>a string of the term set identifier.</returns>
        public static string TermSetId(Guid id)
        {
            // A Guid formats in the default "D" form, for example
            // 00000000-0000-0000-0000-000000000000 with no braces, whatever the culture.
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "<termSetId>{0}</termSetId>", id);
        }

        /// <summary>
        /// Returns a string of the term identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>a string of the term identifier.</returns>
        public static string TermId(Guid id)
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "<termId>{0}</termId>", id);
        }

        /// <summary>
        /// Returns a string of the version.
        /// </summary>
        /// <param name="ver">The version.</param>
        /// <returns>a string of the version.</returns>
        public static string Version(int ver = 0)
        {
            // Version and Timestamp default to 0 and produce, for example, "<Version>0</Version>".
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "<Version>{0}</Version>", ver);
        }

        /// <summary>
        /// Returns a string of the timestamp.
        /// </summary>
        /// <param name="interval">The interval.</param>
        /// <returns>a string of the timestamp.</returns>
        public static string Timestamp(int interval = 0)
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "<timeStamp>{0}</timeStamp>", interval);
        }
        #endregion Public Methods
    }
    #region Class: StringFunctions
    /// <summary>
    /// Establishes methods for string functions.
    /// </summary>
    public class StringFunctions
    {
        /// <summary>
        /// Determines whether the specified expression is a valid guid.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>
        ///   <c>true</c> if the specified expression is guid; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsGUID(string expression)
        {
            if (expression != null)
            {
                // Accepts 8-4-4-4-12 hex groups with optional braces on either side on their own,
                // so "{...}" and "...}" both match; forms with no hyphens or with parentheses are
                // rejected.
                System.Text.RegularExpressions.Regex guidRegEx = new System.Text.RegularExpressions.Regex(@"^(\{{0,1}([0-9a-fA-F]){8}-([0-9a-fA-F]){4}-([0-9a-fA-F]){4}-([0-9a-fA-F]){4}-([0-9a-fA-F]){12}\}{0,1})$");

                return guidRegEx.IsMatch(expression);
            }

            // Null is treated as not a GUID instead of throwing.
            return false;
        }
    }
    #endregion
}
