/*
 * Edits one SmartObject method's display name, system name, description, method type and
 * transaction setting inside a wizard. OnActivate copies the wizard's current SoMethod into the
 * controls and starts a half-second timer that focuses the name field once. OnDeactivate writes
 * the controls back, creating a SmartMethodDefinition when the wizard has none, and at Position -1
 * removes and re-adds the method when its system name changes. The two combo boxes read their rows
 * from an in-memory DataSet built in the constructor, whose "name" column holds the enum
 * identifiers that OnActivate selects and OnDeactivate parses.
 */
namespace SourceCode.SmartObjects.Wizards.Methods.Pages
{
    using System;
    using System.Data;
    using System.Windows;
    using System.Windows.Threading;

    using SourceCode;
    using SourceCode.Common;
    using SourceCode.SmartObjects.Authoring;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Controls;

    using Resource = SourceCode.SmartObjects.Wizards.Methods.Resources.Resource;

    /// <summary>
    ///     Logic for MethodDetailsPage.xaml
    /// </summary>
    public partial class MethodDetailsPage : WizardPage
    {
        #region Fields

        /// <summary>
        /// Holds the "Types" and "Transactions" tables behind the two combo boxes; filled once by
        /// InitializeDataSet, then emptied and disposed in Dispose.
        /// </summary>
        private DataSet _set;
        /// <summary>
        /// Overwritten from the wizard's SoMethod in OnActivate and OnValidate, so the constructor
        /// argument only lasts until the page is first shown.
        /// </summary>
        private SmartMethodDefinition _method;
        private SmartObjectDefinition _soDef;
        /// <summary>
        /// One-shot focus timer: OnActivate starts it and FocusMethodName stops it on its first
        /// tick.
        /// </summary>
        private DispatcherTimer _timer;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the MethodDetailsPage class
        /// </summary>
        public MethodDetailsPage(SmartObjectDefinition soDef, SmartMethodDefinition method)
        {
            // initialize wizard components
            this.InitializeComponent();

            // setup the page help
            this.PageHelpIndex = "42002";

            // set the text fields
            this.InitializeDataSet();
            this.MethName.Text = Resource.MethName;
            this.MethDesc.Text = Resource.MethDesc;
            this.MethType.Text = Resource.MethType;
            this.MethTransaction.Text = Resource.MethTransaction;
            this.InfoBarContent = Resource.MethodDetailsInfo;
            this.TitleBarContent = Resource.MethDetails;

            // Unlike _method, _soDef is never replaced; every removal, addition and uniqueness
            // check works against this definition's Methods list.
            this._method = method;
            this._soDef = soDef;

            // setup the form layout behavior
            this.methodName.VerticalContentAlignment = VerticalAlignment.Center;
            this.methodDescription.VerticalContentAlignment = VerticalAlignment.Center;

            // this is needed so we can use the methodName control an an info/error ouput label
            this.methodName.OverrideInfoMessage = true;
            this.methodName.InfoMessage = string.Empty;

            this._timer = new DispatcherTimer();
            // TimeSpan counts 100-nanosecond ticks, so 5,000,000 ticks is 0.5 seconds between
            // activation and focusing the name field.
            this._timer.Interval = new TimeSpan(5000000);
            this._timer.Tick += this.FocusMethodName;
            // The timer stays idle until OnActivate calls Start.
            this._timer.Stop();
        }

        #endregion

        #region EventHandling

