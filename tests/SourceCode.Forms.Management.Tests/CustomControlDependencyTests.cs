/*
 * Tests the custom control broker against a fake host server that answers the forms manager's
 * calls by method name. The fake returns one control type, two views and no forms; only the Orders
 * view's definition holds a control of the Rating type. The broker must list the custom control
 * once, mark it as used and, once its ID is set, report the Orders view as its single dependency.
 */
using System;
using System.Linq;
using SourceCode.Clients.Tests;
using SourceCode.Forms.Controls.Web.SDK.CustomControls;
using SourceCode.Forms.Management.Filters;
using SourceCode.Serialization;
using SourceCode.SmartObjects.Services.CustomControl.ServiceObjects;
using Xunit;

namespace SourceCode.Forms.Management.Tests
{
    /// <summary>
    /// The custom control broker's List and Dependencies: the views and forms whose definitions
    /// hold a control of the custom control's type, found through the forms manager.
    /// </summary>
    public class CustomControlDependencyTests
    {
        [Fact]
        public void AViewThatHoldsTheCustomControlIsItsDependency()
        {
            Guid orders = Guid.NewGuid(), other = Guid.NewGuid();
            var rating = new ControlTypeInfo { Name = "Rating", DisplayName = "Rating", Properties = "<Properties />" };
            // Rating is given an implementation on the CustomControl platform; it is the only type
            // the fake returns.
            rating.Implementations.Add(new ControlTypeImplementation { Platform = "CustomControl", FullName = "rating" });
            var manager = FakeHostServer.Connect<FormsManager>((method, args) =>
            {
                // Any method not handled below throws, so an unexpected server call fails the test
                // with the method's name.
                switch (method)
                {
                    case "GetControlTypesAx":
                        var types = new ControlTypeExplorer();
                        types.ControlTypes.Add(rating);
                        return FakeHostServer.Answer(ax => { ax.AddVersion(4); types.Save(ax); });
                    case "GetViewsAx":
                        var criteria = new Criteria();
                        // args[1] holds the serialized criteria, loaded so ViewInfo.Read applies
                        // the same filter the broker sent.
                        criteria.Load(new ArchiveX((byte[])args[1]));
                        var views = ObjectsTests.ViewRows();
                        // Row values are positional; the view GUID, "Orders" and "Order Item" are
                        // the values the dependency must return.
                        views.Rows.Add(orders, 0, "Orders", "Order Item", null, "Sales", null, DateTime.UtcNow, null, DateTime.UtcNow, 0, 1, false, null, 2, null, DBNull.Value, DBNull.Value, DBNull.Value, "Sales");
                        views.Rows.Add(other, 0, "Customers", "Customer Item", null, "Sales", null, DateTime.UtcNow, null, DateTime.UtcNow, 0, 1, false, null, 2, null, DBNull.Value, DBNull.Value, DBNull.Value, "Sales");
                        ViewInfoCollection read = ViewInfo.Read(views.CreateDataReader(), false, criteria);
                        return FakeHostServer.Answer(ax => { ax.AddInt32(2); read.Explorer.Save(ax); });
                    case "GetFormsAx":
                        var formCriteria = new Criteria();
                        formCriteria.Load(new ArchiveX((byte[])args[1]));
                        // Form rows are read with the criteria sent, and the count written before
                        // the explorer is zero.
                        FormInfoCollection forms = FormInfo.Read(FormsManagerTests.FormRows().CreateDataReader(), true, formCriteria);
                        return FakeHostServer.Answer(ax => { ax.AddInt32(0); forms.Explorer.Save(ax); });
                    case "GetViewDefinition":
                        // Only the Orders view's definition holds a Rating control; every other
                        // view gets a TextBox.
                        string type = (Guid)args[1] == orders ? "Rating" : "TextBox";
                        return "<SourceCode.Forms><Views><View ID=\"" + args[1] + "\"><Controls><Control ID=\"" + Guid.NewGuid() + "\" Type=\"" + type + "\" /></Controls></View></Views></SourceCode.Forms>";
                }
                throw new InvalidOperationException(method);
            }, out FakeHostServer host);
            // The repository's GetFormsManager delegate hands the broker the manager connected to
            // the fake host.
            var broker = new CustomControlManagement(null, new CustomControlRepository { GetFormsManager = () => manager });

            CustomControlManagement listed = Assert.Single(broker.List());
            // Usage is the string True once a view uses the type.
            Assert.Equal("True", listed.Usage);

            broker.ID = listed.ID;
            ControlTypeDependency dependency = Assert.Single(broker.GetControlDependencies());
            // Joining the fields with '|' checks ID, usage kind, name and display name in one
            // comparison.
            Assert.Equal(orders.ToString() + "|View|Orders|Order Item", string.Join("|", dependency.ID, dependency.Usage, dependency.Name, dependency.DisplayName));
        }
    }
}
