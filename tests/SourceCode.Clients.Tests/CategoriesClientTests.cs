/*
 * Exercises the CategoryServer client against FakeHostServer. Tree builds the
 * GetCategoriesAndDataAx reply from tuples. The tests check how the client turns that reply into a
 * CategoryManager tree and how it caches categories by CRC. They also check what it sends to add
 * or delete categories and data, explore, search and list objects without rights. The manager id
 * given on loading is sent again on later calls, and accepted changes are applied to the local
 * tree too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Categories.Client;
using SourceCode.Serialization;
using Xunit;
using DataType = SourceCode.Categories.Client.CategoryServer.dataType;

namespace SourceCode.Clients.Tests
{
    public class CategoriesClientTests
    {
        private const string Runtime = "SourceCode.Categories.Runtime.CategoryServer";

        private static CategoryServer Connect(Func<string, object[], object> handler, out FakeHostServer server)
        {
            server = new FakeHostServer(handler);
            return new CategoryServer { Connection = server };
        }

        /// <summary>
        /// The GetCategoriesAndDataAx answer: the category CRC, the counts, then the categories and
        /// the data rows as nested archives. A null category list leaves the categories out, as the
        /// server does when the client's CRC is still current.
        /// </summary>
        private static byte[] Tree(int crc, (int id, int parent, string name)[] categories, params (int cat, string data, string name, DataType type)[] data)
        {
            // The header holds the CRC, the category count, a value left at 0 when there are no
            // rows, and the row count. The data archive is always written and is empty when there
            // are no rows.
            return FakeHostServer.Answer(ax =>
            {
                ax.AddInt32(crc);
                ax.AddInt32(categories == null ? 0 : categories.Length);
                ax.AddInt32(data.Length == 0 ? 0 : 9);
                ax.AddInt32(data.Length);
                if (categories != null)
                    ax.AddByteArray(FakeHostServer.Answer(c =>
                    {
                        foreach (var cat in categories)
                        {
                            // Each category record: id, parent id, name, display name, an empty
                            // string, 0, a new Guid, 7, then a path made from the name.
                            c.AddInt32(cat.id);
                            c.AddInt32(cat.parent);
                            c.AddString(cat.name);
                            // Category 3 is sent without a display name, and the first test
                            // expects its DisplayName to fall back to the name, EMEA.
                            c.AddString(cat.id == 3 ? null : cat.name + " display");
                            c.AddString("");
                            c.AddInt32(0);
                            c.AddGuid(Guid.NewGuid());
                            c.AddInt64(7);
                            c.AddString("/" + cat.name);
                        }
                    }));
                ax.AddByteArray(FakeHostServer.Answer(d =>
                {
                    foreach (var row in data)
                    {
                        // Each data row: category id, data value, name, a fixed path, a new Guid,
                        // 1, then the data type as its number.
                        d.AddInt32(row.cat);
                        d.AddString(row.data);
                        d.AddString(row.name);
                        d.AddString("/path");
                        d.AddGuid(Guid.NewGuid());
                        d.AddInt64(1);
                        d.AddInt32((int)row.type);
                    }
                }));
            });
        }

        /// <summary>
        /// Root 1, Sales 2 under it and EMEA 3 under Sales form the tree. Lost 7 names parent 99,
        /// which is not in the list, and LostChild 8 hangs below Lost, so both are orphans.
        /// </summary>
        private static readonly (int, int, string)[] Sales =
        {
            (1, 0, "Root"), (2, 1, "Sales"), (3, 2, "EMEA"), (7, 99, "Lost"), (8, 7, "LostChild")
        };

        [Fact]
        public void GetCategoryManagerReadsTheTreeAndItsDataAndDropsOrphans()
        {
            CategoryServer client = Connect((m, a) => Tree(11, Sales, (3, "42", "Leave", DataType.Workflow), (7, "43", "Gone", DataType.Form)), out FakeHostServer server);

            CategoryManager manager = client.GetCategoryManager(5, true);

            Assert.Equal(Runtime, server.Last.Type);
            Assert.Equal("GetCategoriesAndDataAx", server.Last.Method);
            // Manager id 5 and the data flag go with an empty string and two zeros. The fourth
            // value is the CRC the client holds, which is 0 before any reply is cached.
            Assert.Equal(new object[] { 5, "", true, 0, 0 }, server.Last.Args);
            // Orphans 7 and 8 are dropped, leaving only the three connected categories, in the
            // order sent.
            Assert.Equal(new[] { 1, 2, 3 }, manager.Categories.Select(c => c.Id));
            Assert.Equal(1, manager.RootCategory.Id);
            // Lookup by name ignores letter case, since "SALES" finds Sales. A missing name throws
            // KeyNotFoundException, naming the item in its message.
            Category sales = manager.Categories["SALES"];
            Category emea = manager.Categories.GetCategoryById(3);
            Assert.Same(sales, emea.ParentCategory);
            Assert.Same(emea, sales.GetChildCategories().Single());
            Assert.Equal("EMEA", emea.Metadata.DisplayName);
            CategoryData leave = emea.DataList.Single();
            Assert.Equal(("42", "Leave", DataType.Workflow), (leave.Data, leave.Name, leave.DataType));
            KeyNotFoundException missing = Assert.Throws<KeyNotFoundException>(() => manager.Categories["Lost"]);
            Assert.Equal("The item 'Lost' was not found in the collection.", missing.Message);
        }

        [Fact]
        public void AnUnchangedCrcReusesTheCachedCategoriesWithOrWithoutOrphans()
        {
            int calls = 0;
            // Only the first reply carries categories; every later reply has CRC 11 and a null
            // category list.
            CategoryServer client = Connect((m, a) => ++calls == 1 ? Tree(11, Sales) : Tree(11, null), out FakeHostServer server);
            client.GetCategoryManager(5, false);

            CategoryManager again = client.GetCategoryManager(5, false);
            CategoryManager withOrphans = client.GetCategoryManager(5, false, true);

            // The second call sends back CRC 11 from the first reply.
            Assert.Equal(11, server.Calls[1].Args[3]);
            Assert.Equal(new[] { 1, 2, 3 }, again.Categories.Select(c => c.Id));
            // The cache still holds the orphans, so asking for them gives all five ids although
            // this reply had no categories.
            Assert.Equal(new[] { 1, 2, 3, 7, 8 }, withOrphans.Categories.Select(c => c.Id));
            Assert.Equal(1, again.RootCategory.Id);
        }

        [Fact]
        public void AddCategorySendsItUnderTheRootAndTakesTheServersIds()
        {
            Guid guid = Guid.NewGuid();
            // CreateCategory answers with XML giving the new id 12, a Guid and object rights 3.
            // Every other call gets a tree holding only the root.
            CategoryServer client = Connect((m, a) => m == "CreateCategory"
                ? (object)("<categories><category id=\"12\" guid=\"" + guid + "\" objectrights=\"3\" /></categories>")
                : Tree(11, new[] { (1, 0, "Root") }), out FakeHostServer server);
            CategoryManager manager = client.GetCategoryManager(5, false);
            Category hr = manager.NewCategory();
            hr.Name = "HR";
            hr.Metadata.DisplayName = "Human resources";

            client.AddCategory(hr);

            Assert.Equal(5, server.Last.Args[0]);
            // The category is sent as XML under manager id 5, with its name, its display name and
            // the root, id 1, as parent.
            XElement sent = XElement.Parse((string)server.Last.Args[1]).Element("category");
            Assert.Equal("HR", (string)sent.Attribute("name"));
            Assert.Equal("Human resources", (string)sent.Element("metadata").Element("display").Element("displayname"));
            Assert.Equal("1", (string)sent.Element("parentcategories").Element("parentcategory").Attribute("id"));
            // The server's id, Guid and rights are copied onto the same Category object, which is
            // then found by id 12 and as the root's only child.
            Assert.Equal((12, guid, 3L), (hr.Id, hr.Guid, hr.ObjectRights));
            Assert.Same(hr, manager.Categories.GetCategoryById(12));
            Assert.Same(hr, manager.RootCategory.GetChildCategories().Single());
        }

        [Fact]
        public void DeleteCategorySendsItsDescendantsAndRefusesTheRoot()
        {
            CategoryServer client = Connect((m, a) => m == "DeleteCategory" ? (object)new List<string> { "/Sales" } : Tree(11, Sales), out FakeHostServer server);
            CategoryManager manager = client.GetCategoryManager(5, false);

            Exception root = Assert.Throws<Exception>(() => client.DeleteCategory(manager.RootCategory));
            List<string> deleted = client.DeleteCategory(manager.Categories.GetCategoryById(2));

            Assert.Equal("The root category cannot be deleted.", root.Message);
            Assert.Equal(new[] { "/Sales" }, deleted);
            // Deleting Sales, id 2, sends it and its child EMEA, id 3, and removes both locally,
            // leaving only the root.
            Assert.Equal(new[] { "2", "3" }, XElement.Parse((string)server.Last.Args[1]).Elements("category").Select(c => (string)c.Attribute("id")));
            Assert.Equal(new[] { 1 }, manager.Categories.Select(c => c.Id));
        }

        [Fact]
        public void AddCategoryDataSendsTheItemAndAddsItLocally()
        {
            CategoryServer client = Connect((m, a) => m == "CreateObjectCategory" ? null : Tree(11, Sales), out FakeHostServer server);
            Category sales = client.GetCategoryManager(5, false).Categories.GetCategoryById(2);

            client.AddCategoryData(sales, "1234", "SmartObject", "Customer");

            // The call carries manager id 5, category id 2 and the three strings. The type name
            // SmartObject becomes the DataType of the new local item, found by its data value.
            Assert.Equal(new object[] { 5, 2, "1234", "SmartObject", "Customer" }, server.Last.Args);
            Assert.Equal(DataType.SmartObject, sales.DataList["1234"].DataType);
        }

        [Fact]
        public void AnUnknownDataTypeIsRefusedBeforeAnyCall()
        {
            CategoryServer client = Connect((m, a) => null, out FakeHostServer server);

            // Spreadsheet is not a name of the data type enum, so the call throws before anything
            // is sent.
            ArgumentException e = Assert.Throws<ArgumentException>(() => client.GetCategoryManagerData(5, true, "Spreadsheet"));

            Assert.Equal("The data type is not a valid CategoryServer.dataType name.", e.Message);
            Assert.Empty(server.Calls);
        }

        [Fact]
        public void GetCategoryExplorerReadsTheCategoriesThatStartWithAName()
        {
            // A byte 1 comes before each row and a byte 0 after the last. The row holds id 2,
            // parent 1, name, display name, "d", 0, a Guid, 4 and the path.
            byte[] rows = FakeHostServer.Answer(ax =>
            {
                ax.AddByte(1);
                ax.AddInt32(2); ax.AddInt32(1); ax.AddString("Sales"); ax.AddString("Sales dept"); ax.AddString("d");
                ax.AddInt32(0); ax.AddGuid(Guid.NewGuid()); ax.AddInt64(4); ax.AddString("/Sales");
                ax.AddByte(0);
            });
            CategoryServer client = Connect((m, a) => rows, out FakeHostServer server);

            CategoryExplorer explorer = client.GetCategoryExplorer(5, false, "Sa", false);

            // The name prefix goes first and the manager id second.
            Assert.Equal(("GetCategoriesStartsWithAx", "Sa", 5), (server.Last.Method, server.Last.Args[0], server.Last.Args[1]));
            Category sales = explorer.Categories.Single();
            Assert.Equal((2, 1, "Sales dept", "/Sales"), (sales.Id, sales.ParentCatId, sales.Metadata.DisplayName, sales.Path));
        }

        [Fact]
        public void SearchReadsMatchesAndRejectsDataThatIsNeitherNumberNorGuid()
        {
            Guid form = Guid.NewGuid();
            // The handler reads badData each time it runs, so setting it later makes only the
            // second search return form data that is neither a number nor a Guid.
            string badData = null;
            CategoryServer client = Connect((m, a) => FakeHostServer.Answer(ax =>
            {
                // Each row: name, display name, category id, path, data and type name; the first
                // is EMEA in category 3, with data 17 of type Category.
                foreach (var row in new[] { (3, "EMEA", "17", "Category"), (-1, "Leave form", badData ?? form.ToString(), "form") })
                {
                    ax.AddByte(1);
                    ax.AddString(row.Item2); ax.AddString("display"); ax.AddInt32(row.Item1);
                    ax.AddString("/Sales"); ax.AddString(row.Item3); ax.AddString(row.Item4);
                }
                ax.AddByte(0);
            }), out FakeHostServer server);

            CategoryDataCollection found = client.SearchCategoriesAndData("E*", 1, 10);
            badData = "not-an-id";
            FormatException e = Assert.Throws<FormatException>(() => client.SearchCategoriesAndData("E*", 1, 10));

            Assert.Equal(new object[] { "E*", 1, 10 }, server.Calls[0].Args);
            Assert.Equal(("EMEA", "17", DataType.Category, 3), (found[0].Name, found[0].Data, found[0].DataType, found[0].Category.Id));
            // The lowercase type name form still reads as DataType.Form, and category id -1 leaves
            // the row with no Category.
            Assert.Equal((form.ToString(), DataType.Form), (found[1].Data, found[1].DataType));
            Assert.Null(found[1].Category);
            Assert.Equal("The category data must be a number or a GUID.", e.Message);
        }

        [Fact]
        public void DeniedObjectsAreReadFromTheServersList()
        {
            Guid guid = Guid.NewGuid();
            CategoryServer client = Connect((m, a) => FakeHostServer.Answer(ax =>
            {
                ax.AddInt32(1);
                // A count of 1 comes first, then one denied object written by its own Save, so the
                // read-back checks that reading matches Save.
                new CategoryDeniedObject("Leave", "Workflow", guid, "/Sales", "K2:jdoe", Hosting.Server.Interfaces.IdentityType.Group).Save(ax);
            }), out FakeHostServer server);

            CategoryDeniedObject denied = client.GetCategoriesAndDataWithoutRights(9, 5, 2L, true).Single();

            Assert.Equal(new object[] { 9, 5, 2L, true }, server.Last.Args);
            Assert.Equal(("Leave", guid, "K2:jdoe", Hosting.Server.Interfaces.IdentityType.Group), (denied.Name, denied.Guid, denied.IdentityFQN, denied.IdentityType));
        }

        [Fact]
        public void DeleteCategoryDataWithoutATypeAsksTheServerToDeleteTheValue()
        {
            CategoryServer client = Connect((m, a) => 1, out FakeHostServer server);

            client.DeleteCategoryData("Forms", "1234");

            Assert.Equal("DeleteObjectCategory", server.Last.Method);
            Assert.Equal(new object[] { "Forms", "1234" }, server.Last.Args);
        }
    }
}
