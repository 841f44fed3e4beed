/*
 * Wraps a read-only text box and a "..." button in a one-row grid so that a SmartObject is picked
 * through the box's context browser instead of being typed. When the box is about to add a
 * SmartObject field part, the handler reads the part's text and multi-line description to set both
 * a display name and a SmartObject name, then notifies any SelectionChanged subscriber. Setting
 * SmartObjectDisplayName directly also rewrites what the box shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public class JalteTecObjectPicker : UserControl
    {
        private string _smartObjectDisplayName = null;
        /// <summary>
        /// Public delegate field rather than an event; it is invoked with null event arguments.
        /// </summary>
        public SelectionChangedEventHandler SelectionChanged;
        #region Fields(5)

        private K2TextBox _txtInput;
        private Button _btnEllipses ;
        private bool _isRequired;

        #endregion Fields

        #region Constructors(1)

        public JalteTecObjectPicker()
        {
            InitializeControls();
        }

        #endregion Constructors
        #region Properties(3)
        public string SmartObjectName { get; set; }
        
        public string SmartObjectDisplayName
        {
            get
            {
               return _smartObjectDisplayName; 
            }
            // Each assignment clears the box and shows the value as a single value part, so the
            // shortening steps in the part handler redraw the box several times.
            set 
            {
                _txtInput.Clear();
                _txtInput.K2Field = new K2Field(new ValueTypePart(value));
                _smartObjectDisplayName = value;
            }
        }
        #endregion Properties

        /// <summary>
        /// Initializes the controls.
        /// </summary>
        private void InitializeControls()
        {
            Grid _mainGrid = new Grid()
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            _mainGrid.RowDefinitions.Add(new RowDefinition()
            {
                Name = "row1",                
                MaxHeight = 24
            });
            _mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Name = "column1" });
            // The fixed 30-pixel column holds the 25-pixel-wide button; the first column takes the
            // remaining width.
            _mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Name = "column2", Width = new GridLength(30) });
            this.AddChild(_mainGrid);

            _txtInput = new K2TextBox()
            {
                Name = "txtInput",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            Grid.SetRow(_txtInput, 0);
            Grid.SetColumn(_txtInput, 0);
            _txtInput.Visibility = Visibility.Visible;
            _txtInput.AddingFieldPart += new AddingPartHandler(_txtInput_AddingFieldPart);

            // Typing is disabled, so the box's content comes only from added field parts or the
            // display-name setter.
            _txtInput.AllowUserInput = false;
 
            _btnEllipses = new Button()
            {
                Name = "btnEllipses",
                Content = "...",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Width = 25
            };
            Grid.SetRow(_btnEllipses, 0);
            Grid.SetColumn(_btnEllipses, 1);
            _btnEllipses.Visibility = Visibility.Visible;
            _mainGrid.Children.Add(_txtInput);
            _mainGrid.Children.Add(_btnEllipses);
            _txtInput.ContextBrowserButton = _btnEllipses;
            
        }

        /// <summary>
        /// Handles only SmartObjectFieldPart; other part types skip the block, and the handler
        /// returns false in every case.
        /// </summary>
        private bool _txtInput_AddingFieldPart(object sender, K2FieldPart part)
        {
            if (part.GetType() == typeof(SmartObjectFieldPart))
            {
                // Splitting on the newline characters with RemoveEmptyEntries keeps a CR-LF pair
                // from producing empty lines; the code reads the first three lines.
                List<string> parts = part.Description.Split(Environment.NewLine.ToCharArray(),StringSplitOptions.RemoveEmptyEntries).ToList();
                SmartObjectDisplayName = part.Text;
                // A non-empty value after the colon on the second line removes the last dotted
                // segment of the name, and a non-empty third-line value that ends the name removes
                // one more first: text "A.B.C" with third-line value "C" becomes "A.B", then "A".
                if (!string.IsNullOrEmpty(parts[1].Substring(parts[1].IndexOf(":") + 1, parts[1].Length - parts[1].IndexOf(":") - 1).Trim()))
                {
                    if (!string.IsNullOrEmpty(parts[2].Substring(parts[2].IndexOf(":") + 1, parts[2].Length - parts[2].IndexOf(":") - 1).Trim()))
                    {
                        var displayParentName = parts[2].Substring(parts[2].IndexOf(":") + 1, parts[2].Length - parts[2].IndexOf(":") - 1).Trim();
                        if(SmartObjectDisplayName.EndsWith(displayParentName))
                        {
                            SmartObjectDisplayName = SmartObjectDisplayName.Substring(0,SmartObjectDisplayName.LastIndexOf('.'));
                        }
                    }
                    SmartObjectDisplayName = SmartObjectDisplayName.Substring(0,SmartObjectDisplayName.LastIndexOf('.'));
                }
                
                // remove any trailing periods
                SmartObjectDisplayName = SmartObjectDisplayName.Trim(new char[] { '.' });


                // The SmartObject name is the first line's text after its first colon, trimmed: "
                // x : Orders " gives "Orders"; a line with no colon is kept whole, trimmed.
                string un = parts.First();
                SmartObjectName =
                un.Substring(un.IndexOf(":") + 1, un.Length - un.IndexOf(":") - 1).Trim();
                if (SelectionChanged != null)
                {
                    SelectionChanged.Invoke(this, null);
                }
            }
            return false;
        }
        public K2TextBox txtInput
        {
            get { return _txtInput; }
        }
        public Button btnEllipses
        {
            get { return _btnEllipses; }
        }
      

        public bool IsRequired
        {
            get{
                return _isRequired;
            }
            set
            {
                // The required flag is passed to the text box as well as stored here.
                if(_txtInput!=null)
                {
                 _txtInput.IsRequired = value;
                }
                _isRequired = value;
            }
        }
    }
    
}