        /// <summary>
        /// Always returns true; when the wizard has no method yet, the controls keep whatever
        /// values they already hold.
        /// </summary>
        protected override bool OnActivate()
        {
            this._method = ((SOMethodDefaultWizard)this.Wizard).SoMethod;

            if (this._method != null)
            {
                // An existing K2Field is reused, and clearing its parts first leaves the display
                // name as its only part, whatever the field held before.
                var field = this.methodName.K2Field;
                if (field == null)
                {
                    field = new K2Field();
                }

                field.Parts.Clear();
                field.Parts.Add(this._method.Metadata.DisplayName);
                this.methodName.K2Field = field;

                // An empty description leaves the previous textbox text in place rather than
                // clearing it.
                if (!string.IsNullOrEmpty(this._method.Metadata.Description))
                {
                    this.methodDescription.Text = this._method.Metadata.Description;
                }

                // ToString gives the enum identifier, the same string stored in the "name" column,
                // which lets the stored value match a row in the combo.
                this.Type.SelectedValue = this._method.Type.ToString();
                this.Transactions.SelectedValue = this._method.Transaction.ToString();
            }

            // Restarted on every activation, so focus returns to the name field each time the page
            // is entered.
            this._timer.Start();

            return true;
        }

        ///<summary>
        ///    Writes the entered method details back to the method definition.
        ///</summary>
        protected override Boolean OnDeactivate()
        {
            // handle the known error that could occur during wizard execution
            try
            {
                // True only when this pass creates the method; such a method gets unique names and
                // is added to the definition below.
                bool isFirstRun = false;

                if (((SOMethodDefaultWizard)this.Wizard).SoMethod == null)
                {
                    ((SOMethodDefaultWizard)this.Wizard).SoMethod = new SmartMethodDefinition();
                    isFirstRun = true;
                }

                // _method was taken from the wizard in OnActivate; null there means the method was
                // just created above, so that new instance is adopted.
                if (this._method == null)
                {
                    this._method = ((SOMethodDefaultWizard)this.Wizard).SoMethod;
                }

                // With an empty name field nothing is written, and a method created above is not
                // added to the definition.
                if (!this.methodName.IsEmpty)
                {
                    string old = this._method.Name;
                    bool removed = false;
                    // Example: Name "Load" and a field whose formatted system name differs from
                    // "Load" at Position -1 cause a removal, so the renamed method can be made
                    // unique against the others and re-added.
                    if (((SOMethodDefaultWizard)this.Wizard).Position == -1 && old != FormatSmartObject.FormatSystemName(Common.ConcatFieldParts(this.methodName.K2Field)))
                    {
                        // Remove method from the method list of the definition
                        this._soDef.Methods.Remove(this._method);
                        removed = true;
                    }

                    if (((SOMethodDefaultWizard)this.Wizard).Position == -1)
                    {
                        // Outside Position -1 the system name is left as is; only the display
                        // name, description, type and transaction are updated.
                        this._method.Name = FormatSmartObject.FormatSystemName(Common.ConcatFieldParts(this.methodName.K2Field));
                    }

                    // The display name keeps the raw concatenated text, while the system name
                    // above uses the FormatSystemName form of the same text.
                    this._method.Metadata.DisplayName = Common.ConcatFieldParts(this.methodName.K2Field);

                    if (!string.IsNullOrEmpty(this.methodDescription.Text)) 
                        this._method.Metadata.Description = this.methodDescription.Text;
                    else
                        this._method.Metadata.Description = string.Empty;

                    // The method is absent from Methods at this point, whether new or just
                    // removed, so it is never compared with itself while its names are made
                    // unique.
                    if (isFirstRun || (((SOMethodDefaultWizard)this.Wizard).Position == -1 && old != this._method.Name))
                    {
                        this.CreateUniqueMethodName(this._method);
                        this.CreateUniqueMethodDispName(this._method);
                    }

                    if (this.Type.SelectedValue != null)
                    {
                        // Enum.Parse throws on a value that is not a MethodDefinitionType name;
                        // the catch below then ends this pass and skips the remaining steps.
                        this._method.Type = (MethodDefinitionType)Enum.Parse(typeof(MethodDefinitionType), this.Type.SelectedValue.ToString());
                    }

                    if (this.Transactions.SelectedValue != null)
                    {
                        this._method.Transaction = (TransactionType)Enum.Parse(typeof(TransactionType), this.Transactions.SelectedValue.ToString());
                    }

                    // A method removed above or newly created in this pass is always added back
                    // exactly once, even when the unique name equals the old one.
                    if (isFirstRun || removed)
                    {
                        this._soDef.Methods.Add(this._method);
                    }
                }
            }
            catch (Exception)
            {
            }

            // Returns true even when an exception cut the write-back short, so the wizard can
            // still leave the page.
            return true;
        }

