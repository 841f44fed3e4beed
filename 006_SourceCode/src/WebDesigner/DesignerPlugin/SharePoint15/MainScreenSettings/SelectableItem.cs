using System.ComponentModel;
using SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules;

namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings
{
    /// <summary>
    /// One SharePoint event in the settings screen's check list: whether it is ticked, its text and
    /// event type id, and the conditional start rule its link opens (with the link's title).
    /// </summary>
    public class SelectableItem : INotifyPropertyChanged
    {
        private bool _isSelected;
        private string _csrHyperLinkTitle;

        public SelectableItem(bool isSelected, string text, string value, string csrHyperLinkTitle, bool hyperlinkEnabled, ConditionalStartRule csrValue)
        {
            _isSelected = isSelected;
            Text = text;
            Value = value;
            _csrHyperLinkTitle = csrHyperLinkTitle;
            HyperlinkEnabled = hyperlinkEnabled;
            CsrValue = csrValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public string Text { get; private set; }
        public string Value { get; private set; }
        public bool HyperlinkEnabled { get; private set; }
        public ConditionalStartRule CsrValue { get; set; }

        public string CsrHyperLinkTitle
        {
            get { return _csrHyperLinkTitle; }
            set { _csrHyperLinkTitle = value; OnPropertyChanged("CsrHyperLinkTitle"); }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
