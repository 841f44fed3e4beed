/*
 * Holds one translation row: key, locale, value, source, description, optional template value and
 * description, and an internal line number set during parsing. GetDataTable builds an empty table
 * with matching string columns, and IsTemplate marks entries whose key is a GUID.
 */
using System;
using System.Data;

namespace SourceCode.SmartObjects.Services.Translation
{
    public class TranslationEntry
    {
        public TranslationEntry()
        { }

        public TranslationEntry(String key,
            String value,
            String locale,
            String source,
            String description,
            String templateValue = null,
            String templateDescription = null) : this()
        {
            this.Key = key;
            this.Value = value;
            this.Locale = locale;
            this.Source = source;
            this.Description = description;
            this.TemplateValue = templateValue;
            this.TemplateDescription = templateDescription;
        }

        public String Key { get; set; }

        public String Locale { get; set; }

        public String Value { get; set; }

        public String Source { get; set; }

        public String Description { get; set; }

        public String TemplateValue { get; set; }

        public String TemplateDescription { get; set; }

        /// <summary>
        /// Internal and set by CSVHandler.Parse to the 1-based record position.
        /// </summary>
        internal Int32 Line { get; set; }

        /// <summary>
        /// Column order is Key, Value, Locale, Source, Description, TemplateValue,
        /// TemplateDescription, which differs from the property order; Line gets no column.
        /// </summary>
        public static DataTable GetDataTable()
        {
            return new DataTable("TranslationTable")
            {
                Columns =
                {
                    { "Key", typeof(String) },
                    { "Value", typeof(String) },
                    { "Locale", typeof(String) },
                    { "Source", typeof(String) },
                    { "Description", typeof(String) },
                    { "TemplateValue", typeof(String) },
                    { "TemplateDescription", typeof(String) }
                }
            };
        }

        public Boolean IsTemplate()
        {
            Guid guidOutput = Guid.Empty;
            // Any form Guid.TryParse accepts counts, with or without braces or hyphens; a null key
            // returns false.
            return (Guid.TryParse(this.Key, out guidOutput));
        }
    }
}