        /// <summary>
        /// Fails only when the name field is empty and the wizard has no method with a non-empty
        /// Name; a blank field next to an existing named method passes.
        /// </summary>
        protected override bool OnValidate()
        {
            this._method = ((SOMethodDefaultWizard)this.Wizard).SoMethod;

            if (this.methodName.IsEmpty)
            {
                if (this._method == null || string.IsNullOrEmpty(this._method.Name))
                {
                    this.ShowK2Error(this.methodName, Resource.ReqError);

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clears table rows before disposing the set, detaches the tick handler from the timer,
        /// and disposes the name control and removes it from the grid; the fields are nulled
        /// whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._set != null)
                {
                    for (int i = 0; i < this._set.Tables.Count; i++)
                    {
                        this._set.Tables[i].Rows.Clear();
                    }

                    this._set.Dispose();
                }

                if (this._timer != null)
                {
                    this._timer.Tick -= this.FocusMethodName;
                }

                if (this.methodName != null)
                {
                    this.methodName.Dispose();
                    if (this.mainGrid != null)
                    {
                        this.mainGrid.Children.Remove(this.methodName);
                    }
                }
            }

            this._method = null;
            this._soDef = null;
            this._set = null;
            this._timer = null;
            this.methodName = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the combo box dataset
        /// </summary>
        private void InitializeDataSet()
        {
            // Create the dataset objects
            this._set = new DataSet();
            // The whole set is the DataContext of both combo boxes, so these table names are how
            // each box reaches its rows.
            DataTable data = new DataTable("Types");
            DataTable data2 = new DataTable("Transactions");
            this._set.Tables.Add(data);
            this._set.Tables.Add(data2);

            // Set the data columns for the combo dataset
            data.Columns.Add("name");
            // "name" holds the enum identifier used for selection and Enum.Parse; "displayname"
            // holds the resource text shown to the user.
            data.Columns.Add("displayname");

            // Add the Method types to the data source
            DataRow newRow = data.NewRow();
            // One row for each of six method types: create, update, read, list, execute and
            // delete.
            newRow["name"] = MethodDefinitionType.create.ToString();
            newRow["displayname"] = Resource.MethodTypeCreate;
            data.Rows.Add(newRow);
            newRow = data.NewRow();
            newRow["name"] = MethodDefinitionType.update.ToString();
            newRow["displayname"] = Resource.MethodTypeUpdate;
            data.Rows.Add(newRow);
            newRow = data.NewRow();
            newRow["name"] = MethodDefinitionType.read.ToString();
            newRow["displayname"] = Resource.MethodTypeRead;
            data.Rows.Add(newRow);
            newRow = data.NewRow();
            newRow["name"] = MethodDefinitionType.list.ToString();
            newRow["displayname"] = Resource.MethodTypeList;
            data.Rows.Add(newRow);
            newRow = data.NewRow();
            newRow["name"] = MethodDefinitionType.execute.ToString();
            newRow["displayname"] = Resource.MethodTypeExecute;
            data.Rows.Add(newRow);
            newRow = data.NewRow();
            newRow["name"] = MethodDefinitionType.delete.ToString();
            newRow["displayname"] = Resource.MethodTypeDelete;
            data.Rows.Add(newRow);

            // Set the data columns for the combo dataset
            data2.Columns.Add("name");
            data2.Columns.Add("displayname");

            // Add the transactions types to the data source
            newRow = data2.NewRow();
            // One row for each of three transaction types: Continue, Rollback and Stop.
            newRow["name"] = TransactionType.Continue.ToString();
            newRow["displayname"] = Resource.ContinueTransaction;
            data2.Rows.Add(newRow);
            newRow = data2.NewRow();
            newRow["name"] = TransactionType.Rollback.ToString();
            newRow["displayname"] = Resource.RollbackTransaction;
            data2.Rows.Add(newRow);
            newRow = data2.NewRow();
            newRow["name"] = TransactionType.Stop.ToString();
            newRow["displayname"] = Resource.StopTransaction;
            data2.Rows.Add(newRow);

            // Associate the source to the combo box
            this.Type.DataContext = this._set;
            this.Transactions.DataContext = this._set;
        }

        /// <summary>
        /// Creates a unique Display name
        /// </summary>
        /// <param name="method"></param>
        private void CreateUniqueMethodDispName(SmartMethodDefinition method)
        {
            // Compares case-insensitively against every method; on the first match it renames and
            // recurses, so the scan restarts from the top until no method shares the display name.
            // Example: "Get" taken gives "Get(1)", and if that is also taken, "Get(2)".
            for (int i = 0; i < this._soDef.Methods.Count; i++)
            {
                if (string.Compare(this._soDef.Methods[i].Metadata.DisplayName, method.Metadata.DisplayName, true) == 0)
                {
                    int postfix;
                    int postfix_pos = method.Metadata.DisplayName.LastIndexOf('(');
                    int postfix_pos2 = method.Metadata.DisplayName.LastIndexOf(')');

                    if (postfix_pos > -1 && postfix_pos2 > postfix_pos && method.Metadata.DisplayName.Length >= 2)
                    {
                        // Only the text between the last "(" and the last ")" is parsed, and
                        // anything after ")" is dropped: "A(2)x" becomes "A(3)", while "Get(abc)"
                        // does not parse and becomes "Get(abc)(1)".
                        if (int.TryParse(method.Metadata.DisplayName.Substring(postfix_pos + 1, postfix_pos2 - postfix_pos - 1), out postfix))
                        {
                            postfix++;
                            method.Metadata.DisplayName = method.Metadata.DisplayName.Substring(0, postfix_pos) + "(" + postfix.ToString() + ")";
                            this.CreateUniqueMethodDispName(method);

                            return;
                        }
                    }

                    method.Metadata.DisplayName = method.Metadata.DisplayName + "(1)";
                    this.CreateUniqueMethodDispName(method);

                    return;
                }
            }
        }

        /// <summary>
        /// functions used to create a unique name
        /// </summary>
        private void CreateUniqueMethodName(SmartMethodDefinition method)
        {
            // Looks the name up in Methods; on a hit it bumps a numeric "_n" suffix or appends
            // "_1", then recurses until the name is free. Example: "Load" gives "Load_1", "Load_5"
            // gives "Load_6", and "Load_x" gives "Load_x_1".
            if (this._soDef.Methods.Contains(method.Name))
            {
                int postfix;
                int postfix_pos = method.Name.LastIndexOf('_');

                if (postfix_pos > -1 && int.TryParse(method.Name.Substring(postfix_pos + 1), out postfix))
                {
                    postfix++;
                    method.Name = method.Name.Substring(0, postfix_pos) + "_" + postfix.ToString();
                    this.CreateUniqueMethodName(method);

                    return;   
                }

                method.Name = method.Name + "_1";
                this.CreateUniqueMethodName(method);
            }
        }

        /// <summary>
        /// Raised when the Methodtype is changed
        /// </summary>
        private void Type_Changed(object sender, EventArgs e)
        {
            if (this.Type.SelectedValue != null)
            {
                MethodDefinitionType type = (MethodDefinitionType)Enum.Parse(typeof(MethodDefinitionType), this.Type.SelectedValue.ToString());
            }
        }

        /// <summary>
        /// Used to ensure focus when the wizard opens
        /// </summary>
        private void FocusMethodName(object sender, EventArgs e)
        {
            // Runs once per activation, half a second after OnActivate; stopping the timer here
            // keeps later ticks from taking focus back.
            this.methodName.Focus();
            this._timer.Stop();
        }

        #endregion
    }
}
