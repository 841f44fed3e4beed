/*
 * A dialog lists parameter-to-parameter mappings and lets the user view, edit, save or remove the
 * C# transformation body stored on each one. BindData must run first: it stores the component,
 * module and custom function, fills the list with one row per mapping and sets the editor's lexer.
 * Selecting a row resolves both ends of the mapping, builds a method signature into MethodStub and
 * shows the stored body wrapped in that signature and braces. Saving strips the signature and
 * braces back out through GetInnerCode, while removal clears the body after a confirmation. The OK
 * image and the Return and Escape keys all close the dialog with DialogResult.OK.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using QWhale.Common;
using QWhale.Editor;
using QWhale.Syntax;
using SourceCode.ServiceObjectModel.Core.CodeGenerator;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;
using SteepValley.Windows.Forms;
using SteepValley.Windows.Forms.ThemedControls;
using Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI.CodeLexer;

#endregion

namespace Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI
{
#pragma warning disable IDE1006 // Naming Styles

    /// <summary>
    /// Mapping objects are changed in place through each row's Tag, so saves and removals land
    /// directly in the Mappings collection the caller passed to BindData.
    /// </summary>
    public class iNetCheckTransformations : Form
#pragma warning restore IDE1006 // Naming Styles
    {
        #region Private variables

        private XPTaskBoxSpecial xpTaskBoxSpecial2;
        private XPLinkedLabelIcon linkLabel1;
        private PictureBox pictureBox2;
        private SyntaxEdit syntaxEdit1;
        private XPListView xpStructureInterface;
        private Label label1;
        private PictureBox pictureBox1;
        private IContainer components;

        /// <summary>
        /// Written by the selection handler and read by both GenerateCodeSnippet and GetInnerCode,
        /// so the signature that wraps the body is the same one searched for when unwrapping it. It
        /// is null until a row whose two parameters both resolve is selected.
        /// </summary>
        private string MethodStub;
        /// <summary>
        /// These three are set only by BindData and are read by GetParameter and GetDataDeclarer,
        /// so a row must not be selected before BindData runs.
        /// </summary>
        private ComponentInformation ParentComponent;
        private ReflectedModule ParentModule;
        private CustomFunction ParentFunction;

        #endregion

        public iNetCheckTransformations()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) 
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// pictureBox1 is the save image and linkLabel1 the remove link; both start hidden and are
        /// shown later by the text-change and selection handlers. pictureBox2 is the OK image.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(iNetCheckTransformations));
            xpTaskBoxSpecial2 = new XPTaskBoxSpecial();
            pictureBox1 = new PictureBox();
            linkLabel1 = new XPLinkedLabelIcon();
            syntaxEdit1 = new SyntaxEdit(components);
            pictureBox2 = new PictureBox();
            xpStructureInterface = new XPListView(components);
            label1 = new Label();
            xpTaskBoxSpecial2.SuspendLayout();
            ((ISupportInitialize)pictureBox1).BeginInit();
            ((ISupportInitialize)pictureBox2).BeginInit();
            SuspendLayout();

            xpTaskBoxSpecial2.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
            xpTaskBoxSpecial2.BackColor = Color.Transparent;
            xpTaskBoxSpecial2.Controls.Add(pictureBox1);
            xpTaskBoxSpecial2.Controls.Add(linkLabel1);
            xpTaskBoxSpecial2.Controls.Add(syntaxEdit1);
            xpTaskBoxSpecial2.HeaderText = ".Net Code";
            xpTaskBoxSpecial2.Location = new Point(8, 104);
            xpTaskBoxSpecial2.Name = "xpTaskBoxSpecial2";
            xpTaskBoxSpecial2.Padding = new Padding(4, 44, 4, 4);
            xpTaskBoxSpecial2.Size = new Size(716, 255);

            xpTaskBoxSpecial2.TabIndex = 18;
            xpTaskBoxSpecial2.ThemeFormat.BodyColor = Color.White;
            xpTaskBoxSpecial2.ThemeFormat.BodyFont = new Font("Tahoma", 8F);
            xpTaskBoxSpecial2.ThemeFormat.BodyTextColor = Color.FromArgb(64, 64, 64);

            xpTaskBoxSpecial2.ThemeFormat.BorderColor = Color.White;
            xpTaskBoxSpecial2.ThemeFormat.ChevronDown = (Bitmap)resources.GetObject("resource.ChevronDown");
            xpTaskBoxSpecial2.ThemeFormat.ChevronDownHighlight = (Bitmap)resources.GetObject("resource.ChevronDownHighlight");
            xpTaskBoxSpecial2.ThemeFormat.ChevronUp = (Bitmap)resources.GetObject("resource.ChevronUp");
            xpTaskBoxSpecial2.ThemeFormat.ChevronUpHighlight = (Bitmap)resources.GetObject("resource.ChevronUpHighlight");
            xpTaskBoxSpecial2.ThemeFormat.HeaderFont = new Font("Tahoma", 8F, FontStyle.Bold);
            xpTaskBoxSpecial2.ThemeFormat.HeaderTextColor = Color.White;
            xpTaskBoxSpecial2.ThemeFormat.HeaderTextHighlightColor = Color.FromArgb(64, 64, 64);
            xpTaskBoxSpecial2.ThemeFormat.LeftHeaderColor = Color.Black;
            xpTaskBoxSpecial2.ThemeFormat.RightHeaderColor = Color.Black;
            pictureBox1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            pictureBox1.Cursor = Cursors.Hand;
            pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            pictureBox1.Location = new Point(666, 226);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(42, 29);
            pictureBox1.TabIndex = 26;
            pictureBox1.TabStop = false;
            pictureBox1.Visible = false;
            pictureBox1.Click += pictureBox1_Click;

            linkLabel1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
            linkLabel1.BackColor = Color.Transparent;
            linkLabel1.DisabledLinkColor = Color.FromArgb(96, 96, 96);
            linkLabel1.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            linkLabel1.Icon = (Icon)resources.GetObject("linkLabel1.Icon");
            linkLabel1.LinkArea = new LinkArea(0, 21);
            linkLabel1.LinkBehavior = LinkBehavior.NeverUnderline;
            linkLabel1.LinkColor = Color.Black;
            linkLabel1.Location = new Point(8, 226);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new Size(157, 15);
            linkLabel1.TabIndex = (25);
            linkLabel1.Text = "Remove Transformation";
            linkLabel1.Visible = false;
            linkLabel1.VisitedLinkColor = Color.FromArgb(128, 0, 128);
            linkLabel1.LinkClicked += linkLabel1_LinkClicked;
            syntaxEdit1.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right) | AnchorStyles.Right);
            syntaxEdit1.BackColor = SystemColors.Window;
            syntaxEdit1.BorderStyle = EditBorderStyle.Fixed3D;
            syntaxEdit1.Cursor = Cursors.IBeam;
            syntaxEdit1.Font = new Font("Courier New", 10F);
            syntaxEdit1.Location = new Point(8, 45);
            syntaxEdit1.Name = "syntaxEdit1";
            syntaxEdit1.Size = new Size(701, 178);

            syntaxEdit1.TabIndex = (7);
            syntaxEdit1.Text = "";
            syntaxEdit1.TextChanged += syntaxEdit1_TextChanged;
            pictureBox2.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);

            pictureBox2.Cursor = Cursors.Hand;
            pictureBox2.Image = (Image)resources.GetObject("pictureBox2.Image");
            pictureBox2.Location = new Point(652, 367);
            pictureBox2.Name = "pictureBox2";
            pictureBox2.Size = new Size(64, 31);
            pictureBox2.TabIndex = 21;
            pictureBox2.TabStop = false;
            pictureBox2.Click += pictureBox2_Click;
            xpStructureInterface.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            xpStructureInterface.BorderStyle = BorderStyle.FixedSingle;
            xpStructureInterface.FullRowSelect = true;
            xpStructureInterface.Location = new Point(9, 26);
            xpStructureInterface.Name = "xpStructureInterface";
            xpStructureInterface.Size = new Size(714, 88);
            xpStructureInterface.Sorting = SortOrder.Ascending;
            xpStructureInterface.TabIndex = 19;
            xpStructureInterface.TileColumns = new[] { 1 };
            xpStructureInterface.UseCompatibleStateImageBehavior = false;
            xpStructureInterface.SelectedIndexChanged += xpStructureInterface_SelectedIndexChanged;
            label1.Location = new Point(8, 7);
            label1.Name = "label1";
            label1.Size = new Size(296, 16);
            label1.TabIndex = 23;
            label1.Text = "Please review the related Mapping Transformations.";

            AutoScaleBaseSize = new Size(5, 13);
            ClientSize = new Size(732, 396);
            Controls.Add(label1);
            Controls.Add(xpStructureInterface);
            Controls.Add(xpTaskBoxSpecial2);
            Controls.Add(pictureBox2);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            Name = "iNetCheckTransformations";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "CALRELIO connect Transformations";
            KeyDown += iNetCheckTransformations_KeyDown;
            xpTaskBoxSpecial2.ResumeLayout(false);
            ((ISupportInitialize)pictureBox1).EndInit();
            ((ISupportInitialize)pictureBox2).EndInit();
            ResumeLayout(false);
        }

        #region Methods

        private string GetDataDeclarer(ReflectedParameter param)
        {
            // Asks the code generator for the type declared for this parameter in the current
            // component and module, for use in the signature.
            return CodeSnippetGenerator.GetDataTypeDeclarer(ParentComponent, ParentModule, param).Name;
        }

        /// <summary>
        /// Example: with Transformation "a = b;" the result is stub + "\n{a = b;\n}\n". An empty
        /// Transformation puts the placeholder comment line inside the braces. On any exception the
        /// Default text is returned unchanged.
        /// </summary>
        private string GenerateCodeSnippet(Mapping ParentMapping, string Default)
        {
            try
            {
                var code = String.Empty;
                code += String.Format("{0}\n", MethodStub);
                code += "{";
                if (ParentMapping.Transformation == string.Empty)
                {
                    code += "\n";
                    code += "\t// Add transformation here\n";
                }
                else
                {
                    code += String.Format("{0}\n", ParentMapping.Transformation);
                }
                code += "}\n";

                return code;
            }
            catch
            {
                return Default;
            }
        }

        private string GetInnerCode()
        {
            var Result = String.Empty;
            // The placeholder is removed only where "\r\n" follows it. If only "\n" follows it, it
            // stays in the body.
            var method = syntaxEdit1.Text.Replace("\t// Add transformation here\r\n", "");

            string sig = MethodStub;
            var index = method.IndexOf(sig);
            // Once sig is empty, the Substring below keeps the whole text, so the check that
            // follows always passes.
            if (index < 0) { index = 0; sig = string.Empty; }
            if (index > -1)
            {
                // Only the text after the stub is kept, then everything between the first "{" and
                // the last "}". For example, stub + "\n{x = y;\n}\n" gives "x = y;\n", and the
                // trim below leaves "x = y;". If the stub no longer appears in the editor text, the
                // body is taken from the first "{" in the whole text.
                Result = method.Substring(index + sig.Length);
                // With no "{" in the text, IndexOf returns -1, the next Substring starts at 0, and
                // all of the remaining text is kept.
                index = Result.IndexOf("{");
                Result = Result.Substring(index + "{".Length);

				// LastIndexOf keeps braces that sit inside the body. With no closing brace, index
				// is -1 and the rest of the text is kept.
				index = Result.LastIndexOf("}");
				if (index > -1)
				{
					Result = Result.Substring(0, index);
				}
            }
            // GenerateCodeSnippet appends "\n" after the stored body, so trimming trailing
            // newlines here stops blank lines from piling up across save and reload cycles.
            return Result.TrimEnd(new[] { '\n', '\r' });
        }

        private void RefreshCodeSnippet(Mapping ParentMapping)
        {
            // The current editor text is the fallback, so a failed build leaves the editor as it
            // was. Setting Text raises TextChanged, which shows the save image.
            syntaxEdit1.Text = GenerateCodeSnippet(ParentMapping, syntaxEdit1.Text);
        }

        #endregion

        #region Public methods

        public void BindData(ComponentInformation Component, ReflectedModule Module, CustomFunction CustomFunction, Mappings Mappings)
        {
            ParentComponent = Component;
            ParentModule = Module;
            ParentFunction = CustomFunction;

            // Clear removes the columns as well as the items, so the six columns below are never
            // added twice on a repeated bind.
            xpStructureInterface.Clear();
            xpStructureInterface.View = ExtendedView.Details;
            xpStructureInterface.Groups.Clear();
            xpStructureInterface.Items.Clear();
            xpStructureInterface.Clear();

            xpStructureInterface.Columns.Add("From Function", 150, HorizontalAlignment.Left);
            xpStructureInterface.Columns.Add("Parameter", 100, HorizontalAlignment.Left);
            xpStructureInterface.Columns.Add("Field", 100, HorizontalAlignment.Left);

            xpStructureInterface.Columns.Add("To Function", 150, HorizontalAlignment.Left);
            xpStructureInterface.Columns.Add("Parameter", 100, HorizontalAlignment.Left);
            xpStructureInterface.Columns.Add("Field", 100, HorizontalAlignment.Left);

            var i = 0;

            foreach (Mapping m in Mappings)
            {
                // The six cells follow the column order above. Tag carries the Mapping for the
                // handlers, and only the first row starts selected.
                var LaForce = new XPListViewItem(new[] { m.FromFunction.FunctionName, m.FromFunction.ParameterName, m.FromFunction.FieldName, m.ToFunction.FunctionName, m.ToFunction.ParameterName, m.ToFunction.FieldName }, 0)
                {
                    Tag = m, Selected = i == 0
                };
                xpStructureInterface.Items.Add(LaForce);
                i++;
            }
            var MyLexer = new iNetCustomCodeLexer(ParentComponent);
            syntaxEdit1.Lexer = MyLexer;
            syntaxEdit1.EditMargin.Visible = false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Matches on friendly name. If the mapping names a field, the field with that name in the
        /// parameter's structure is returned instead of the parameter itself. Returns null when no
        /// parameter name matches.
        /// </summary>
        private ReflectedParameter GetParameter(ReflectedFunction Function, FunctionParameterMapping mapping)
        {
            foreach (ReflectedParameter param in Function.Parameters)
            {
                if (param.FriendlyName == mapping.ParameterName)
                {
                    if (mapping.FieldName != null)
                    {
                        return ParentModule.Structures[param.StructureIdentifier].Fields.GetByFriendlyName(mapping.FieldName);
                    }
                    return param;
                }
            }
            return null;
        }

        /// <summary>
        /// The custom function itself is checked before its reflected functions, and the first
        /// function whose name matches decides the result.
        /// </summary>
        private ReflectedParameter GetParameter(FunctionParameterMapping mapping)
        {
            if (mapping.FunctionName == ParentFunction.FriendlyName)
            {
                return GetParameter(ParentFunction, mapping);
            }
            foreach (ReflectedFunction func in ParentFunction.ReflectedFunctions)
            {
                if (mapping.FunctionName == func.FriendlyName)
                {
                    return GetParameter(func, mapping);
                }
            }
            return null;
        }

        #endregion

        #region Events

        private void xpStructureInterface_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (xpStructureInterface.SelectedIndices.Count > 0)
            {
                var Mapping = xpStructureInterface.SelectedItems[0].Tag as Mapping;
                if (Mapping != null)
                {
                    linkLabel1.Visible = true;
                    var FromParameter = GetParameter(Mapping.FromFunction);
                    var ToParameter = GetParameter(Mapping.ToFunction);
                    // If either end fails to resolve, MethodStub and the editor keep the previous
                    // row's content, even though the remove link is already showing.
                    if ((FromParameter != null) && (ToParameter != null))
                    {
                        // Example result: "private void Transform (T1 x, ref T2 y)", with the
                        // types taken from GetDataDeclarer.
                        MethodStub = String.Format("private void Transform ({0} {1}, ref {2} {3})", GetDataDeclarer(FromParameter), FromParameter.FriendlyName, GetDataDeclarer(ToParameter), ToParameter.FriendlyName);
                        RefreshCodeSnippet(Mapping);
                        // Loading the snippet just raised TextChanged, so the save image is hidden
                        // again because nothing has been edited yet.
                        pictureBox1.Visible = false;
                    }
                }
            }
        }

        private void linkLabel1_LinkClicked(object sender, EventArgs e)
        {
            if (MessageBox.Show("All changes will be lost. Do you really want to delete the transformation code?", Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                if (xpStructureInterface.SelectedIndices.Count > 0)
                {
                    var Mapping = xpStructureInterface.SelectedItems[0].Tag as Mapping;
                    if (Mapping != null)
                    {
                        // The body is cleared on the mapping right away, without waiting for the
                        // save image to be clicked.
                        Mapping.Transformation = string.Empty;
                        // This shows the placeholder, and the TextChanged it raises leaves the
                        // save image visible.
                        RefreshCodeSnippet(Mapping);
                    }
                }
            }
        }

        private void pictureBox2_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a form shown modally closes it.
            DialogResult = DialogResult.OK;
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            if (xpStructureInterface.SelectedIndices.Count > 0)
            {
                var Mapping = xpStructureInterface.SelectedItems[0].Tag as Mapping;
                if (Mapping != null)
                {
                    // GetInnerCode relies on MethodStub still appearing in the editor text to find
                    // where the body starts.
                    Mapping.Transformation = GetInnerCode();
                    MessageBox.Show("Transformation saved.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            // The image is hidden even when no row is selected and nothing was saved.
            pictureBox1.Visible = false;
        }

        private void iNetCheckTransformations_KeyDown(object sender, KeyEventArgs e)
        {
            // Return and Escape both close the dialog with DialogResult.OK, so Escape does not
            // cancel.
            if (e.KeyCode == Keys.Return)
            {
                pictureBox2_Click(null, null);
            }
            if (e.KeyCode == Keys.Escape)
            {
                pictureBox2_Click(null, null);
            }

        }

        private void syntaxEdit1_TextChanged(object sender, EventArgs e)
        {
            // This runs on any text change, including text set by RefreshCodeSnippet.
            pictureBox1.Visible = true;
        }




        #endregion
    }
}
