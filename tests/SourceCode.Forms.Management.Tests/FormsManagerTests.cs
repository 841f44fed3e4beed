/*
 * Tests the forms manager's calls to the forms server against a fake host server whose handler
 * plays the server side. The first test decodes the criteria archive the handler receives. It
 * answers with one form row read through FormInfo.Read, then checks that the filter, the total
 * count and the form's fields come back whole. The second test answers the session calls through
 * Session and checks that a form definition is fetched once and kept until CheckInForm sends a
 * form context. After the check-in it is fetched again.
 */
using System;
using System.Data;
using System.Linq;
using SourceCode.Clients.Tests;
using SourceCode.Forms.Management.Filters;
using SourceCode.Serialization;
using Xunit;

namespace SourceCode.Forms.Management.Tests
{
    public class FormsManagerTests
    {
        /// <summary>
        /// An Or of two operands: Name equal to one text, or CategoryPath containing another. The
        /// test later checks that both operands survive the trip through the archive.
        /// </summary>
        private const string NameFilter =
            "<Or><Equals><Item SourceType=\"FormMember\" SourceID=\"Name\" DataType=\"Text\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue>Leave</SourceValue></Item></Equals>" +
            "<Contains><Item SourceType=\"FormMember\" SourceID=\"CategoryPath\" DataType=\"Text\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue>HR</SourceValue></Item></Contains></Or>";

        /// <summary>
        /// Builds an empty table whose columns follow the form rows FormInfo.Read consumes. Each
        /// entry is name:type, and a name with no type becomes a String column, so "Name" gives
        /// System.String and "Flags:Int32" gives System.Int32.
        /// </summary>
        internal static DataTable FormRows()
        {
            var table = new DataTable();
            foreach (var column in new[] { "ID:Guid", "TypeID:Int32", "ThemeID:Guid", "Name", "DisplayName", "Description", "CategoryPath", "Parameters", "CreatedBy",
                "CreatedDate:DateTime", "ModifiedBy", "ModifiedDate:DateTime", "Flags:Int32", "Version:Int32", "IsCheckedOut:Boolean", "CheckedOutBy", "RenderVersion:Int32", "__TotalResults:Int64" })
            {
                var parts = column.Split(':');
                // Type.GetType needs the full type name, hence the System. prefix before the short
                // name.
                table.Columns.Add(parts[0], Type.GetType("System." + (parts.Length > 1 ? parts[1] : "String")));
            }
            return table;
        }

        [Fact]
        public void GetFormsSendsTheXmlFilterAndReadsTheForms()
        {
            Guid leave = Guid.NewGuid();
            Criteria sent = null;
            // The handler gets the method name and its arguments. The criteria archive arrives as
            // the second argument and is decoded into sent, so the test can compare it with what
            // it passed.
            var manager = FakeHostServer.Connect<FormsManager>((method, args) =>
            {
                Assert.Equal("GetFormsAx", method);
                sent = new Criteria();
                sent.Load(new ArchiveX((byte[])args[1]));
                var rows = FormRows();
                // Values follow the column order of FormRows. The last one, 12, fills
                // __TotalResults, and the test later expects that total to reach the caller's
                // criteria.
                rows.Rows.Add(leave, 0, Guid.Empty, "Leave", "Leave request", null, "HR/Leave",
                    "<Parameters><Parameter ID=\"" + Guid.NewGuid() + "\" DataType=\"Number\"><Name>Days</Name><DefaultValue>1</DefaultValue></Parameter></Parameters>",
                    "denallix\\bob", DateTime.UtcNow, "denallix\\bob", DateTime.UtcNow, 0, 3, true, "denallix\\bob", 2, 12L);
                FormInfoCollection forms = FormInfo.Read(rows.CreateDataReader(), true, sent);
                // The answer holds the total first and then the explorer, in that order.
                return FakeHostServer.Answer(ax => { ax.AddInt32(sent.TotalResults); forms.Explorer.Save(ax); });
            }, out FakeHostServer host);

            var criteria = new Criteria(10, 0, (LogicalExpression)Expression.FromXml(NameFilter));
            // GetForms writes the answer's total back into the criteria it was given, which is why
            // criteria.TotalResults is checked below.
            FormExplorer explorer = manager.GetForms(criteria);

            Assert.Equal("SourceCode.Forms.Runtime.ManagementServer", host.Last.Type);
            Assert.Equal(criteria.Filter.ToXml(), sent.Filter.ToXml());
            Assert.Equal(2, ((Or)sent.Filter).Operands.Count);
            Assert.Equal(12, criteria.TotalResults);
            // The lookup by "leave" in lower case finds the form named Leave, so the name index
            // ignores case.
            FormInfo form = explorer.Forms["leave"];
            Assert.Equal(leave, form.Guid);
            Assert.Equal("denallix\\bob", form.CheckedOutBy);
            // The parameter list comes from the Parameters XML column of the row.
            Assert.Equal("Days", form.Parameters.Single().Name);
            Assert.Equal("1", form.Parameters["Days"].DefaultValue);
        }

        /// <summary>
        /// The forms server's answers to the calls the definition cache makes first.
        /// </summary>
        private static object Session(string method)
        {
            // Each answer writes its values in the order the manager reads them. The user versions
            // answer is a count of one followed by one name-and-date entry.
            switch (method)
            {
                case "GetUserProfileAx":
                    return FakeHostServer.Answer(ax =>
                    {
                        ax.AddString("K2:DENALLIX\\bob");
                        ax.AddString(null);
                        ax.AddBool(false);
                        ax.AddBool(false);
                        ax.AddInt32(0);
                        ax.AddInt32(0);
                    });
                case "GetUserVersionsAx":
                    return FakeHostServer.Answer(ax => { ax.AddInt32(1); ax.AddString(""); ax.AddDateTime(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc)); });
                case "GetFeaturesAx":
                    return FakeHostServer.Answer(ax => ax.AddInt32(0));
            }
            // Returning null for any other method lets a caller chain its own answers with ??, as
            // the caching test does.
            return null;
        }

        [Fact]
        public void FormDefinitionsAreCachedUntilAFormIsCheckedIn()
        {
            Guid form = Guid.NewGuid();
            // Session handles the calls the cache makes first. GetFormDefinition gets a minimal
            // definition holding only the form's ID, and every call is recorded in host.Calls.
            var manager = FakeHostServer.Connect<FormsManager>((method, args) => Session(method)
                ?? (method == "GetFormDefinition" ? "<SourceCode.Forms><Forms><Form ID=\"" + form + "\" /></Forms></SourceCode.Forms>" : null), out FakeHostServer host);

            string first = manager.GetFormDefinition(form);
            // Assert.Same proves the second call returns the cached string instance rather than a
            // newly fetched one.
            Assert.Same(first, manager.GetFormDefinition(form));
            Assert.Single(host.Calls, c => c.Method == "GetFormDefinition");

            // The handler answers CheckInContextsAx with null. The test then decodes that call's
            // first argument to confirm that one Form context for this form was sent.
            manager.CheckInForm(form);
            ContextCollection checkedIn = new ContextCollection();
            checkedIn.Load(new ArchiveX((byte[])host.Calls.Find(c => c.Method == "CheckInContextsAx").Args[0]));
            Assert.Equal(ContextType.Form, checkedIn.Single().ContextType);
            Assert.Equal(form, checkedIn.Single().Guid);

            // Equal but not Same: the content matches, and a count of two shows the definition was
            // fetched again after the check-in.
            Assert.Equal(first, manager.GetFormDefinition(form));
            Assert.Equal(2, host.Calls.Count(c => c.Method == "GetFormDefinition"));
        }
    }
}
