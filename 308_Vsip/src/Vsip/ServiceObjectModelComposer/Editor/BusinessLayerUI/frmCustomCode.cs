/*
 * A Visual Studio window pane for editing one custom function: its name, documentation, parameter
 * table and code body. BindData stores the component, module, custom function and function, then
 * ShowFunction fills the fields, wraps the stored body in a generated signature and adds one table
 * row per parameter. Each row's Tag holds its ReflectedParameter, so table, text box and link
 * handlers write edits straight into the model, update mappings through ModifyMappingTable, set
 * the editor's isDirty flag and rebuild the code view with RefreshCodeSnippet. frmCustomCode_Load
 * replaces the table's column and row models, so rows added before it runs are lost.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Vsip.ServiceObjectModelComposer.Helper;
using SourceCode.ServiceObjectModel.UI.Shared;
using Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI.CodeLexer;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Runtime;
using SourceCode.ServiceObjectModel.Core.CodeGenerator;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;
using Microsoft.VisualStudio;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using XPTable.Models;
using XPTable.Events;

namespace Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI
{
    [Guid("1375271D-175A-4481-9D2B-83A91DA47E19")]
    public partial class frmCustomCode : System.Windows.Forms.UserControl, IVsWindowPane
    {
        /// <summary>
        /// Source of the Editor whose isDirty flag every change sets, and host of the structure and
        /// function wizards that the links open.
        /// </summary>
        private iNetComponentHeader ParentComponent;
        private ReflectedModule ParentModule;
        private CustomFunction CustomFunction;
        /// <summary>
        /// Function being edited; ShowFunction creates and registers a new one when BindData
        /// receives null.
        /// </summary>
        private ReflectedFunction SelectedFunction;
        private IVsWindowFrame windowFrame = null;
        private Microsoft.VisualStudio.OLE.Interop.IServiceProvider vsServiceProvider = null;
        private SteepValley.Windows.Forms.XPLinkedLabelIcon xpLinkedLabelIcon1;
        private SteepValley.Windows.Forms.XPLinkedLabelIcon xpLinkedLabelIcon2;
        private QWhale.Editor.SyntaxEdit syntaxEdit1;

        public frmCustomCode()
        {
            InitializeComponent();

            // Moves the icon and the Go back link onto the caption bar so they sit on the dark
            // header instead of inside the panel below it.
            pictureBox1.Parent = ctrlModuleCaption.CaptionControl;
            this.llGoBack.Parent = ctrlModuleCaption.CaptionControl;
        }

        /// <summary>
        /// Must run before any edit handler fires, since those handlers dereference the four fields
        /// set here.
        /// </summary>
        public void BindData(iNetComponentHeader Parent, ReflectedModule Module, CustomFunction CustomFunction, ReflectedFunction Function)
        {
            this.ParentComponent = Parent;
            this.ParentModule = Module;
            this.CustomFunction = CustomFunction;
            this.SelectedFunction = Function;

            // The leading spaces leave room for pictureBox1, which sits at the left edge of the
            // caption.
            ctrlModuleCaption.CaptionText = "     " + ParentModule.GeneratorInformation.Name;

            // The lexer is built from the business component, so highlighting follows that
            // component's contents.
            syntaxEdit1.Lexer = new iNetCustomCodeLexer(Parent.Editor.GetBusinessComponent());
            syntaxEdit1.EditMargin.Visible = false;

            ShowFunction();
        }
        private void ShowFunction()
        {
            // A null function means a new one: it gets a unique name from the existing list, is
            // added to CustomFunction, and the editor is marked dirty.
            if (SelectedFunction == null)
            {
                SelectedFunction = new ReflectedFunction();
                SelectedFunction.IsCustomCode = true;
                SelectedFunction.FriendlyName = SelectedFunction.Name = TreeViewHelper.GetNewFunctionName(CustomFunction.ReflectedFunctions);
                CustomFunction.ReflectedFunctions.Add(SelectedFunction);

                this.ParentComponent.Editor.isDirty = true;
            }

            tbFriendlyName.Text = SelectedFunction.FriendlyName;
            tbComments.Text = SelectedFunction.Documentation;
            // The current editor text is passed as the fallback that GenerateMethodStub returns if
            // building the signature throws.
            this.syntaxEdit1.Text = GenerateMethodStub(this.syntaxEdit1.Text);

            // Rows are appended to whatever the table already holds; nothing is cleared first.
            foreach (ReflectedParameter param in SelectedFunction.Parameters)
            {
                AddParameter(param);
            }
        }


        /// <summary>
        /// Cells follow the column order set in frmCustomCode_Load: Name, Declarer, Datatype,
        /// Direction.
        /// </summary>
        private void AddParameter(ReflectedParameter param)
        {
            Row row = new Row(new Cell[]
			{ 
				new Cell(param.FriendlyName),
                new Cell(Converter.ServiceObjectModelDeclarerToStr(param.TypeDeclarer)),  
                new Cell((param.TypeDeclarer == Types.Flat) ? Converter.ServiceObjectModelTypeToStr(param.Datatype) : param.StructureIdentifier),  
                new Cell(param.Direction.ToString()),  
			});
            // Every table handler finds the parameter through this Tag, so a row without it is
            // ignored or skipped.
            row.Tag = param;
            table.TableModel.Rows.Add(row);
        }
        /// <summary>
        /// Combo lists are refilled each time an edit starts, so they reflect the module's
        /// structures at that moment.
        /// </summary>
        private void table_BeginEditing(object sender, XPTable.Events.CellEditEventArgs e)
        {
            if (e.Editor is XPTable.Editors.ComboBoxCellEditor)
            {
                // Structure and Collection are offered only when the module has at least one
                // structure counted by CountStructures(true); "<New>" is always offered.
                if (e.Column == 1)
                {
                    (e.Editor as XPTable.Editors.ComboBoxCellEditor).Items.Clear();
                    if (ParentModule.Structures.CountStructures(true) > 0)
                    {
                        (e.Editor as XPTable.Editors.ComboBoxCellEditor).Items.AddRange(new string[] { "<New>", "Flat", "Structure", "Collection" });
                    }
                    else
                    {
                        (e.Editor as XPTable.Editors.ComboBoxCellEditor).Items.AddRange(new string[] { "<New>", "Flat" });
                    }
                }
                // The Datatype list depends on the row's declarer: fixed type names for Flat,
                // custom structure names otherwise.
                if (e.Column == 2)
                {
                    (e.Editor as XPTable.Editors.ComboBoxCellEditor).Items.Clear();

                    ReflectedParameter param = e.Cell.Row.Tag as ReflectedParameter;
                    if (param.TypeDeclarer == Types.Flat)
                    {
                        (e.Editor as XPTable.Editors.ComboBoxCellEditor).Items.AddRange(new string[] { "String", "Int16", "Int32", "Double", "Decimal", "SByte", "Byte", "UInt16", "Int64", "Byte[]", "DateTime" });
                    }
                    else
                    {
                        // The array is sized from CountStructures(true) but filled only with
                        // structures whose IsCustomStructure is true, so both counts must agree
                        // for every slot to hold a name.
                        int count = ParentModule.Structures.CountStructures(true);
                        if (count > 0)
                        {
                            string[] names = new string[count];
                            int i = 0;
                            foreach (ReflectedStructure s in ParentModule.Structures)
                            {
                                if (s.IsCustomStructure == false)
                                    continue;
                                names[i] = s.Name;
                                i += 1;
                            }
                            (e.Editor as XPTable.Editors.ComboBoxCellEditor).Items.AddRange(names);
                        }
                    }
                }
                if (e.Column == 3)
                {
                    (e.Editor as XPTable.Editors.ComboBoxCellEditor).Items.Clear();
                    (e.Editor as XPTable.Editors.ComboBoxCellEditor).Items.AddRange(new string[] { "In", "Out", "InOut" });
                }
            }
        }

        private void frmCustomCode_Load(object sender, System.EventArgs e)
        {
            // BeginUpdate/EndUpdate bracket the model swap so the table redraws once.
            table.BeginUpdate();
            XPTable.Models.TextColumn NameColumn = new XPTable.Models.TextColumn("Name", 250);
            XPTable.Models.ComboBoxColumn DeclarerColumn = new XPTable.Models.ComboBoxColumn("Declarer", 100);
            XPTable.Models.ComboBoxColumn DatatypeColumn = new XPTable.Models.ComboBoxColumn("Datatype", 180);
            XPTable.Models.ComboBoxColumn DirectionColumn = new XPTable.Models.ComboBoxColumn("Direction", 80);


            // Column positions 0 to 3 here are the indexes that table_BeginEditing and
            // table_CellPropertyChanged test.
            table.ColumnModel = new XPTable.Models.ColumnModel(
                new XPTable.Models.Column[] 
				{ 
                    NameColumn,
					DeclarerColumn,
                    DatatypeColumn,
                    DirectionColumn
				});
            table.TableModel = new XPTable.Models.TableModel();
            table.TableModel.RowHeight = 21;

            // With SingleClick, one click on a cell opens its editor and raises BeginEditing.
            table.BeginEditing += new XPTable.Events.CellEditEventHandler(table_BeginEditing);
            table.EditStartAction = XPTable.Editors.EditStartAction.SingleClick;
            table.EndUpdate();
        }

        /// <summary>
        /// Reached from the Add Parameter link through xpLinkedLabelIcon1_LinkClicked_1; the sender
        /// and args are not used.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            ReflectedParameter NewParameter = new ReflectedParameter();
            // GetNewParameterName chooses a name from the function's current parameters so the new
            // one is distinct from them.
            NewParameter.FriendlyName = NewParameter.Name = TreeViewHelper.GetNewParameterName(this.SelectedFunction.Parameters);
            NewParameter.Datatype = 130;
            NewParameter.Direction = Direction.In;
            NewParameter.TypeDeclarer = Types.Flat;

            // The model is updated before the row is added, so the row's Tag refers to a parameter
            // already in the function.
            this.SelectedFunction.Parameters.Add(NewParameter);
            this.ParentComponent.Editor.isDirty = true;

            AddParameter(NewParameter);
            RefreshCodeSnippet();
        }

        private void llShowStructure_LinkClicked(object sender, System.EventArgs e)
        {
            // Only the first selected row is used; with no selection, no tagged parameter or no
            // structure under its identifier, nothing happens.
            if (table.SelectedIndicies.Length == 0)
                return;

            int index = table.SelectedIndicies[0];
            ReflectedParameter param = table.TableModel.Rows[index].Tag as ReflectedParameter;
            if (param == null)
                return;

            ReflectedStructure structure = ParentModule.Structures[param.StructureIdentifier];
            if (structure == null)
                return;
            ParentComponent.ShowCustomStructureWizard(this.ParentModule, CustomFunction, structure);
        }

        private void llGoBack_LinkClicked(object sender, System.EventArgs e)
        {
            // Returns to the function wizard for the same module and custom function.
            ParentComponent.ShowCustomFunctionWizard(this.ParentModule, CustomFunction);
        }

        private void table_CellPropertyChanged(object sender, CellEventArgs e)
        {
            if (e.Cell.Row.Tag is ReflectedParameter)
            {
                ReflectedParameter param = e.Cell.Row.Tag as ReflectedParameter;
                if (param == null)
                    return;

                // Column 0 is the parameter name; an invalid name puts the old one back in the
                // cell, and if that raises this event again the text equals FriendlyName, so
                // nothing further happens.
                if (e.Column == 0)
                {
                    if (param.FriendlyName != e.Cell.Text)
                    {
                        if (TreeViewHelper.ValidateUserInput(e.Cell.Text, true) == false)
                        {
                            e.Cell.Text = param.FriendlyName;
                        }
                        else
                        {
                            // ModifyMappingTable is called with the new name while param still has
                            // the old FriendlyName, so it sees both.
                            CustomFunction.ModifyMappingTable(e.Cell.Text, ParentComponent.Editor.GetBusinessComponent(), ParentModule, CustomFunction, SelectedFunction, param, new OnModifyTransformations(TreeViewHelper.ModifyTransformations));
                            param.FriendlyName = e.Cell.Text;
                            this.ParentComponent.Editor.isDirty = true;
                            RefreshCodeSnippet();
                        }
                    }
                }
                if (e.Column == 1)
                {
                    // "<New>" is not a declarer: the cell is reset to the current declarer and the
                    // structure wizard opens with no structure.
                    if (e.Cell.Text == "<New>")
                    {
                        e.Cell.Text = Converter.ServiceObjectModelDeclarerToStr(param.TypeDeclarer);
                        llCreateStructure_LinkClicked(null, null);
                    }
                    else if (param.TypeDeclarer != Converter.StrToServiceObjectModelDeclarer(e.Cell.Text))
                    {
                        param.TypeDeclarer = Converter.StrToServiceObjectModelDeclarer(e.Cell.Text);
                        this.ParentComponent.Editor.isDirty = true;
                        RefreshCodeSnippet();
                    }
                }
                if (e.Column == 2)
                {
                    // Flat parameters store a datatype and an empty structure; others store
                    // datatype 0 and the cell text. Example: declarer Structure with cell
                    // "Customer" gives Datatype 0 and StructureIdentifier "Customer".
                    Int32 Datatype = param.TypeDeclarer == Types.Flat ? Converter.StrToServiceObjectModelType(e.Cell.Text) : 0;
                    string structure = param.TypeDeclarer != Types.Flat ? e.Cell.Text : "";

                    // Mappings are rewritten only when either value actually changes.
                    if (param.Datatype != Datatype || param.StructureIdentifier != structure)
                    {
                        param.Datatype = Datatype;
                        param.StructureIdentifier = structure;
                        CustomFunction.ModifyMappingTable(param.FriendlyName, ParentComponent.Editor.GetBusinessComponent(), ParentModule, CustomFunction, SelectedFunction, param, new OnModifyTransformations(TreeViewHelper.ModifyTransformations));
                        this.ParentComponent.Editor.isDirty = true;
                        RefreshCodeSnippet();
                    }
                }

                // Direction text is converted once for the comparison and again for the
                // assignment.
                if (e.Column == 3 && param.Direction != Converter.StrToServiceObjectModelDirection(e.Cell.Text))
                {
                    param.Direction = Converter.StrToServiceObjectModelDirection(e.Cell.Text);
                    CustomFunction.ModifyMappingTable(param.FriendlyName, ParentComponent.Editor.GetBusinessComponent(), ParentModule, CustomFunction, SelectedFunction, param, new OnModifyTransformations(TreeViewHelper.ModifyTransformations));
                    this.ParentComponent.Editor.isDirty = true;
                    RefreshCodeSnippet();
                }
            }
        }

        private void tbFriendlyName_Validated(object sender, EventArgs e)
        {
            if (tbFriendlyName.Text != SelectedFunction.FriendlyName)
            {
                // An invalid name keeps focus in the box and leaves the model unchanged.
                if (TreeViewHelper.ValidateUserInput(tbFriendlyName.Text, true) == false)
                {
                    tbFriendlyName.Focus();
                }
                else
                {
                    // This two-argument ModifyMappingTable runs before FriendlyName changes, so it
                    // sees the old name on SelectedFunction.
                    this.CustomFunction.ModifyMappingTable(tbFriendlyName.Text, this.SelectedFunction);
                    SelectedFunction.FriendlyName = tbFriendlyName.Text;
                    this.ParentComponent.Editor.isDirty = true;

                    RefreshCodeSnippet();
                }
            }
        }

        /// <summary>
        /// Documentation changes only mark the editor dirty; the code view is not rebuilt because
        /// the generated stub is not refreshed here.
        /// </summary>
        private void tbComments_Validated(object sender, EventArgs e)
        {
            if (tbComments.Text != SelectedFunction.Documentation)
            {
                SelectedFunction.Documentation = tbComments.Text;
                this.ParentComponent.Editor.isDirty = true;
            }
        }

        private void llCreateStructure_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // A null structure asks the wizard for a new structure instead of editing an existing
            // one.
            ParentComponent.ShowCustomStructureWizard(this.ParentModule, this.CustomFunction, null);
        }

        private void table_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (sender is XPTable.Models.Table == false)
                return;

            // Delete goes through the Remove link handler, so the same confirmation dialog
            // appears.
            if (e.KeyCode == Keys.Delete)
            {
                xpLinkedLabelIcon2_LinkClicked(null, null);
            }

            // F2 starts editing the name column (0) of each selected row.
            if (e.KeyCode == Keys.F2)
            {
                XPTable.Models.Table tbl = (XPTable.Models.Table)sender;
                foreach (System.Object curItem in tbl.SelectedItems)
                {
                    tbl.EditCell(new XPTable.Models.CellPos(((XPTable.Models.Row)curItem).Index, 0));
                }
            }
        }

        private void table_SelectionChanged(object sender, XPTable.Events.SelectionEventArgs e)
        {
            if (e.NewSelectedIndicies.Length > 0)
            {
                // The Remove link shows for any selection; Show Structure only when the first
                // selected parameter is not Flat.
                xpLinkedLabelIcon2.Visible = true;
                int index = e.NewSelectedIndicies[0];
                ReflectedParameter param = e.TableModel.Rows[index].Tag as ReflectedParameter;
                llShowStructure.Visible = param.TypeDeclarer != Types.Flat;
            }
            else
            {
                xpLinkedLabelIcon2.Visible = false;
                llShowStructure.Visible = false;
            }
        }

        /// <summary>
        /// The whole editor text is compared with the stored body, and only the body extracted by
        /// GetInnerCode is saved.
        /// </summary>
        private void tbCode_Validated(object sender, System.EventArgs e)
        {
            if (SelectedFunction.Code != this.syntaxEdit1.Text)
            {
                SelectedFunction.Code = GetInnerCode();
                this.ParentComponent.Editor.isDirty = true;
            }
        }

        /// <summary>
        /// Builds signature + "\n{" + body + "\n}\n". Example: empty Code gives the signature, then
        /// "{", a newline, the placeholder comment line and "}"; Code "x;" gives "{x;" then "}".
        /// Any exception returns Default unchanged.
        /// </summary>
        private string GenerateMethodStub(string Default)
        {
            try
            {

                string Result = string.Empty;
                Result += String.Format("{0}\n", CodeSnippetGenerator.CreateMethodStub(ParentComponent.Editor.GetBusinessComponent(), ParentModule, SelectedFunction, 1));
                Result += "{";
                if (SelectedFunction.Code == string.Empty)
                {
                    Result += "\n";
                    Result += "\t// Add implementation here\n";
                }
                else
                {
                    Result += String.Format("{0}\n", SelectedFunction.Code);
                }
                Result += "}\n";
                return Result;
            }
            catch
            {
                return Default;
            }
        }

        /// <summary>
        /// Example: "SIG\n{\n\tx;\n}\n" after SIG is "\n{\n\tx;\n}\n", after the first "{" is
        /// "\n\tx;\n}\n", before the last "}" is "\n\tx;\n", and trimming gives "\n\tx;", which
        /// GenerateMethodStub turns back into "{\n\tx;\n}".
        /// </summary>
        private string GetInnerCode()
        {
            string Result = string.Empty;

            string code = syntaxEdit1.Text;
            string method = CodeSnippetGenerator.CreateMethodStub(ParentComponent.Editor.GetBusinessComponent(), ParentModule, SelectedFunction, 1);

            // The signature is rebuilt from the current model and is looked for in the editor
            // text. If the user has altered that line, the body is taken from the first "{" in the
            // whole text instead.
            int index = code.IndexOf(method);
            if (index < 0) { index = 0; method = string.Empty; }
            if (index > -1)
            {
                Result = code.Substring(index + method.Length);

                // If no "{" exists, IndexOf gives -1 and Substring(0) keeps the whole remainder.
                index = Result.IndexOf("{");
                Result = Result.Substring(index + "{".Length);

                index = Result.LastIndexOf("}");
                if (index > -1) Result = Result.Substring(0, index);
            }

            // Only trailing newlines are removed; the leading newline after "{" stays so the round
            // trip through GenerateMethodStub keeps the same layout.
            return Result.TrimEnd('\n');
        }
        /// <summary>
        /// Rebuilds from SelectedFunction.Code, so editor text not yet saved by tbCode_Validated is
        /// replaced.
        /// </summary>
        private void RefreshCodeSnippet()
        {
            this.syntaxEdit1.Text = GenerateMethodStub(this.syntaxEdit1.Text);
        }

        public IVsWindowFrame Frame
        {
            get { return windowFrame; }
            set { windowFrame = value; }
        }
        /// <summary>
        /// Keeps the Visual Studio service provider and reports success (0).
        /// </summary>
        public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp)
        {
            vsServiceProvider = psp;
            return 0;
        }
        /// <summary>
        /// This and the view-state, size and close members take no action and report success (0).
        /// </summary>
        public int TranslateAccelerator(MSG[] lpmsg)
        {
            return 0;
        }

        public int SaveViewState(IStream pStream)
        {
            return 0;
        }
        public int LoadViewState(IStream pStream)
        {
            return 0;
        }
        public int GetDefaultSize(SIZE[] pSize)
        {
            return 0;
        }
        public int CreatePaneWindow(IntPtr hwndParent, int x, int y, int cx, int cy, out IntPtr hwnd)
        {
            // The control's own window is reparented under the frame's window; the position and
            // size arguments are not used.
            Microsoft.VisualStudio.Win32Methods.SetParent(this.Handle, hwndParent);
            hwnd = this.Handle;
            return 0;
        }

        public int ClosePane()
        {
            return 0;
        }

        /// <summary>
        /// Forwards the Add Parameter link to linkLabel1_LinkClicked.
        /// </summary>
        private void xpLinkedLabelIcon1_LinkClicked_1(object sender, System.EventArgs e)
        {
            linkLabel1_LinkClicked(null, null);
        }

        private void xpLinkedLabelIcon2_LinkClicked(object sender, System.EventArgs e)
        {
            // Does nothing without a selection or if the user answers No.
            if (table.SelectedIndicies.Length > 0)
            {
                if (MessageBox.Show("Do you really want to remove the selected item?", Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    foreach (XPTable.Models.Row curRow in table.SelectedItems)
                    {
                        if (curRow.Tag is ReflectedParameter)
                        {
                            ReflectedParameter param = curRow.Tag as ReflectedParameter;
                            SelectedFunction.Parameters.Remove(param);

                            // After each removal, ClearUnusedMappings runs on the module so
                            // mappings left unused by that parameter are dropped.
                            CustomFunction.ClearUnusedMappings(ParentModule);
                            this.ParentComponent.Editor.isDirty = true;
                            RefreshCodeSnippet();
                        }
                    }

                    // Rows are removed only after the loop, so SelectedItems is not changed while
                    // it is being enumerated.
                    table.TableModel.Rows.RemoveRange(table.SelectedItems);
                }
            }
        }

    }
}
