/*
 * Edits a numeric initial value in one text box for a data field of type Decimal, Double, Integer
 * or Long. Value parses the trimmed text into the field's numeric type with the current culture,
 * and Update stores that parsed value in the field. Validate checks the text against a pattern for
 * that type. The focus handlers swap between an empty box and 0.
 */
using System.Windows.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework.Validation.K2RegExp;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
	/// <summary>
	/// Interaction logic for InitialValueNumeric2.xaml
	/// </summary>
	public partial class InitialValueNumeric2 : UserControl, IInitialValue
	{
		DataField _dataField;
		public InitialValueNumeric2()
		{
			
			InitializeComponent();

		}

		public DataField DataField
		{
			get { return _dataField; }
			set { _dataField = value; }
		}
		
		public object Value
		{
			get
			{
				// The trimmed text is written back into the box, so reading Value also changes the
				// shown text. An empty box yields null, as does any field type outside the four
				// cases.
				textBox.Text = textBox.Text.Trim();
				if (textBox.Text != string.Empty)
				{
					object val = null;
					switch (_dataField.Type)
					{
						case DataTypes.Decimal:
							val = decimal.Parse(textBox.Text);
							break;
						case DataTypes.Double:
							val = double.Parse(textBox.Text);
							break;
						case DataTypes.Integer:
							val = int.Parse(textBox.Text);
							break;
						case DataTypes.Long:
							val = long.Parse(textBox.Text);
							break;
					}

					return val;
				}
				else
					return null;
			}
			set
			{
				// When a field is attached, the box shows the field's own value, or 0 if that
				// value is null. The assigned value is used only when no field is set.
				if (_dataField != null)
				{
					if (_dataField.Value == null)
						textBox.Text = "0";
					else
						textBox.Text = _dataField.Value.ToString();
				}
				else
					textBox.Text = value.ToString();
			}
		}

		private void textBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			if (textBox.Text == string.Empty)
				textBox.Text = "0";
		}

		private void textBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			if (textBox.Text == "0")
				textBox.Text = string.Empty;
		}

		#region IInitialValue
		void IInitialValue.Update()
		{
			_dataField.Value = this.Value;
		}
		bool IInitialValue.Validate()
		{
			RegexValidationRule regex = new RegexValidationRule();
			switch (_dataField.Type)
			{
				case DataTypes.Decimal:
					{
						// Decimal and Double accept an optional sign, digits, and an optional
						// fraction after the culture's decimal separator, which is escaped for the
						// pattern. Integer and Long accept only a sign and digits, so 12.5 fails
						// for them.
						regex.RegexText = @"^[-+]?\d+(" + System.Text.RegularExpressions.Regex.Escape(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + @"\d+)?$";
						break;
					}
				case DataTypes.Double:
					{
						regex.RegexText = @"^[-+]?\d+(" + System.Text.RegularExpressions.Regex.Escape(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + @"\d+)?$";
						break;
					}
				case DataTypes.Integer:
					{
						regex.RegexText = @"^[-+]?\d+(\d+)?$";
						break;
					}
				case DataTypes.Long:
					{
						regex.RegexText = @"^[-+]?\d+(\d+)?$";
						break;
					}
			}

			regex.ErrorMessage = "Invalid value for " + _dataField.Type.ToString();
            regex.RegexOptions = System.Text.RegularExpressions.RegexOptions.IgnoreCase;
			System.Windows.Controls.ValidationResult result = regex.Validate(textBox.Text, System.Globalization.CultureInfo.CurrentCulture);
			if (result == System.Windows.Controls.ValidationResult.ValidResult)
				return true;
			else
				return false;
		}
		#endregion
    }

}
