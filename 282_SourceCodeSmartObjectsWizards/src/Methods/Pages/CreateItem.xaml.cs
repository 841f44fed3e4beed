/*
 * Shows a WPF canvas that proposes a new parameter or property display name that does not clash
 * with existing ones. The constructor stores two lookup tables and the SmartObject method, then
 * sets which label is visible and fills the text box with a collision-free name.
 * GetUniqueDisplayValue tests a name against both tables' "displayname" column and against the
 * parameters of every method on the owning SmartObject. On a clash it appends "(1)" or raises a
 * trailing "(n)" number, then recurses. IsValidValue later rechecks the edited text against the
 * two tables only.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using SourceCode.SmartObjects.Authoring;
using Resources = SourceCode.SmartObjects.Wizards.Methods.Resources;

namespace SourceCode.SmartObjects.Wizards.Methods.Pages
{
	/// <summary>
	/// Interaction logic for CreateItem.xaml
	/// </summary>
	public partial class CreateItem : Canvas, IDisposable
	{
		private Workflow.VisualDesigners.WizardHost.ModalWindow _window;
		private PropertyMappingType _type;
		private DataTable _currentTable;
		private DataTable _otherTable;
		private SmartMethodDefinition _method;

		private bool _isDisposed;

		internal Workflow.VisualDesigners.WizardHost.ModalWindow Window
		{
			set { _window = value; }
		}

		internal SmartMethodDefinition Method
		{
			set { _method = value; }
		}

		public CreateItem(PropertyMappingType type, String value, DataTable table, DataTable table2, SmartMethodDefinition method)
		{
			InitializeComponent();
			_type = type;
			_currentTable = table;
			_otherTable = table2;
			// This must be assigned before SetInitialValue, because GetUniqueDisplayValue reads
			// _method.SmartObjectDefinition.
			_method = method;
			SetInitialValue(value);
			
			ParamName.Text = Methods.Resources.Resource.ParamName;
			PropName.Text = Methods.Resources.Resource.PropName;
		}

		private void SetInitialValue(String value)
		{
			// If the mapping type is neither Parameter nor Property, both labels keep their XAML
			// visibility and CreatedValue is not filled.
			if (_type == PropertyMappingType.Parameter)
			{
				ParamName.Visibility = Visibility.Visible;
				PropName.Visibility = Visibility.Collapsed;
				CreatedValue.Text = GetUniqueDisplayValue(value);
			}
			else if (_type == PropertyMappingType.Property)
			{
				ParamName.Visibility = Visibility.Collapsed;
				PropName.Visibility = Visibility.Visible;
				CreatedValue.Text = GetUniqueDisplayValue(value);
			}
		}

		/// <summary>
		/// Returns false when the typed text equals a displayname row in either table. Method
		/// parameters are not checked here.
		/// </summary>
		internal bool IsValidValue()
		{
			if (_currentTable.Select("displayname ='" + EscapeFilterValue(CreatedValue.Text) + "'").Length != 0)
			{
				return false;
			}
			if (_otherTable.Select("displayname ='" + EscapeFilterValue(CreatedValue.Text) + "'").Length != 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Doubles single quotes so the text stays one literal inside the DataTable.Select filter,
		/// for example O'Neil becomes O''Neil.
		/// </summary>
		private static String EscapeFilterValue(String value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Worked example: if "Name" is taken, the result is "Name(1)". If that is also taken, it
		/// becomes "Name(2)", and so on. Each recursive call reruns all three checks, so a returned
		/// name has passed every check.
		/// </summary>
		private String GetUniqueDisplayValue(String name)
		{
			if (_currentTable.Select("displayname ='" + EscapeFilterValue(name) + "'").Length != 0)
			{
				int i;
				int startIndex = name.LastIndexOf('(');
				int endIndex = name.LastIndexOf(')');
				
				// Only a numeric tail counts as a counter. "A(b)" gets "(1)" appended instead, and
				// anything after the last ')' is dropped, so "A(3)x" becomes "A(4)".
				if (startIndex > -1 && endIndex > startIndex && name.Length >= 2 && 
					Int32.TryParse(name.Substring(startIndex + 1, endIndex - startIndex - 1), out i))
				{
					i++;
					name = name.Substring(0, startIndex) + "(" + i + ")";
					name = GetUniqueDisplayValue(name);
				}
				else
				{
					name += "(1)";
					name = GetUniqueDisplayValue(name);
				}
			}

			if (_otherTable.Select("displayname ='" + EscapeFilterValue(name) + "'").Length != 0)
			{
				int i;
				int startIndex = name.LastIndexOf('(');
				int endIndex = name.LastIndexOf(')');

				if (startIndex > -1 && endIndex > startIndex && name.Length >= 2 &&
					Int32.TryParse(name.Substring(startIndex + 1, endIndex - startIndex - 1), out i))
				{
					i++;
					name = name.Substring(0, startIndex) + "(" + i + ")";
					name = GetUniqueDisplayValue(name);
				}
				else
				{
					name += "(1)";
					name = GetUniqueDisplayValue(name);
				}
			}

			SmartObjectDefinition smartObject = _method.SmartObjectDefinition;
			// The loop keeps going after a rename, so any later methods are checked against the
			// new name.
			for (int tableIndex = 0; tableIndex < smartObject.Methods.Count; tableIndex++)
			{
				if (smartObject.Methods[tableIndex].Parameters.ContainsDisplayName(name))
				{
					int i;
					int startIndex = name.LastIndexOf('(');
					int endIndex = name.LastIndexOf(')');

					if (startIndex > -1 && endIndex > startIndex && name.Length >= 2 &&
						Int32.TryParse(name.Substring(startIndex + 1, endIndex - startIndex - 1), out i))
					{
						i++;
						name = name.Substring(0, startIndex) + "(" + i + ")";
						name = GetUniqueDisplayValue(name);
					}
					else
					{
						name += "(1)";
						name = GetUniqueDisplayValue(name);
					}
				}
			}

			return name;
		}

		#region | IDisposable Members |

		/// <summary>
		/// The finalizer path only drops references, so it is safe to run without managed cleanup.
		/// </summary>
		~CreateItem()
		{
			Dispose(false);
			_isDisposed = true;
		}

		/// <summary>
		/// Guarded by _isDisposed, so repeated calls do nothing after the first.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
				return;

			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Only the window and current-table references are released. The tables themselves are not
		/// disposed here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			_window = null;
			_currentTable = null;
		}

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}
		#endregion
	}
}
