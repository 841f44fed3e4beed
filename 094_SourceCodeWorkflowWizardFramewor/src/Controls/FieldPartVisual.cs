/*
 * Shows a K2FieldPart as a styled text label and keeps the part's FormattingOptions string in step
 * with the label's font. Data moves the part to and from XML through SerializationInfoProvider.
 * Reading Data saves the held part to text. Writing Data loads a part from text and replaces the
 * held part when the result is a K2FieldPart. SetFontFormattingOption changes one font setting on
 * the label and rewrites the matching marker (<b>, <i>, <u>, <font:...>, <size:...>) in
 * FormattingOptions, so a K2FieldPart must be assigned before it is called.
 */
namespace SourceCode.Workflow.WizardFramework.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Windows.Controls;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design;
    using System.IO;
    using System.Windows.Media;

    public class FieldPartVisual : TextBlock
    {
        #region Enum

        /// <summary>
        /// Selects which font setting SetFontFormattingOption changes; each member maps to one
        /// marker in the part's FormattingOptions string.
        /// </summary>
        public enum FontFormattingType
        {
            Bold,
            Family,
            Italic,
            Size,
            Underline
        }

        #endregion

        #region Global Variables

        /// <summary>
        /// Last text produced by the getter or given to the setter; Data returns it unchanged while
        /// no part is held.
        /// </summary>
        private string _data;
        /// <summary>
        /// The part being shown; Data and K2FieldPart share it, and the formatting methods edit its
        /// FormattingOptions in place.
        /// </summary>
        private K2FieldPart _field;

        #endregion

        public FieldPartVisual()
        {
            // Default look for each new label: a fixed font, white text on a fixed solid
            // background, centred vertically with small horizontal padding. Formatting calls later
            // override the font parts of this.
            FontFamily = new System.Windows.Media.FontFamily("Arial");
            FontSize = 11;
            FontWeight = System.Windows.FontWeights.Normal;
            SnapsToDevicePixels = true;
            Foreground = Brushes.White;
            VerticalAlignment = System.Windows.VerticalAlignment.Center;
            Padding = new System.Windows.Thickness(5, 1, 5, 1);
            Background = new SolidColorBrush(Color.FromRgb(109, 180, 63));

        }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public string Data
        {
            get 
            {
                // While a part is held, the text is regenerated on every read, so it follows later
                // edits to the part; with no part, the last text given to the setter is returned.
                if (_field != null)
                {
                    // The provider is built from the part's own container and is disposed once the
                    // save finishes.
                    using (SerializationInfoProvider provider = new SerializationInfoProvider(_field.Container))
                    {
                        StringBuilder sb = new StringBuilder();
                        StringWriter stringWriter = null;

                        try
                        {
                            stringWriter = new StringWriter(sb);
                            provider.Save(_field, stringWriter);
                            _data = sb.ToString();
                            // Strips the utf-16 XML declaration that a StringWriter-based save
                            // writes, so the text starts at the root element; the setter later
                            // turns this text into UTF-8 bytes.
                            _data = _data.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "");
                        }
                        finally
                        {
                            stringWriter.Close();
                        }
                    }
                }

                return _data; 
            }
            set 
            {
                // The raw text is stored first, so a later read with no part still returns it.
                // Null or empty text skips loading and leaves the current part as it is.
                _data = value;

                if(!String.IsNullOrEmpty(_data))
                {
                    MemoryStream memoryStream = null;
                    // Uses the held part's container when there is one, otherwise passes a null
                    // container.
                    using (SerializationInfoProvider provider = new SerializationInfoProvider(_field!= null ? _field.Container : null))
                    {

                        try
                        {
                            memoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(_data));
                            object obj = provider.Load(memoryStream);

                            // When the loaded object is not a K2FieldPart, the previous part is
                            // kept while _data already holds the new text.
                            if (obj is K2FieldPart)
                            {
                                _field = obj as K2FieldPart;
                            }
                        }
                        finally
                        {
                            memoryStream.Close();
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Hidden from designer serialization, so the designer does not write the part object
        /// itself; Data carries its serialized form.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public K2FieldPart K2FieldPart
        {
            get { return _field; }
            set { _field = value; }
        }

        public void SetFontFormattingOption(FontFormattingType formattingType)
        {
            // A null value makes Bold, Italic and Underline toggle their current state.
            SetFontFormattingOption(formattingType, null);
        }

        /// <summary>
        /// Sets the font formatting option.
        /// </summary>
        /// <param name="formattingType">Type of the formatting.</param>
        public void SetFontFormattingOption(FontFormattingType formattingType, object value)
        {
            // Each case updates the visual property and its marker together, removing the old
            // marker before adding the new one. As long as FormattingOptions is only edited here,
            // it holds at most one copy of each marker.
            switch (formattingType)
            {
                case FontFormattingType.Bold:
                    {
                        // With no value the setting toggles. An existing <b> is removed (every
                        // copy) and the weight set to Normal; otherwise <b> is appended and the
                        // weight set to Bold. Example: "<i>" becomes "<i><b>".
                        if (value == null)
                        {
                            if (K2FieldPart.FormattingOptions != null && K2FieldPart.FormattingOptions.Contains("<b>"))
                            {
                                K2FieldPart.FormattingOptions = K2FieldPart.FormattingOptions.Replace("<b>", "");
                                FontWeight = System.Windows.FontWeights.Normal;
                            }
                            else
                            {
                                // Appending to a null FormattingOptions gives just "<b>", since
                                // string concatenation treats null as empty.
                                K2FieldPart.FormattingOptions += "<b>";
                                FontWeight = System.Windows.FontWeights.Bold;
                            }
                        }
                        else
                        {
                            // An explicit value must be a FontWeight. The marker is rebuilt from
                            // it, so any weight other than Bold, such as SemiBold, leaves no <b>
                            // marker.
                            FontWeight = (System.Windows.FontWeight)value;

                            if (!String.IsNullOrEmpty(K2FieldPart.FormattingOptions))
                            {
                                K2FieldPart.FormattingOptions = K2FieldPart.FormattingOptions.Replace("<b>", "");
                            }

                            if (FontWeight.Equals(System.Windows.FontWeights.Bold))
                            {
                                K2FieldPart.FormattingOptions += "<b>";
                            }
                        }
                        break;
                    }
                case FontFormattingType.Family:
                    {
                        // value must be non-null; its ToString text becomes both the font family
                        // name and the marker text.
                        this.FontFamily = new System.Windows.Media.FontFamily(value.ToString());

                        if (K2FieldPart.FormattingOptions != null && K2FieldPart.FormattingOptions.Contains("<font"))
                        {
                            // Removes the first font marker, from "<font" through the next ">".
                            // Example: in "<b><font:Arial>" start is 3 and end is 14, so 12
                            // characters go, leaving "<b>".
                            int start = K2FieldPart.FormattingOptions.IndexOf("<font");
                            int end = K2FieldPart.FormattingOptions.IndexOf(">", start + 1);

                            K2FieldPart.FormattingOptions = K2FieldPart.FormattingOptions.Remove(start, end - start + 1);
                        }
                        // The new marker is appended at the end, so the order of markers in the
                        // string shifts as settings change.
                        K2FieldPart.FormattingOptions += "<font:" + value + ">";
                        break;
                    }
                case FontFormattingType.Italic:
                    {
                        if (value == null)
                        {
                            // Same toggle rule as Bold, using the <i> marker and FontStyle.
                            if (K2FieldPart.FormattingOptions != null && K2FieldPart.FormattingOptions.Contains("<i>"))
                            {
                                K2FieldPart.FormattingOptions = K2FieldPart.FormattingOptions.Replace("<i>", "");
                                FontStyle = System.Windows.FontStyles.Normal;
                            }
                            else
                            {

                                K2FieldPart.FormattingOptions += "<i>";
                                FontStyle = System.Windows.FontStyles.Italic;
                            }
                        }
                        else
                        {
                            // An explicit value must be a FontStyle; only Italic puts the marker
                            // back, so Oblique leaves none.
                            FontStyle = (System.Windows.FontStyle)value;

                            if (!String.IsNullOrEmpty(K2FieldPart.FormattingOptions))
                            {
                                K2FieldPart.FormattingOptions = K2FieldPart.FormattingOptions.Replace("<i>", "");
                            }

                            if (FontStyle.Equals(System.Windows.FontStyles.Italic))
                            {
                                K2FieldPart.FormattingOptions += "<i>";
                            }
                        }
                        break;
                    }
                case FontFormattingType.Size:
                    {
                        // The size comes either as text, parsed by double.Parse under the current
                        // culture, or as a boxed double for the cast below.
                        if (value.GetType().Equals(typeof(string)))
                        {
                            FontSize = double.Parse(value.ToString());
                        }
                        else
                        {
                            FontSize = (double)value;
                        }

                        if (K2FieldPart.FormattingOptions != null && K2FieldPart.FormattingOptions.Contains("<size"))
                        {
                            // Same first-marker removal as the font case. Example: in
                            // "<size:11><b>" start is 0 and end is 8, so 9 characters go, leaving
                            // "<b>".
                            int start = K2FieldPart.FormattingOptions.IndexOf("<size");
                            int end = K2FieldPart.FormattingOptions.IndexOf(">", start + 1);

                            K2FieldPart.FormattingOptions = K2FieldPart.FormattingOptions.Remove(start, end - start + 1);
                        }

                        // The marker uses the value as passed, so the string "12" and the double
                        // 12 both give "<size:12>".
                        K2FieldPart.FormattingOptions += "<size:" + value + ">";
                        break;
                    }
                case FontFormattingType.Underline:
                    {
                        // Underline defaults to on. With no value it turns off only when a <u>
                        // marker already exists, which makes null a toggle. A non-null value is
                        // parsed as a bool from its text, so true, "True" and "false" are all
                        // accepted.
                        bool enableU = true;
                        if (value == null)
                        {
                            if (K2FieldPart.FormattingOptions != null && K2FieldPart.FormattingOptions.Contains("<u>"))
                            {
                                enableU = false;
                            }
                        }
                        else
                        {
                            enableU = bool.Parse(value.ToString());
                        }

                        if (!String.IsNullOrEmpty(K2FieldPart.FormattingOptions))
                        {
                            // The <u> marker and underline decorations are cleared before the
                            // chosen state is applied again; this clearing runs only when
                            // FormattingOptions is non-empty.
                            K2FieldPart.FormattingOptions = K2FieldPart.FormattingOptions.Replace("<u>", "");

                            for (int i = 0; i < TextDecorations.Count; i++)
                            {
                                if (TextDecorations[i].Location == System.Windows.TextDecorationLocation.Underline)
                                {
                                    TextDecorations.Remove(TextDecorations[i]);
                                }
                            }
                        }

                        if (enableU)
                        {
                            K2FieldPart.FormattingOptions += "<u>";
                            System.Windows.TextDecoration newDecoration = new System.Windows.TextDecoration();
                            newDecoration.Location = System.Windows.TextDecorationLocation.Underline;
                            TextDecorations.Add(newDecoration);
                        }
                        // Asks for a redraw once the decoration collection has changed.
                        this.InvalidateVisual();
                        break;
                    }
            }
        }
    }
}
