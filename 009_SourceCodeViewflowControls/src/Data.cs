/*
 * Models one named value of a process or activity instance, its audit history, and the UI element
 * that shows it. Setting Value tries to parse the text as XML. If that works, ValueContent becomes
 * a hyperlink button and IsXml becomes true; if not, ValueContent is a TextBlock with the text.
 * AuditValues holds other Data entries, and adding to it sets HasAuditValues, which
 * AuditTrailConverter reads. SetImage should run after DataType is set, because it picks the
 * embedded icon from DataType.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using SourceCode.Viewflow.Controls.Resources;

namespace SourceCode.Viewflow.Controls
{
    public class Data
    {
        #region Variables
        /// <summary>
        /// Only the most recently created element is kept here; each Value assignment creates a new
        /// one.
        /// </summary>
        private TextBlock _txbValue;
        private HyperlinkButton _linkValue;
        private string _value;
        private DataType _dataType;
        private ObservableCollection<Data> _auditValues;
        #endregion

        public Data()
        {
            // The handler is attached in the constructor so every later add is seen, and the
            // private setter keeps the collection from being swapped for one without the handler.
            this.AuditValues = new ObservableCollection<Data>();
            this.AuditValues.CollectionChanged += AuditValues_CollectionChanged;
        }

        void AuditValues_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // Only Add actions are handled. Removes and resets never clear HasAuditValues,
                    // so once it is true it stays true.
                    if (this.AuditValues.Count > 0)
                    {
                        this.HasAuditValues = true;
                    }
                    break;
            }
        }

        public void SetImage()
        {
            // Any other DataType leaves Icon as it was.
            if (this.DataType == DataType.DataField)
            {
                // The resource name must match the embedded resource path exactly, including
                // namespace and case.
                Stream iconStream = Assembly.GetExecutingAssembly().
                    GetManifestResourceStream("SourceCode.Viewflow.Controls.Resources.Datafield16.png");

                var bitmap = new BitmapImage();
                bitmap.SetSource(iconStream);
                this.Icon = bitmap;
            }
            else if (this.DataType == DataType.XmlField)
            {
                Stream iconStream = Assembly.GetExecutingAssembly().
                    GetManifestResourceStream("SourceCode.Viewflow.Controls.Resources.XMLData16.png");

                var bitmap = new BitmapImage();
                bitmap.SetSource(iconStream);
                this.Icon = bitmap;
            }
        }

        public int ID
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;

                // Check if XML and set appropriately.
                try
                {
                    // The parsed document is not used; parsing only tests the text. Plain text
                    // such as "42" is not well-formed XML, so it throws and goes to the catch, and
                    // so does a null value.
                    XDocument doc = XDocument.Parse(_value);
                    _linkValue = new HyperlinkButton();
                    _linkValue.Content = Resource.ViewXmlValue;
                    _linkValue.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    _linkValue.Margin = new System.Windows.Thickness(4, 0, 0, 0);
                    // Tag holds this Data, so code that receives the button can reach the item it
                    // belongs to.
                    _linkValue.Tag = this;
                    this.ValueContent = _linkValue;
                    this.IsXml = true;
                }
                catch // Could not parse XML, so it's just a TextBlock
                {
                    // IsXml is reset here, so assigning plain text after XML turns the flag off
                    // again.
                    this.IsXml = false;
                    _txbValue = new TextBlock();
                    _txbValue.Margin = new System.Windows.Thickness(4, 0, 0, 0);
                    _txbValue.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    _txbValue.Text = _value;
                    this.ValueContent = _txbValue;
                }
            }
        }

        public string ChangedBy
        {
            get;
            set;
        }

        public string ShortChangedBy
        {
            get
            {
                var shortname = string.Empty;

                if (ChangedBy != null)
                {
                    shortname = Regex.Replace(ChangedBy, @"(.*\\)(.*)", "$2");
                }
                return shortname;
            }
        }

        public string DateChanged
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates whether the data section is from the process data fields
        /// or xml fields
        /// </summary>
        public DataType DataType
        {
            get
            {
                return _dataType;
            }
            set
            {
                _dataType = value;
            }
        }

        /// <summary>
        /// Observable Collection of audit values for determining if it is audited or not.
        /// </summary>
        public ObservableCollection<Data> AuditValues
        {
            get
            {
                return _auditValues;
            }
            private set
            {
                _auditValues = value;
            }
        }

        /// <summary>
        /// Indicate if the value is a xml value.
        /// </summary>
        public bool IsXml
        {
            get;
            private set;
        }

        /// <summary>
        /// Determines if this Data object has any audit values of it.
        /// </summary>
        public bool HasAuditValues
        {
            get;
            private set;
        }

        /// <summary>
        /// Represents the icon that will display next to the Data object.
        /// </summary>
        public ImageSource Icon
        {
            get;
            set;
        }

        private FrameworkElement _valueContent;
        public FrameworkElement ValueContent
        {
            get
            {
                // Removes the content from the previous border, if it exists
                if (_valueContent.Parent is Border)
                {
                    ((Border)_valueContent.Parent).Child = null;
                }

                return _valueContent;
            }
            set
            {
                _valueContent = value;
            }
        }
    }
}
