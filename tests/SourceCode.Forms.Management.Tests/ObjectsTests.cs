/*
 * Tests that the forms manager sends the right call for views, control types, formatting and
 * validation patterns and files, and that it reads back what a fake host server answers. Each
 * handler builds its answer with the library's own readers and Save methods, so the tests check
 * that data survive the trip through the archive. Themes and links are checked without a server,
 * through their XML and JSON readers and writers.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using SourceCode.Clients.Tests;
using SourceCode.Forms.Management.Filters;
using SourceCode.Serialization;
using Xunit;

namespace SourceCode.Forms.Management.Tests
{
    /// <summary>
    /// Views, control types, formatting patterns and files, read from the forms server's answers.
    /// </summary>
    public class ObjectsTests
    {
        /// <summary>
        /// Like FormRows, this is an empty table of name:type columns, with untyped names becoming
        /// String. Its column order fixes the order of values in the rows the view test adds.
        /// </summary>
        internal static DataTable ViewRows()
        {
            var table = new DataTable();
            foreach (var column in new[] { "ID:Guid", "TypeID:Int32", "Name", "DisplayName", "Description", "CategoryPath", "CreatedBy", "CreatedDate:DateTime", "ModifiedBy",
                "ModifiedDate:DateTime", "Flags:Int32", "Version:Int32", "IsCheckedOut:Boolean", "CheckedOutBy", "RenderVersion:Int32", "Parameters", "SourceTypeID:Int32", "SourceID", "SourceVersion:Int32", "__Group" })
            {
                var parts = column.Split(':');
                table.Columns.Add(parts[0], Type.GetType("System." + (parts.Length > 1 ? parts[1] : "String")));
            }
            return table;
        }

        [Fact]
        public void GetViewsGroupsTheViewsTheServerReturns()
        {
            Guid list = Guid.NewGuid(), item = Guid.NewGuid();
            var manager = FakeHostServer.Connect<FormsManager>((method, args) =>
            {
                var criteria = new Criteria();
                criteria.Load(new ArchiveX((byte[])args[1]));
                var rows = ViewRows();
                // The list view has a parameter XML, an object source named LeaveRequest and the
                // group value HR.
                rows.Rows.Add(list, 1, "Leave List", null, null, "HR", null, DateTime.UtcNow, null, DateTime.UtcNow, 0, 1, false, null, 2,
                    "<Parameters><Parameter ID=\"" + Guid.NewGuid() + "\" DataType=\"Text\"><Name>Status</Name></Parameter></Parameters>", (int)ViewSourceType.Object, "LeaveRequest", 4, "HR");
                // The item view has no source: its three source columns are DBNull, and the test
                // expects a null Source. Its __Group of hr in lower case still lands in the same
                // single group as HR.
                rows.Rows.Add(item, 0, "Leave Item", null, null, "HR", null, DateTime.UtcNow, null, DateTime.UtcNow, 0, 1, false, null, 2, null, DBNull.Value, DBNull.Value, DBNull.Value, "hr");
                ViewInfoCollection views = ViewInfo.Read(rows.CreateDataReader(), false, criteria);
                // The total of two comes before the explorer in the answer.
                return FakeHostServer.Answer(ax => { ax.AddInt32(2); views.Explorer.Save(ax); });
            }, out FakeHostServer host);

            // A page size and index of zero, no filter, and one grouper by category path. The
            // group's members come back in row order.
            var query = new Criteria(0, 0, null);
            query.Groupers.Add(new Grouper(GroupProperty.ViewCategoryPath));
            ViewExplorer explorer = manager.GetViews(query);

            Assert.Equal("GetViewsAx", host.Last.Method);
            ViewExplorer.Group group = explorer.Groups.Single();
            Assert.Equal(new[] { list, item }, group.Members.Select(v => v.Guid));
            Assert.Equal("LeaveRequest", explorer.Views[list].Source.SourceID);
            Assert.Equal("Status", explorer.Views[list].Parameters.Single().Name);
            Assert.Null(explorer.Views[item].Source);
        }
    
        [Fact]
        public void ControlTypePropertiesComeFromTheTypesPropertiesXml()
        {
            var manager = FakeHostServer.Connect<FormsManager>((method, args) =>
            {
                var explorer = new ControlTypeExplorer();
                // The XML mixes attribute cases (ID and id, friendlyname and FriendlyName) and
                // holds a Group element that is not a Prop. The expected list has just the two
                // props, so reading skips the group and matches attribute names in either case.
                var textBox = new ControlTypeInfo { Name = "TextBox", Properties =
                    "<Properties><Prop ID=\"Text\" friendlyname=\"Text\" type=\"string\"><Value>a</Value></Prop><Group /><Prop id=\"ControlExpression\" FriendlyName=\"Expression\" /></Properties>" };
                explorer.ControlTypes.Add(textBox);
                // The answer writes a version number before the explorer.
                return FakeHostServer.Answer(ax => { ax.AddVersion(4); explorer.Save(ax); });
            }, out FakeHostServer host);

            ControlTypeInfo type = manager.GetControlTypes().ControlTypes["TextBox"];

            Assert.Equal("GetControlTypesAx", host.Last.Method);
            // GetControlTypes sends ASP.NET as its second argument.
            Assert.Equal("ASP.NET", host.Last.Args[1]);
            Assert.Equal(new[] { "Text:Text", "ControlExpression:Expression" }, type.ControlTypeProperties.Select(p => p.ID + ":" + p.DisplayName));
        }

        [Fact]
        public void FormattingPatternsTravelWithTheirInstances()
        {
            // Plays the store: save calls add to it, and every other call is answered with its
            // contents.
            FormattingPatternExplorer stored = new FormattingPatternExplorer(null);
            var manager = FakeHostServer.Connect<FormsManager>((method, args) =>
            {
                if (method == "SaveFormattingPatternAx")
                {
                    var pattern = new FormattingPattern();
                    pattern.Load(new ArchiveX((byte[])args[0]));
                    stored.FormattingPatterns.Add(pattern);
                    // The save call gets null back, and CreateFormattingPattern still completes.
                    return null;
                }
                // stored.Save is passed as the archive writer, so the answer holds whatever
                // patterns have been saved by then.
                return FakeHostServer.Answer(stored.Save);
            }, out FakeHostServer host);

            var currency = new FormattingPattern { Name = "Currency" };
            currency.Instances.Add(new FormattingPatternInstance { Name = "Rand", Culture = "en-ZA", Pattern = "R #,##0.00", PreviewText = "R 1,234.50" });
            manager.CreateFormattingPattern(currency);
            FormattingPatternCollection patterns = manager.GetFormattingPatterns("en-ZA").FormattingPatterns;

            // The Guid held by currency on the client matches the one read back, and the
            // collection can be indexed by name or by Guid.
            Assert.Equal(currency.Guid, patterns["Currency"].Guid);
            // The lookup by EN-za finds the en-ZA instance, so culture matching ignores case.
            Assert.Equal("R #,##0.00", patterns[currency.Guid].Instances.GetByCulture("EN-za").Pattern);
        }

        [Fact]
        public void ValidationPatternFlagsReachTheServer()
        {
            // The handler decodes the pattern into received and echoes it back, so the test can
            // read the flags the server saw.
            var received = new ValidationPattern();
            var manager = FakeHostServer.Connect<FormsManager>((method, args) =>
            {
                received.Load(new ArchiveX((byte[])args[0]));
                return FakeHostServer.Answer(received.Save);
            }, out FakeHostServer host);

            manager.SetValidationPattern(new ValidationPattern { Name = "Code", Pattern = "^[0-9]{4}$", Message = "Four digits", Flags = 1 });

            Assert.Equal("SetValidationPatternAx", host.Last.Method);
            Assert.Equal(1, received.Flags);
        }

        [Fact]
        public void ThemesWriteOneElementEach()
        {
            // A plain table with the three columns given to Theme.Read; no server is involved.
            var rows = new DataTable();
            rows.Columns.Add("ID", typeof(Guid));
            rows.Columns.Add("Name");
            rows.Columns.Add("Flags", typeof(int));
            rows.Rows.Add(Guid.NewGuid(), "Lithium", 1);
            rows.Rows.Add(Guid.NewGuid(), "Platinum", 0);
            var xml = new System.Xml.XmlDocument();
            xml.LoadXml(Theme.Read(rows.CreateDataReader()).ToXml());

            // Each row becomes one Theme element under Themes, in row order, with its name as a
            // Name child.
            Assert.Equal(new[] { "Lithium", "Platinum" }, xml.SelectNodes("/Themes/Theme/Name").Cast<System.Xml.XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public void LargeFilesAreReadInChunksFromTheServer()
        {
            // 5000 bytes whose values count up and wrap at 256, so any misplaced chunk changes the
            // content.
            byte[] file = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            var manager = FakeHostServer.Connect<FormsManager>((method, args) =>
            {
                // The handler plays a chunked read: args[1] is the offset and args[2] the
                // requested size. Each answer is the file's full length as eight bytes, followed
                // by the chunk, cut short at the end of the file.
                long offset = Convert.ToInt64(args[1]);
                int size = (int)Math.Min((int)args[2], file.Length - offset);
                return BitConverter.GetBytes((long)file.Length).Concat(file.Skip((int)offset).Take(size)).ToArray();
            }, out FakeHostServer host);

            // With an initial buffer of 1500 and a buffer of 1000, the expected offsets are 0,
            // 1500, 2500, 3500 and 4500. That makes five calls, and the last returns only 500
            // bytes, since 4500 plus 1000 passes 5000.
            Assert.True(manager.TryGetFileContents("hash", out Stream stream, bufferSize: 1000, initialBufferSize: 1500, loadAheadLevel: 2));
            var copy = new MemoryStream();
            stream.CopyTo(copy);

            Assert.Equal(file, copy.ToArray());
            Assert.Equal(new long[] { 0, 1500, 2500, 3500, 4500 }, host.Calls.Select(c => Convert.ToInt64(c.Args[1])));
        }
    
        [Fact]
        public void LinksReadAndWriteTheirJson()
        {
            var link = new ObjectModel.Link();
            // The key NAME in capitals still fills the name, and owner is not written back. The
            // expected output has id, version 3, name, displayName and url, in that order.
            link.FromJson("{\"id\":\"6f1c2a0e-0000-4000-8000-000000000001\",\"NAME\":\"Intranet\",\"displayName\":\"Intranet home\",\"owner\":\"bob\",\"url\":\"http://intranet/\"}");

            Assert.Equal("Intranet home", link.DisplayName);
            Assert.Equal("{\"id\":\"6f1c2a0e-0000-4000-8000-000000000001\",\"version\":\"3\",\"name\":\"Intranet\",\"displayName\":\"Intranet home\",\"url\":\"http://intranet/\"}", link.ToJson());
        }
    }
}
