/*
 * Serializes form and view listings into XML strings or XmlDocuments. Each GetXml writes into a
 * StringBuilder through an XmlWriter from XmlHelper.CreateXmlWriter, and returns the builder's
 * text once the writer is disposed. Each GetXmlDocument parses that text through
 * XmlHelper.CreateXmlDocument. Forms and views share one element shape: Guid and Version
 * attributes, Name and Description as CDATA children, and a CheckOut element. The explorer
 * overloads wrap every item in a Forms or Views root.
 */
using System.Text;
using System.Xml;
using SourceCode.Forms.Management;

namespace SourceCode.Forms.Utilities
{
    public static class XmlBuilder
    {
        #region FormExplorer
        /// <summary>
        /// Writes a Forms root with one Form element per entry in explorer.Forms, in enumeration
        /// order; an empty collection gives a root with no children.
        /// </summary>
        public static string GetXml(FormExplorer explorer)
        {
            StringBuilder builder = new StringBuilder();
            // The writer must be disposed before builder.ToString() runs, so that everything it
            // wrote has reached the builder.
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(builder))
            {
                writer.WriteStartElement("Forms");

                foreach (FormInfo form in explorer.Forms)
                {
                    writer.WriteStartElement("Form");
                    // Guid is lowercased and Version is written with the "0.0" format string, so
                    // the same values always give the same attribute text.
                    writer.WriteAttributeString("Guid", form.Guid.ToString().ToLower());
                    writer.WriteAttributeString("Version", form.Version.ToString("0.0"));

                    writer.WriteStartElement("Name");
                    // CDATA lets the name hold characters such as < or & without entity escaping.
                    writer.WriteCData(form.Name);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Description");
                    writer.WriteCData(form.Description);
                    writer.WriteEndElement();

                    writer.WriteStartElement("CheckOut");
                    // Boolean ToString gives "True" or "False"; lowercasing it yields "true" or
                    // "false".
                    writer.WriteAttributeString("IsCheckedOut", form.IsCheckedOut.ToString().ToLower());
                    // CheckedOutBy is written only for checked-out forms; otherwise CheckOut
                    // carries just its attribute.
                    if (form.IsCheckedOut)
                    {
                        writer.WriteCData(form.CheckedOutBy);
                    }
                    writer.WriteEndElement();

                    // Closes Form; the EndElement after the loop closes Forms.
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Builds the string first and then parses it, so the document holds the same markup GetXml
        /// returns.
        /// </summary>
        public static XmlDocument GetXmlDocument(FormExplorer explorer)
        {
            return XmlHelper.CreateXmlDocument(GetXml(explorer));
        }

        /// <summary>
        /// Writes the same Form element as each item in the explorer listing, but as the root of
        /// its own document.
        /// </summary>
        public static string GetXml(FormInfo form)
        {
            StringBuilder builder = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(builder))
            {
                writer.WriteStartElement("Form");
                writer.WriteAttributeString("Guid", form.Guid.ToString().ToLower());
                writer.WriteAttributeString("Version", form.Version.ToString("0.0"));

                writer.WriteStartElement("Name");
                writer.WriteCData(form.Name);
                writer.WriteEndElement();

                writer.WriteStartElement("Description");
                writer.WriteCData(form.Description);
                writer.WriteEndElement();

                writer.WriteStartElement("CheckOut");
                writer.WriteAttributeString("IsCheckedOut", form.IsCheckedOut.ToString().ToLower());
                if (form.IsCheckedOut)
                {
                    writer.WriteCData(form.CheckedOutBy);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
            return builder.ToString();
        }

        public static XmlDocument GetXmlDocument(FormInfo form)
        {
            return XmlHelper.CreateXmlDocument(GetXml(form));
        }
        #endregion

        #region ViewExplorer
        /// <summary>
        /// Mirrors the Forms listing, writing a Views root with one View element per entry in
        /// explorer.Views.
        /// </summary>
        public static string GetXml(ViewExplorer explorer)
        {
            StringBuilder builder = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(builder))
            {
                writer.WriteStartElement("Views");

                foreach (ViewInfo view in explorer.Views)
                {
                    writer.WriteStartElement("View");
                    writer.WriteAttributeString("Guid", view.Guid.ToString().ToLower());
                    writer.WriteAttributeString("Version", view.Version.ToString("0.0"));

                    writer.WriteStartElement("Name");
                    writer.WriteCData(view.Name);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Description");
                    writer.WriteCData(view.Description);
                    writer.WriteEndElement();

                    writer.WriteStartElement("CheckOut");
                    writer.WriteAttributeString("IsCheckedOut", view.IsCheckedOut.ToString().ToLower());
                    // As for forms, the checked-out user is written only when IsCheckedOut is
                    // true.
                    if (view.IsCheckedOut)
                    {
                        writer.WriteCData(view.CheckedOutBy);
                    }
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Parses the Views string from GetXml, so both stay in step.
        /// </summary>
        public static XmlDocument GetXmlDocument(ViewExplorer explorer)
        {
            return XmlHelper.CreateXmlDocument(GetXml(explorer));
        }

        /// <summary>
        /// Writes a single view as a root View element, in the same shape as each item of the Views
        /// listing.
        /// </summary>
        public static string GetXml(ViewInfo view)
        {
            StringBuilder builder = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(builder))
            {
                writer.WriteStartElement("View");
                writer.WriteAttributeString("Guid", view.Guid.ToString().ToLower());
                writer.WriteAttributeString("Version", view.Version.ToString("0.0"));

                writer.WriteStartElement("Name");
                writer.WriteCData(view.Name);
                writer.WriteEndElement();

                writer.WriteStartElement("Description");
                writer.WriteCData(view.Description);
                writer.WriteEndElement();

                writer.WriteStartElement("CheckOut");
                writer.WriteAttributeString("IsCheckedOut", view.IsCheckedOut.ToString().ToLower());
                if (view.IsCheckedOut)
                {
                    writer.WriteCData(view.CheckedOutBy);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Parses the single-view string from GetXml(ViewInfo).
        /// </summary>
        public static XmlDocument GetXmlDocument(ViewInfo view)
        {
            return XmlHelper.CreateXmlDocument(GetXml(view));
        }
        #endregion
    }
}
