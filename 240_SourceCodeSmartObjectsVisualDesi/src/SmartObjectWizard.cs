/*
 * Hosts the SmartObject editing wizard. The constructor fetches the SmartObject for the given GUID
 * from Designer.ServerConnection and builds the properties, methods, permissions and UI pages over
 * it. The UI page receives non-hidden properties of the definition as declared items and hidden
 * ones by name only. When the properties page raises AddPageButtonClick, its properties table is
 * merged into the methods page's properties and parameters tables, and then the page refreshes its
 * declared items. Dispose unhooks that handler and disposes each page before clearing the fields.
 */
using System;
using SourceCode.HostClientAPI;
using SourceCode.Workflow.WizardFramework;
using SourceCode.SmartObjects.Authoring;
using System.Windows.Controls;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.SmartObjects.VisualDesigners.Types;
using SourceCode.Framework;
using SourceCode.SmartObjects.VisualDesigners.SOProperties;

namespace SourceCode.SmartObjects.VisualDesigners
{
	/// <summary>
	/// Define a generic wizard to reuse the Wizard Framework
	/// </summary>
	public class SmartObjectWizard : Wizard
	{
		/// <summary>
		/// Definition of _so. The properties, methods and UI pages work on it, while the
		/// permissions page receives the SmartObject itself.
		/// </summary>
		private SmartObjectDefinition _soDef = null;
		private SmartObject _so = null;
        private string _smartObjectGuid;
        private SmartObjectPageProperties _SmartObjectPageProperties;
        private SmartObjectPageMethods _SmartObjectPageMethods;
        private SmartObjectPagePermissions _SmartObjectPagePermissions;
        private SmartObjectPageUI _SmartObjectPageUI;

		/// <summary>
		/// Creates a new instance of the SmartObjectWizard with the  
		/// pages and title bar content
		/// </summary>
		public SmartObjectWizard(string GUID)
		{
            // The GUID must be stored before SetMethodDetailsPage runs, because that method uses
            // it to fetch the SmartObject during construction.
            _smartObjectGuid = GUID;
			InitializeResources();

			//Build the wizard pages and set some properties
			SetMethodDetailsPage();
		}

		/// <summary>
		/// Sets the details of the wizard
		/// </summary>
		private void SetMethodDetailsPage()
		{
            _so = Designer.ServerConnection.SmartObjectClientServer.GetSmartObject (_smartObjectGuid);
            _soDef = _so.SmartObjectDefinition;

            CheckDataSourceConnectiion();

			//Create each page
			_SmartObjectPageProperties = new SmartObjectPageProperties(_soDef);
			// Keeps the methods page in step with properties added on the properties page; Dispose
			// removes this handler.
			_SmartObjectPageProperties.AddPageButtonClick += _SmartObjectPageProperties_AddPageButtonClick;
						
			_SmartObjectPageMethods = new SmartObjectPageMethods (_soDef);
						
			_SmartObjectPagePermissions = new SmartObjectPagePermissions (_so);

			_SmartObjectPageUI = new SmartObjectPageUI (_soDef);

			foreach (SmartPropertyDefinition prop in _soDef.Properties)
			{
				// Properties that are not hidden are listed as declared.
				// Hidden ones go to the hidden list, by name only.
				if (prop.IsHidden == false)
				{
					_SmartObjectPageUI.DeclaredPropertiesItems.Add(prop);
				}
				else
				{
					_SmartObjectPageUI.HiddenPropertiesItems.Add(prop.Name);
				}
			}

			//Add each page to the wizard
			base.AddPage(_SmartObjectPageProperties);
			base.AddPage(_SmartObjectPageMethods);
			base.AddPage(_SmartObjectPagePermissions);
			base.AddPage(_SmartObjectPageUI);

			SetWizardButtonOptions();
		}

		private void _SmartObjectPageProperties_AddPageButtonClick(object sender, EventArgs e)
		{
			if (_SmartObjectPageProperties.PropertiesTable != null)
			{
				// DataTable.Merge brings the same property rows into both tables. Where a target
				// table has a primary key, rows with a matching key are updated instead of
				// appended.
				_SmartObjectPageMethods.PropertiesTable.Merge(_SmartObjectPageProperties.PropertiesTable);
				_SmartObjectPageMethods.ParametersTable.Merge(_SmartObjectPageProperties.PropertiesTable);
			}
			_SmartObjectPageProperties.FillDeclaredPropertiesItems();
		}

        private void CheckDataSourceConnectiion()
        {

        }

        public override void Dispose()
        {
            if (_SmartObjectPageProperties != null)
            {
               _SmartObjectPageProperties.AddPageButtonClick -= _SmartObjectPageProperties_AddPageButtonClick;
                // Exceptions thrown while disposing the properties and permissions pages are
                // swallowed, so the rest of the cleanup still runs.
                try
                {
                    _SmartObjectPageProperties.Dispose();
                }
                catch (Exception)
                {

                }
            }

            (_SmartObjectPageMethods).Dispose();

            if (_SmartObjectPagePermissions != null)
            {
                try
                {
                    _SmartObjectPagePermissions.Dispose();

                }
                catch (Exception)
                {

                }
            }

            (_SmartObjectPageUI).Dispose();

            // Fields are cleared after the pages are disposed and before the base Wizard disposes.
            _soDef = null;
            _so = null;
            _smartObjectGuid = string.Empty;

            _SmartObjectPageProperties = null;
            _SmartObjectPageMethods = null;
            _SmartObjectPagePermissions = null;
            _SmartObjectPageUI = null;
           

            base.Dispose();
        }
    }
}
