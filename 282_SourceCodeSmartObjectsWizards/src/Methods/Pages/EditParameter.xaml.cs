/*
 * Provides a wizard page for editing a SmartObject method parameter's name, description and type.
 * Construction loads localized labels, builds a DataSet holding one "typeList" table of type names
 * and display names, and makes it the type combo's DataContext. The constructor that takes the
 * original display name records it, and HasNameChanged compares it with the current name field.
 * IsValid only requires the name to be non-empty. Dispose releases the DataSet, the Loaded handler
 * and the name field control.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using WizardFramework = SourceCode.Workflow.WizardFramework;
using Resources = SourceCode.SmartObjects.Wizards.Methods.Resources;
using SmoAuthoring = SourceCode.SmartObjects.Authoring;
using PropertyDefinitionType = SourceCode.SmartObjects.Authoring.PropertyDefinitionType;

namespace SourceCode.SmartObjects.Wizards.Methods.Pages
{
	public partial class EditParameter : WizardFramework.WizardPage
	{
		/// <summary>
		/// Holds the type table the combo binds to. This page owns it and disposes it in Dispose.
		/// </summary>
		private DataSet _set;
		private string propName;
		/// <summary>
		/// Stays null when the parameterless constructor is used, which makes HasNameChanged always
		/// return false.
		/// </summary>
		private string _paramOrigDispName;

		internal string PropName
		{
			get { return propName; }
			set { propName = value; }
		}

		public EditParameter(string origParamName)
			: base()
		{
			InitializeComponent();
			InitializeResources();
			_paramOrigDispName = origParamName;
			// The handler puts keyboard focus on the name field once the page is shown.
			Loaded += EditProperty_Loaded;
			propName = "";
			_set = new DataSet();
			DataTable table = CreatePropertyTypes();
			_set.Tables.Add(table);

			// The combo's bindings resolve against this DataSet, so the table must be added before
			// DataContext is set.
			TypeCombo.DataContext = _set;
			InfoBarContent = Methods.Resources.Resource.paramEditInfo;
		}

		public EditParameter()
			: base()
		{
			InitializeComponent();
			InitializeResources();
			Loaded += EditProperty_Loaded;
			propName = "";
			_set = new DataSet();
			DataTable table = CreatePropertyTypes();
			_set.Tables.Add(table);

			TypeCombo.DataContext = _set;
			InfoBarContent = Methods.Resources.Resource.paramEditInfo;
		}

		/// <summary>
		/// Each row pairs the enum name in the "name" column, such as "DateTime", with localized
		/// text in "displayname". Rows are added in a fixed order: DateTime, Decimal, Guid, Memo,
		/// MultiValue, Number, Text, YesNo, Date, Time.
		/// </summary>
		private DataTable CreatePropertyTypes()
		{
			DataTable table = new DataTable("typeList");
			table.Columns.Add("name");
			table.Columns.Add("displayname");
			DataRow row = table.NewRow();
			row[0] = PropertyDefinitionType.DateTime.ToString();
			row[1] = Methods.Resources.Resource.PropTypeDateTime;
			table.Rows.Add(row);
			row = table.NewRow();
			row[0] = PropertyDefinitionType.Decimal.ToString();
			row[1] = Methods.Resources.Resource.PropTypeDecimal;
			table.Rows.Add(row);
			row = table.NewRow();
			row[0] = PropertyDefinitionType.Guid.ToString();
			row[1] = Methods.Resources.Resource.PropTypeGuid;
			table.Rows.Add(row);
			row = table.NewRow();
			row[0] = PropertyDefinitionType.Memo.ToString();
			row[1] = Methods.Resources.Resource.PropTypeMemo;
			table.Rows.Add(row);
			row = table.NewRow();
			row[0] = PropertyDefinitionType.MultiValue.ToString();
			row[1] = Methods.Resources.Resource.PropTypeMultivalue;
			table.Rows.Add(row);
			row = table.NewRow();
			row[0] = PropertyDefinitionType.Number.ToString();
			row[1] = Methods.Resources.Resource.PropTypeNumber;
			table.Rows.Add(row);
			row = table.NewRow();
			row[0] = PropertyDefinitionType.Text.ToString();
			row[1] = Methods.Resources.Resource.PropTypeText;
			table.Rows.Add(row);
			row = table.NewRow();
			row[0] = PropertyDefinitionType.YesNo.ToString();
			row[1] = Methods.Resources.Resource.PropTypeYesNo;
			table.Rows.Add(row);
			row = table.NewRow();
			row[0] = PropertyDefinitionType.Date.ToString();
			row[1] = Methods.Resources.Resource.PropTypeDate;
			table.Rows.Add(row);
			row = table.NewRow();
			row[0] = PropertyDefinitionType.Time.ToString();
			row[1] = Methods.Resources.Resource.PropTypeTime;
			table.Rows.Add(row);
			return table;
		}

		private void InitializeResources()
		{
			PropNameText.Text = Methods.Resources.Resource.PropNameHead;
			PropDescText.Text = Methods.Resources.Resource.PropDescHead;
			PropTypeText.Text = Methods.Resources.Resource.PropTypeHead;
			NameText.InfoMessage = String.Empty;
		}

		private void EditProperty_Loaded(object sender, RoutedEventArgs e)
		{
			NameText.Focus();
		}

		private void Type_Changed(object sender, EventArgs e)
		{
		}

		#region |   Internal   |
		/// <summary>
		/// Returns true only when an original name exists and differs from the concatenated field
		/// parts of NameText. The comparison uses ==, so it is ordinal and case-sensitive, and "Id"
		/// versus "ID" counts as a change.
		/// </summary>
		internal bool HasNameChanged()
		{
			if (String.IsNullOrEmpty(_paramOrigDispName))
			{
				return false;
			}

			if (_paramOrigDispName == Common.ConcatFieldParts(NameText.K2Field))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// When the name is empty, the error is shown on the NameText control itself before
		/// returning false.
		/// </summary>
		internal bool IsValid()
		{
			if (NameText.IsEmpty)
			{
				ShowK2Error(NameText, Methods.Resources.Resource.ReqError);
				return false;
			}
			return true;
		}

		#endregion

		#region | IDisposable |
		/// <summary>
		/// The null checks allow this to run when fields were never created or were already
		/// cleared.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_set != null)
				{
					for (int i = 0; i < _set.Tables.Count; i++)
					{
						// Rows are cleared in every table before the DataSet is disposed, which
						// empties what the combo is bound to.
						_set.Tables[i].Rows.Clear();
					}
					_set.Dispose();
				}
				Loaded -= EditProperty_Loaded;
				if (NameText != null)
				{
					NameText.Dispose();
					// The control is disposed first and then detached from mainGrid, so it no
					// longer stays in the visual tree.
					if (mainGrid != null) mainGrid.Children.Remove(NameText);
				}
			}

			// These fields are nulled on both the disposing and the finalizer paths, and
			// base.Dispose runs last.
			propName = null;
			_paramOrigDispName = null;
			_set = null;
			NameText = null;
			base.Dispose(disposing);
		}
		#endregion

	}
}
