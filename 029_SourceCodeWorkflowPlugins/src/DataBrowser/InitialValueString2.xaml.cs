/*
 * Edits a text initial value for a data field in a text box that is created in code and added as
 * the control's child. Validate accepts any text, and SetInitValueAvailability enables or disables
 * the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.Windows.Threading;
using SourceCode.Workflow.Authoring;
using Microsoft.Win32;


namespace SourceCode.Workflow.Plugins.DataBrowser
{
	/// <summary>
	/// Interaction logic for InitialValueString2.xaml
	/// </summary>
    public partial class InitialValueString2 : UserControl, IInitialValue
	{
		TextBox textBox;
		DataField _dataField;
		public InitialValueString2()
		{
			this.InitializeComponent();

			this.textBox = new TextBox();
			textBox.TextWrapping = System.Windows.TextWrapping.Wrap;
			Name = "InitialValueString2";
			
			if (_dataField != null && _dataField.Type == DataTypes.Binary)
				textBox.IsEnabled = false;

			AddChild(textBox);
		}
	
		public DataField DataField
		{
			get { return _dataField; }
			set { _dataField = value; }
		}

        public bool SetInitValueAvailability
        {
            set
            {
                this.textBox.IsEnabled = value;
            }
        }
		
		public string Value
		{
			get
			{
				return textBox.Text;
			}
			set
			{
				// For Binary fields, the text round-trips through bytes in the system default
				// encoding.
				if (_dataField.Type == DataTypes.Binary)
				{
					byte[] bytes = Encoding.Default.GetBytes(value);
					textBox.Text = Encoding.Default.GetString(bytes); 
				}
				else
				{
					textBox.Text = value.ToString();
				}
				
			}
		}

		#region IInitialValue
        void IInitialValue.Update()
        {
			// Binary fields store the text as bytes in the system default encoding; other types
			// store the text itself.
			if (_dataField.Type == DataTypes.Binary)
				_dataField.Value = Encoding.Default.GetBytes(this.Value);
			else 
				_dataField.Value  = this.Value;
        }

        bool IInitialValue.Validate()
        {
            return true;
        }
		#endregion
	}
}
