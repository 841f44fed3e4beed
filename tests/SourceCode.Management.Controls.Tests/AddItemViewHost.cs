using System;
using System.Linq;
using System.Windows.Forms;
using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Tree;
using SourceCode.Management.Controls.Tree.NodeControls;

namespace SourceCode.Management.Controls.Tests
{
    /// <summary>
    /// The add item dialog's tree in a form: the source's items under their categories, and the
    /// deployable ones no category shows under the uncategorised node. Prints each row of the
    /// expanded tree, indented by its level, with the name of the type it shows.
    /// </summary>
    internal static class AddItemViewHost
    {
        public static int Run()
        {
            const string Ns = "urn:test/Sales";
            var model = Model.Create("Sales");
            model.Members.Add(new ComplexType("Orders", "urn:SourceCode/Category", new TypeRef("Category", "urn:SourceCode/Category")));
            model.Members.Add(new ComplexType("Order", Ns, new TypeRef("SmartObject", "urn:SourceCode/SmartObjects")) { Flags = ComplexTypeFlags.Deployable });
            model.Members.Add(new ComplexType("Draft", Ns, new TypeRef("SmartObject", "urn:SourceCode/SmartObjects")));

            var tree = new TreeViewAdv { Dock = DockStyle.Fill };
            tree.NodeControls.Add(new NodeTextBox { DataPropertyName = "Name" });
            var form = new Form { Text = "Package", Width = 400, Height = 300 };
            form.Controls.Add(tree);
            int result = 0;
            form.Shown += (sender, e) => form.BeginInvoke(new Action(() =>
            {
                try
                {
                var view = new AddItemView(model, null, model);
                tree.Model = view;
                tree.ExpandAll();
                foreach (var node in tree.AllNodes)
                {
                    var item = (ViewModelNode)node.Tag;
                    Console.WriteLine("{0}{1}{2}", new string(' ', node.Level * 2), item.GetType().Name, item.UnderlyingItem is ComplexType ? " " + item.Name : "");
                }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    result = 1;
                }
                form.Close();
            }));
            Application.Run(form);
            return result;
        }
    }
}
