using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using SourceCode.Workflow.WizardFramework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.VisualDesigners.Properties;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.SmartObjects.VisualDesigners
{
	/// <summary>
	/// Interaction logic for EditProperty.xaml
	/// </summary>
	public partial class EditProperty : WizardPage
	{
		private DataSet _set;
		private string _propName;
		private string _propOrigDispName;
		private string _propOrigType;

		/// <summary>
		/// Constructor that tunes the designer layout based on the parameters
		/// </summary>
		/// <param name="isAdvanced">bool that represents if the designer is for and adv SO New</param>
		/// <param name="isCreate">bool that represents if the designer is for SO New</param>
		/// <param name="isExtendible">bool that represents if the designer is for a extendible SO</param>
		/// <param name="propOrigName">string that represents the original display name of the property being editted</param>
		public EditProperty( bool isAdvanced, bool isCreate, bool isExtendible, string propOrigName )
			: this( )
		{
			// This constructor runs after the parameterless one, so these visibility settings
			// override the hidden defaults set there.
			_propOrigDispName = propOrigName;

			// if this is for the creation process, auto-check the smartbox checkbox
			if( isCreate )
				SmartBoxCheck.IsChecked = true;
			
			// The key option is always shown once this constructor is used; only the quick-add
			// option depends on the flags.
			KeyCheck.Visibility = Visibility.Visible;
			KeyText.Visibility = Visibility.Visible;
			// Quick-add is shown only when the page is both advanced and extendible. When isCreate
			// is set without both flags, the box is still checked but hidden.
			if( !isAdvanced || !isExtendible )
			{
				SmartBoxCheck.Visibility = Visibility.Hidden;
				SmartBoxText.Visibility = Visibility.Hidden;
			}
			else
			{
				SmartBoxCheck.Visibility = Visibility.Visible;
				SmartBoxText.Visibility = Visibility.Visible;
			}			
		}

		/// <summary>
		/// Constructor for the designer, it initializes all the components
		/// and creates a new dataset that will contain all the supported property types
		/// </summary>
		public EditProperty( )
		{
			InitializeComponent( );
			InitializeResources( );
			
			this.Loaded += new RoutedEventHandler( EditProperty_Loaded );
						
			// set the current name. This is used when a property is actually
			// being acted upon in the coflicting property wizard page
			_propName = "";

			// fill in our property types
			_set = new DataSet( );
			DataTable types = CreatePropertyTypes( );
			_set.Tables.Add( types );
			// DataContext is the DataSet so the "typeList" path resolves to the table added just
			// above.
			TypeCombo.DataContext = _set;
			
			//disable checkboxes
			KeyCheck.Visibility = Visibility.Hidden;
			KeyText.Visibility = Visibility.Hidden;
			SmartBoxCheck.Visibility = Visibility.Hidden;
			SmartBoxText.Visibility = Visibility.Hidden;
			
			// Both the info message and single-field mode are set on the name box so it behaves as
			// a plain one-part name field.
			NameText.OverrideInfoMessage = true;
			NameText.InfoMessage = "";
			NameText.SingleField = true;
		}

		/// <summary>
		/// Creates a table with the supported property types, this list has to be hardcoded because localization is required
		/// </summary>
		/// <returns>DataTable, which represents a set of the supported property types</returns>
		DataTable  CreatePropertyTypes()
		{
			// The table name and column names must match the XAML binding: ItemsSource binds
			// "typeList", DisplayMemberPath "displayname", SelectedValuePath "name".
			DataTable table = new DataTable( "typeList" );
			table.Columns.Add( "name" );
			table.Columns.Add( "displayname" );

			// Column 0 holds the enum name used for parsing and comparison; column 1 holds the
			// localized text shown in the combo. The row order is the order the user sees.
			DataRow r = table.NewRow( );
			r[ 0 ] = PropertyDefinitionType.Autonumber.ToString( );
			r[ 1 ] = SmartObjectResources.PropTypeAutonumber;
			table.Rows.Add( r );

			r = table.NewRow( );
			r[ 0 ] = PropertyDefinitionType.AutoGuid.ToString( );
			r[ 1 ] = SmartObjectResources.PropTypeAutoGuid;
			table.Rows.Add( r );

			r = table.NewRow( );
			r[ 0 ] = PropertyDefinitionType.Date.ToString( );
			r[ 1 ] = SmartObjectResources.PropTypeDate;
			table.Rows.Add( r );

			r = table.NewRow( );
			r[ 0 ] = PropertyDefinitionType.DateTime.ToString( );
			r[ 1 ] = SmartObjectResources.PropTypeDateTime;
			table.Rows.Add( r );

			r = table.NewRow( );
			r[ 0 ] = PropertyDefinitionType.Decimal.ToString( );
			r[ 1 ] = SmartObjectResources.PropTypeDecimal;
			table.Rows.Add( r );

			r = table.NewRow( );
			r[ 0 ] = PropertyDefinitionType.File.ToString( );
			r[ 1 ] = SmartObjectResources.PropTypeFile;
			table.Rows.Add( r );

			r = table.NewRow( );
			r[ 0 ] = PropertyDefinitionType.Guid.ToString( );
			r[ 1 ] = SmartObjectResources.PropTypeGuid;
			table.Rows.Add( r );

			r = table.NewRow( );
			r[ 0 ] = PropertyDefinitionType.HyperLink.ToString( );
			r[ 1 ] = SmartObjectResources.PropTypeLink;
			table.Rows.Add( r );

			r = table.NewRow( );
			r[ 0 ] = PropertyDefinitionType.Image.ToString( );
			r[ 1 ] = SmartObjectResources.PropTypeImage;
			table.Rows.Add( r );

			r = table.NewRow( );
			r[ 0 ] = PropertyDefinitionType.Memo.ToString( );
			r[ 1 ] = SmartObjectResources.PropTypeMemo;
			table.Rows.Add( r );

			r = table.NewRow( );
			r[ 0 ] = PropertyDefinitionType.MultiValue.ToString( );
			r[ 1 ] = SmartObjectResources.PropTypeMultivalue;
			table.Rows.Add( r );

			r = table.NewRow( );
			r[ 0 ] = PropertyDefinitionType.Number.ToString( );
			r[ 1 ] = SmartObjectResources.PropTypeNumber;
			table.Rows.Add( r );

			r = table.NewRow( );
			r[ 0 ] = PropertyDefinitionType.Text.ToString( );
			r[ 1 ] = SmartObjectResources.PropTypeText ;
			table.Rows.Add( r );

			r = table.NewRow( );
			r[ 0 ] = PropertyDefinitionType.Time.ToString( );
			r[ 1 ] = SmartObjectResources.PropTypeTime;
			table.Rows.Add( r );

			r = table.NewRow( );
			r[ 0 ] = PropertyDefinitionType.YesNo.ToString( );
			r[ 1 ] = SmartObjectResources.PropTypeYesNo;
			table.Rows.Add( r );

			return table;
		}

		/// <summary>
		/// A internal read/write accessor to the property name (original)
		/// </summary>
		internal string PropName
		{
			get { return _propName; }
			set
			{
				_propName = value;
			}
		}

		/// <summary>
		/// Initialization of the Localized resources
		/// </summary>
		void InitializeResources( )
		{
			PropertyDetails.Text = SmartObjectResources.PropDetailsHead;
			PropNameText.Text = SmartObjectResources.PropNameText;
			PropDescText.Text = SmartObjectResources.PropDescText;
			PropTypeText.Text = SmartObjectResources.PropTypeText1;
			KeyText.Text = SmartObjectResources.PropKeyText;
			SmartBoxText.Text = SmartObjectResources.PropSmartBoxText;
			InfoBarContent = SmartObjectResources.PropertyEditInfo;
		}

		/// <summary>
		/// Event that fires when the page loads, it sets the focus into the textbox which represents the name
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void EditProperty_Loaded( object sender, RoutedEventArgs e )
		{
			this.NameText.Focus( );
		}

		/// <summary>
		/// Event that fires when a different property type gets selected, it selects or clears
		/// the other checkboxes based on the rules
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Type_Changed( object sender, EventArgs e )
		{
			if( TypeCombo.SelectedItem != null )
			{
				// The first selection seen is taken as the original type, so the caller must
				// select the property's existing type before the user can change it; otherwise
				// TypeHasChanged compares against the user's first pick.
				if( String.IsNullOrEmpty( _propOrigType ) )
					_propOrigType = ((DataRowView)TypeCombo.SelectedItem)["name"].ToString( );

				PropertyDefinitionType propType;
				// Enum.Parse works because every "name" cell was filled from
				// PropertyDefinitionType.ToString(), so a row added with any other text would
				// throw here.
				propType =  (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType),((DataRowView)TypeCombo.SelectedItem)["name"].ToString( ));
				switch( propType )
				{
					case PropertyDefinitionType.Autonumber:
					case PropertyDefinitionType.Image:
					case PropertyDefinitionType.File:
					case PropertyDefinitionType.MultiValue:
					case PropertyDefinitionType.Memo:
						KeyCheck.IsEnabled = false;
						break;
					default:
						KeyCheck.IsEnabled = true;
						break;
				}

				// Autonumber is forced to be a key and locked that way; the other locked types are
				// forced off. Types left enabled keep whatever the user set.
				if( propType == PropertyDefinitionType.Autonumber )
					KeyCheck.IsChecked = true;
				else if( propType == PropertyDefinitionType.Image ||
						propType == PropertyDefinitionType.File ||
						propType == PropertyDefinitionType.MultiValue ||
						propType == PropertyDefinitionType.Memo)
					KeyCheck.IsChecked = false;							
			}
		}

		/// <summary>
		/// Determines if the name has been changed from the original
		/// </summary>
		/// <returns>bool, true if the name has been changed</returns>
		internal bool NameHasChanged( )
		{
			// Ordinal-style, case-sensitive comparison with no trimming: any difference, even in
			// case or whitespace, counts as a change.
			if( string.Compare( this._propOrigDispName, ConcatFieldParts( NameText.K2Field ), false ) != 0 )
				return true;

			return false;
		}

		/// <summary>
		/// Determines if the type has been changed from the original
		/// </summary>
		/// <returns>bool, true if the type has been changed</returns>
		internal bool TypeHasChanged( )
		{
			// With nothing selected the type is reported as unchanged rather than compared against
			// the original.
			if( TypeCombo.SelectedItem == null )
				return false;

			if( String.Compare( this._propOrigType, ((DataRowView)TypeCombo.SelectedItem)["name"].ToString( ), false ) != 0 )
				return true;

			return false;
		}

		/// <summary>
		/// Determines if the Name field is has changed using the CALRELIO field and returns
		/// true if the changes would construct a different word (so the user would have to update references)
		/// </summary>
		/// <returns>bool, true is the field has changed after the name change</returns>
		internal bool WordHasChanged( )
		{
			// Unlike NameHasChanged, this ignores case and trailing or leading spaces, so "Name "
			// against "name" gives false here but true there.
			if( String.Compare( this._propOrigDispName, ConcatFieldParts( NameText.K2Field ).Trim( ), true ) != 0 )
				return true;

			return false;
		}

		/// <summary>
		/// Concat field parts from the given k2 field
		/// </summary>
		/// <param name="k2Field">K2Field, representation of a CALRELIO field</param>
		/// <returns>string which contains the concated parts</returns>
		internal string ConcatFieldParts( K2Field k2Field )
		{
			StringBuilder sBuilder = new StringBuilder( );
			// Parts are joined with no separator, so an empty field yields an empty string, which
			// differs from any non-empty original name.
			for( int i = 0; i < k2Field.Parts.Count; i++ )
				sBuilder.Append( k2Field.Parts[ i ].Value );

			return sBuilder.ToString( );
		}

        #region IDisposable overrides

        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				this.Loaded -= new RoutedEventHandler( EditProperty_Loaded );

				if( TypeCombo != null )
					TypeCombo.SelectionChanged -= new SelectionChangedEventHandler( Type_Changed );

				try
				{
					// Errors while clearing tables are swallowed so that disposal of the set and
					// the name box still runs.
					for( int i = 0; i < _set.Tables.Count; i++ )
					{
						_set.Tables[ i ].Rows.Clear( );
						_set.Tables[ i ].Dispose( );
					}
				}
				catch
				{ }
				_set.Dispose( );

				// The name box is disposed and taken out of the grid before the field is nulled
				// below.
				NameText.Dispose( );
				if( mainGrid != null )
					mainGrid.Children.Remove( NameText );
			}

			// These references are released whether or not disposing is true.
			_propName = null;
			_propOrigDispName = null;
			_set = null;
			this.InfoBarContent = null;
			this.NameText = null;

			base.Dispose( disposing );
		}

        #endregion
    }
}
