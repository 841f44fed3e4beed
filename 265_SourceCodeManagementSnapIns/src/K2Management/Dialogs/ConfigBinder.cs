/*
 * Binds one TextBox, ComboBox, CheckBox or NumericUpDown to one named property of a WMI
 * ManagementObject, and ignores any other control type. Load reads the property, keeps it as the
 * original value and fills the control, passing text through the optional converter. Validate
 * flags empty text controls and then recomputes SettingChanged against that original. Save writes
 * the property back only when the control's value differs from it. Load must run first, or there
 * is no original value to compare against.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Security;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using SourceCode.Management.SnapIns.Controls;

namespace SourceCode.Management.SnapIns.K2Management.Dialogs
{
	public class ConfigBinder
	{
		/// <summary>
		/// Optional. OnGetValue shapes the stored value for display, and OnSetValue turns control
		/// text back into stored form; if either throws, the value is used unchanged.
		/// </summary>
		private IValueConverter _converter;
		private Control _control;
		private string _settingName;
		private string _errorMessage;
		/// <summary>
		/// Set only by Load, and only when the property is non-null. While it is null,
		/// CheckForChange does nothing, and Save compares against an empty string because
		/// Convert.ToString(null) returns one.
		/// </summary>
		private object _originalValue;
		/// <summary>
		/// Target type for Convert.ChangeType when text is saved; the shortest constructor sets it
		/// to String.
		/// </summary>
		private Type _dataType;

		public ConfigBinder(Control control, string settingName, string errorMessage)
			: this(control, settingName, errorMessage, typeof(String))
		{ }

		public ConfigBinder(Control control, string settingName, string errorMessage, Type dataType)
			: this(control, settingName, errorMessage, dataType, null)
		{ }

		public ConfigBinder(Control control, string settingName, string errorMessage, Type dataType, IValueConverter converter)
		{
			_control = control;
			_settingName = settingName;
			_errorMessage = errorMessage;
			_dataType = dataType;
			_converter = converter;
		}

		private object GetValue(object value)
		{
			if (_converter != null)
			{
				try
				{
					return _converter.OnGetValue(value);
				}
				catch (Exception)
				{
				}
			}

			return value;
		}

		private object SetValue(object value)
		{
			if (_converter != null)
			{
				try
				{
					return _converter.OnSetValue(value);
				}
				catch (Exception)
				{
				}
			}

			return value;
		}

		private void CheckForChange()
		{
			// With no loaded value there is nothing to compare, so SettingChanged keeps whatever
			// it held before.
			if (_originalValue == null)
				return;

			if (_control is TextBox)
			{
				var txt = (TextBox)_control;
				// Text values are compared in string form after converting back with OnSetValue;
				// for example, an original of 30 and text "30" with no converter count as
				// unchanged.
				if (SetValue(txt.Text).ToString() != _originalValue.ToString())
				{
					SettingChanged = true;
				}
				else
				{
					SettingChanged = false;
				}
			}
			else if (_control is ComboBox)
			{
				var cbo = (ComboBox)_control;
				if (SetValue(cbo.Text).ToString() != _originalValue.ToString())
				{
					SettingChanged = true;
				}
				else
				{
					SettingChanged = false;
				}
			}
			else if (_control is CheckBox)
			{
				var chk = (CheckBox)_control;
				if (chk.Checked != Convert.ToBoolean(_originalValue))
				{
					SettingChanged = true;
				}
				else
				{
					SettingChanged = false;
				}
			}
			else if (_control is NumericUpDown)
			{
				var num = (NumericUpDown)_control;
				if (num.Value != Convert.ToDecimal(_originalValue))
				{
					SettingChanged = true;
				}
				else
				{
					SettingChanged = false;
				}
			}
		}

		public void Load(ManagementObject management)
		{
			var value = management[_settingName];
			// A null property leaves both the control and _originalValue untouched.
			if (value != null)
			{
				_originalValue = value;

				if (_control is TextBox)
				{
					var txt = (TextBox)_control;
					txt.Text = GetValue(_originalValue).ToString();
				}
				else if (_control is ComboBox)
				{
					var cbo = (ComboBox)_control;
					cbo.Text = GetValue(_originalValue).ToString();
				}
				else if (_control is CheckBox)
				{
					var chk = (CheckBox)_control;
					// CheckBox and NumericUpDown bypass the converter and convert the raw value
					// directly.
					chk.Checked = System.Convert.ToBoolean(_originalValue);
				}
				else if (_control is NumericUpDown)
				{
					var num = (NumericUpDown)_control;
					num.Value = Convert.ToDecimal(_originalValue);
				}
			}
		}

		/// <summary>
		/// Performs the validation.
		/// </summary>
		/// <param name="errors">The errors.</param>
		public void Validate(List<ValidationContentError> errors)
		{
			// Only empty text in a TextBox or ComboBox adds an error; CheckBox and NumericUpDown
			// always pass.
			bool addError = false;
			if (_control is TextBox)
			{
				var txt = (TextBox)_control;
				if (String.IsNullOrEmpty(txt.Text))
				{
					addError = true;
				}
			}
			else if (_control is ComboBox)
			{
				var cbo = (ComboBox)_control;
				if (String.IsNullOrEmpty(cbo.Text))
				{
					addError = true;
				}
			}

			if (addError)
			{
				errors.Add(new ValidationContentError(_control, _errorMessage));
			}

			// Validation also refreshes SettingChanged, so read that property after calling
			// Validate.
			CheckForChange();
		}

		public void Save(ManagementObject management)
		{
			if (_control is TextBox)
			{
				var txt = (TextBox)_control;
				string value = !String.IsNullOrEmpty(txt.Text) ? SetValue(txt.Text).ToString() : String.Empty;

				// The property is set only when the string forms differ, so an unchanged field is
				// never written.
				if (value != Convert.ToString(_originalValue))
				{
					management[_settingName] = Convert.ChangeType(value, _dataType);
				}
			}
			else if (_control is ComboBox)
			{
				var cbo = (ComboBox)_control;
				string value = !String.IsNullOrEmpty(cbo.Text) ? SetValue(cbo.Text).ToString() : String.Empty;

				if (value.ToString() != Convert.ToString(_originalValue))
				{
					management[_settingName] = Convert.ChangeType(value, _dataType);
				}
			}
			else if (_control is CheckBox)
			{
				var chk = (CheckBox)_control;
				bool value = chk.Checked;
				if (value != Convert.ToBoolean(_originalValue))
				{
					management[_settingName] = value;
				}
			}
			else if (_control is NumericUpDown)
			{
				var num = (NumericUpDown)_control;
				var value = num.Value;
				if (value != Convert.ToDecimal(_originalValue))
				{
					management[_settingName] = value;
				}
			}
		}

		public bool SettingChanged { get; set; }
	}
}
