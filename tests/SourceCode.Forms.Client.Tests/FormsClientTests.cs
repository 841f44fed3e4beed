/*
 * Drives FormsClient against FakeHostServer, which hands every call to a delegate. Connect answers
 * the control type and theme calls itself and passes every other method to the delegate each test
 * supplies. The archives are built value by value with ArchiveX, and the styles, rules and
 * expressions inside them are written with the client's own Save methods so their layout matches
 * what the client reads. Each server test checks the call recorded in server.Last and the objects
 * the client parsed. The last tests run filters and styles through XML and archives without a
 * server.
 */
using System;
using System.Linq;
using SourceCode.Clients.Tests;
using SourceCode.Forms.Client;
using SourceCode.Forms.Client.Eventing;
using SourceCode.Forms.Client.Filters;
using SourceCode.Forms.Client.Styling;
using SourceCode.Serialization;
using Xunit;

namespace SourceCode.Forms.Client.Tests
{
    /// <summary>
    /// The forms client against a stand-in host server that answers with archives in the forms
    /// server's format, written here with the client's own Save methods where it has them.
    /// </summary>
    public class FormsClientTests
    {
        /// <summary>
        /// The type name every forms call is expected to reach, checked against server.Last.Type.
        /// </summary>
        private const string Server = "SourceCode.Forms.Runtime.ClientServer";
        /// <summary>
        /// Shared by ControlTypes and Control, so the control in each archive resolves to the one
        /// control type the server lists.
        /// </summary>
        private static readonly Guid TextBoxType = new Guid("1b6c2d0e-0000-4000-8000-000000000001");

        /// <summary>
        /// Uses grouped elements, with Font holding Size and Color. GetForm expects the #333 color
        /// and the 4px padding to appear on a control whose own styles leave them out.
        /// </summary>
        private const string TypeStyles = "<Styles><Style><Font><Size>10pt</Size><Color>#333</Color></Font><Padding><Default>4px</Default></Padding></Style></Styles>";
        /// <summary>
        /// Uses the flat FontSize element plus a solid border; the control's default style must
        /// keep this 12pt over the type's 10pt.
        /// </summary>
        private const string ControlStyles = "<Styles><Style><FontSize>12pt</FontSize><Border><Default><Style>Solid</Style><Width>1px</Width></Default></Border></Style></Styles>";
        /// <summary>
        /// The compared value sits in a SourceValue child rather than as element text. Event saves
        /// this rule, and the filter test builds on it.
        /// </summary>
        private const string Rule = "<Equals><Item SourceType=\"ViewMember\" SourceID=\"Name\" DataType=\"Text\" /><Item SourceType=\"Value\" DataType=\"Text\"><SourceValue>Leave</SourceValue></Item></Equals>";

        private static FormsClient Connect(Func<string, object[], object> formsServer, out FakeHostServer server)
        {
            // Only the two calls the client makes on its own while connecting are answered here.
            // Everything else, such as GetFormAx or GetViewAx, goes to formsServer with its method
            // name and arguments.
            return FakeHostServer.Connect<FormsClient>((method, args) =>
            {
                switch (method)
                {
                    case "GetControlTypes": return FakeHostServer.Answer(ControlTypes);
                    // A single zero, so the client receives no themes.
                    case "GetThemesAx": return FakeHostServer.Answer(ax => ax.AddInt32(0));
                    default: return formsServer(method, args);
                }
            }, out server);
        }

        /// <summary>
        /// Writes one control type named TextBox with its styles, thirteen placeholder strings, an
        /// OnChange event, a Clear method with one Boolean parameter named Keep, and an ASP.NET
        /// entry naming SourceCode.Forms.Controls.Web.TextBox. Values are read back in the order
        /// they were added, so inserting, dropping or reordering one misaligns everything after it.
        /// </summary>
        private static void ControlTypes(ArchiveX ax)
        {
            ax.AddInt32(1);
            ax.AddGuid(TextBoxType);
            ax.AddInt32(0);
            ax.AddInt32(0);
            ax.AddString("TextBox");
            ax.AddString("Text Box");
            ax.AddString("Input");
            ax.AddString("<Properties />");
            ax.AddBool(true);
            // Written with StyleCollection.Save, so the bytes follow the client's own style
            // layout.
            StyleCollection.FromXml(TypeStyles).Save(ax);
            // Exactly thirteen strings, method0 to method12; any other count shifts every later
            // value.
            for (int i = 0; i < 13; i++)
                ax.AddString("method" + i);
            ax.AddBool(true);
            ax.AddInt32(1);
            ax.AddString("OnChange");
            ax.AddBool(true);
            ax.AddInt32(1);
            ax.AddGuid(Guid.NewGuid());
            ax.AddString("Clear");
            ax.AddString("Clear");
            ax.AddString("Empties the box");
            ax.AddInt32((int)MethodReturnType.None);
            ax.AddBool(true);
            ax.AddInt32(1);
            ax.AddGuid(Guid.NewGuid());
            ax.AddString("Keep");
            ax.AddString("Keep");
            ax.AddString("");
            ax.AddBool(true);
            ax.AddInt32((int)ParameterDataType.Boolean);
            ax.AddBool(true);
            ax.AddInt32(1);
            ax.AddGuid(Guid.NewGuid());
            ax.AddString("ASP.NET");
            ax.AddString("SourceCode.Forms.Controls.Web.TextBox");
            ax.AddBool(false);
            ax.AddBool(true);
            ax.AddInt32(1);
            ax.AddGuid(Guid.NewGuid());
            ax.AddInt32(1);
            ax.AddGuid(Guid.NewGuid());
        }

        private static void Header(ArchiveX ax, Guid guid, string name)
        {
            ax.AddGuid(guid);
            ax.AddString(name);
            ax.AddString(name + " display");
        }

        /// <summary>
        /// One control of the TextBox type whose Text property is Hello and whose styles are
        /// ControlStyles; the name is written twice.
        /// </summary>
        private static void Control(ArchiveX ax, string name)
        {
            ax.AddInt32(1);
            ax.AddGuid(Guid.NewGuid());
            ax.AddGuid(TextBoxType);
            ax.AddGuid(Guid.Empty);
            ax.AddGuid(Guid.Empty);
            ax.AddString(name);
            ax.AddString(name);
            ax.AddBool(true);
            ax.AddInt32(1);
            ax.AddString("Text");
            ax.AddInt32(1);
            ax.AddString("Hello");
            ax.AddBool(true);
            StyleCollection.FromXml(ControlStyles).Save(ax);
            ax.AddBool(false);
        }

        /// <summary>
        /// One event whose handler runs a function, under a condition, with one action.
        /// </summary>
        private static void Event(ArchiveX ax)
        {
            // One event named Save, raised by OnClick from a control; in each run of flags written
            // below, only the first is true.
            ax.AddInt32(1);
            ax.AddGuid(Guid.NewGuid());
            ax.AddGuid(Guid.NewGuid());
            ax.AddInt32((int)EventType.User);
            ax.AddGuid(Guid.NewGuid());
            ax.AddString("Save");
            ax.AddString("Save");
            ax.AddInt32((int)EventSourceType.Control);
            for (int i = 0; i < 3; i++)
                ax.AddGuid(Guid.Empty);
            for (int i = 0; i < 7; i++)
                ax.AddBool(i == 0);
            ax.AddString("OnClick");
            ax.AddString("On Click");
            ax.AddInt32(0);

            // One handler of type If, whose single condition is Rule and whose single action runs
            // Execute synchronously. GetForm reads these back as Handler.Conditions and
            // Handler.Actions.
            ax.AddInt32(1);
            ax.AddGuid(Guid.NewGuid());
            ax.AddGuid(Guid.NewGuid());
            for (int i = 0; i < 4; i++)
                ax.AddBool(i == 0);
            ax.AddInt32((int)HandlerType.If);
            ax.AddInt32(0);
            ax.AddInt32(1);
            ax.AddGuid(Guid.NewGuid());
            ax.AddGuid(Guid.NewGuid());
            for (int i = 0; i < 4; i++)
                ax.AddBool(i == 0);
            ax.AddInt32(0);
            // Saved through LogicalExpressionCollection, so the condition reads back as an Equals
            // whose Left is the Name member.
            LogicalExpressionCollection.FromXml(Rule).Save(ax);
            ax.AddInt32(1);
            ax.AddGuid(Guid.NewGuid());
            ax.AddGuid(Guid.NewGuid());
            ax.AddInt32((int)ActionType.Execute);
            ax.AddInt32((int)ActionExecutionType.Synchronous);
            ax.AddInt32(0);
            for (int i = 0; i < 3; i++)
                ax.AddGuid(Guid.Empty);
            for (int i = 0; i < 4; i++)
                ax.AddBool(i == 0);
            for (int i = 0; i < 4; i++)
                ax.AddInt32(0);
            ax.AddBool(true);
            // This Concat expression is what GetForm exposes as handler.Function, with its one
            // value item as the only parameter.
            Expression.FromXml("<Concat><Item SourceType=\"Value\"><SourceValue>a</SourceValue></Item></Concat>").Save(ax);
        }

        /// <summary>
        /// Builds the GetFormAx answer: a form named Leave with the given guid, one Reason control
        /// and one event, with all remaining flags false.
        /// </summary>
        private static byte[] FormArchive(Guid guid)
        {
            return FakeHostServer.Answer(ax =>
            {
                ax.AddGuid(guid);
                ax.AddInt32(0);
                ax.AddInt32(0);
                ax.AddGuid(Guid.Empty);
                ax.AddString("Leave");
                ax.AddString("Leave Request");
                ax.AddString("Requests leave");
                ax.AddString("K2:Admin");
                ax.AddDateTime(DateTime.UtcNow);
                ax.AddString("K2:Admin");
                ax.AddDateTime(DateTime.UtcNow);
                ax.AddInt32(0);
                // Read back as form.Version, which the test expects to be 3.
                ax.AddInt32(3);
                ax.AddBool(false);
                ax.AddInt32(1);
                ax.AddBool(false);
                ax.AddBool(false);
                ax.AddBool(false);
                ax.AddBool(true);
                Control(ax, "Reason");
                ax.AddBool(false);
                ax.AddBool(true);
                Event(ax);
                ax.AddBool(false);
                ax.AddBool(false);
                ax.AddBool(false);
            });
        }

        [Fact]
        public void GetFormReadsItsControlsStylesAndEventsFromTheFormsServer()
        {
            Guid guid = Guid.NewGuid();
            // Every forms call receives this same form archive, whatever its arguments.
            FormsClient client = Connect((method, args) => FormArchive(guid), out FakeHostServer server);

            Form form = client.GetForm(guid);

            Assert.Equal(Server, server.Last.Type);
            Assert.Equal("GetFormAx", server.Last.Method);
            // The first argument is skipped, and the rest must be the guid, 0, an empty string and
            // true, in that order.
            Assert.Equal(new object[] { guid, 0, "", true }, server.Last.Args.Skip(1));
            Assert.Equal("Leave", form.Name);
            Assert.Equal(3, form.Version);

            Control reason = form.Controls.Single(c => c.Name == "Reason");
            Assert.Equal("TextBox", reason.Type.Name);
            Assert.Equal("SourceCode.Forms.Controls.Web.TextBox", reason.Type.FullName);
            // The method was written as Clear, so looking it up as clear requires names to match
            // regardless of case.
            Assert.Equal("Keep", reason.Type.Methods["clear"].Parameters.Single().Name);
            Assert.Equal("Hello", reason.Properties["Text"]);
            // The control's own values win, the type's fill in the rest.
            Style style = reason.Styles.DefaultStyle;
            Assert.Equal("12pt", style.FontSize);
            Assert.Equal("#333", style.Color);
            Assert.Equal(BorderStyle.Solid, style.Border.Default.Style);
            // The padding comes from the 4px default in TypeStyles, read as the number 4.
            Assert.Equal(4, style.Padding.Default.Value);

            Handler handler = form.Events.Single().Handlers.Single();
            var condition = Assert.IsType<Equals>(handler.Conditions.Single().Expressions.Single());
            Assert.Equal("Name", Assert.IsType<PropertyExpression>(condition.Left).SourceID);
            Assert.Equal(ActionType.Execute, handler.Actions.Single().ActionType);
            Assert.Equal("Concat", handler.Function.Name);
            Assert.IsType<ValueExpression>(handler.Function.Parameters.Single());
        }

        [Fact]
        public void GetViewReadsTheViewAndAsksForItTranslated()
        {
            Guid guid = Guid.NewGuid();
            FormsClient client = Connect((method, args) => FakeHostServer.Answer(ax =>
            {
                ax.AddGuid(guid);
                ax.AddString("Leave Item");
                ax.AddString("Leave Item");
                ax.AddString("");
                ax.AddInt32((int)ViewType.Capture);
                ax.AddString("K2:Admin");
                ax.AddDateTime(DateTime.UtcNow);
                ax.AddString("K2:Admin");
                ax.AddDateTime(DateTime.UtcNow);
                ax.AddInt32(0);
                ax.AddInt32(2);
                // This true is followed by the user name the client reports as CheckedOutBy; the
                // next test writes false here and no name.
                ax.AddBool(true);
                ax.AddString("K2:Designer");
                ax.AddInt32(1);
                ax.AddBool(false);
                ax.AddBool(false);
                ax.AddBool(false);
                ax.AddBool(true);
                Control(ax, "Days");
                // Five false values end the archive after the control.
                for (int i = 0; i < 5; i++)
                    ax.AddBool(false);
            }), out FakeHostServer server);

            View view = client.GetView(guid);

            Assert.Equal("GetViewAx", server.Last.Method);
            Assert.Equal(new object[] { guid, 0, "", true }, server.Last.Args.Skip(1));
            Assert.Equal("Leave Item", view.Name);
            Assert.Equal("K2:Designer", view.CheckedOutBy);
            // The view's control gets its own 12pt size, just as the form's control does.
            Assert.Equal("12pt", view.Controls.Single().Styles.DefaultStyle.FontSize);
        }

        [Fact]
        public void GetViewLoadsAnArchiveThatEndsBeforeItsParametersAndTranslations()
        {
            Guid guid = Guid.NewGuid();
            // This archive stops after seven false values, with less data than the previous view
            // archive, and the client must still return the view with its name.
            FormsClient client = Connect((method, args) => FakeHostServer.Answer(ax =>
            {
                ax.AddGuid(guid);
                ax.AddString("Leave Item");
                ax.AddString("Leave Item");
                ax.AddString("");
                ax.AddInt32((int)ViewType.Capture);
                ax.AddString("Admin");
                ax.AddDateTime(DateTime.UtcNow);
                ax.AddString("Admin");
                ax.AddDateTime(DateTime.UtcNow);
                ax.AddInt32(0);
                ax.AddInt32(2);
                ax.AddBool(false);
                ax.AddInt32(1);
                for (int i = 0; i < 7; i++)
                    ax.AddBool(false);
            }), out _);

            Assert.Equal("Leave Item", client.GetView(guid).Name);
        }

        [Fact]
        public void FiltersKeepTheirOperatorsValuesAndFunctionsThroughXmlAndTheArchive()
        {
            const string xml = "<And>" + Rule + "<Bracket><Item SourceType=\"Value\" DataType=\"Number\"><SourceValue>7</SourceValue></Item></Bracket>"
                + "<IsNull><Item SourceType=\"FormMember\" SourceID=\"Guid\" DataType=\"Guid\" /></IsNull></And>";

            // The And holds three predicates: Rule's Equals, a Bracket around the number 7, and an
            // IsNull on the form's Guid member.
            LogicalExpressionCollection filter = LogicalExpressionCollection.FromXml(xml);
            var and = Assert.IsType<And>(filter.Single());
            Assert.IsType<Equals>(and.Predicates[0]);
            // A bracket is not an operator in XML, so its element reads as a function.
            Assert.Equal("Bracket", Assert.IsType<FunctionExpression>(and.Predicates[1]).Name);
            Assert.IsType<IsNull>(and.Predicates[2]);
            // The written XML must begin with Rule's first item unchanged, and reading it again
            // must give the same text, so a second pass changes nothing.
            string written = filter.ToXml();
            Assert.StartsWith("<And><Equals><Item SourceType=\"ViewMember\" SourceID=\"Name\" DataType=\"Text\" />", written);
            Assert.Equal(written, LogicalExpressionCollection.FromXml(written).ToXml());

            // The same filter also goes through the archive: save it, update the archive, load the
            // bytes into an empty collection, and expect identical XML.
            var ax = new ArchiveX();
            filter.Save(ax);
            ax.Update();
            var loaded = new LogicalExpressionCollection();
            loaded.Load(new ArchiveX(ax.GetBytes()));
            Assert.Equal(written, loaded.ToXml());
        }

        [Fact]
        public void OperatorsRejectWrongOperandCountsAndTypes()
        {
            var value = new ValueExpression("x");
            // Bracket takes one operand, so passing two throws a FilterException whose message
            // names the operator and both counts, here 1 and 2.
            var error = Assert.Throws<FilterException>(() => new Bracket(value, value));
            Assert.Equal("Operator 'Bracket' needs 1 operands, but 2 were provided.", error.Message);
            // Contains requires its Text operand to be text, so assigning a ValueExpression that
            // holds the number 7 is rejected.
            Assert.Throws<FilterException>(() => new Contains().Text = new ValueExpression(7));

            // An archive whose binary operator holds one operand is refused when it loads.
            var ax = new ArchiveX();
            // The marker, the Equals operator, the Boolean result type and All are written by
            // hand, followed by a count of 1 and the single value, so Create must reject the
            // archive as it loads.
            ax.AddInt32(Expression.OPERATOR_EXPRESSION);
            ax.AddInt32((int)OperatorExpression.OperatorType.Equals);
            ax.AddInt32((int)ExpressionType.Boolean);
            ax.AddInt32((int)Expression.ExpressionTypes.All);
            ax.AddInt32(1);
            value.Save(ax);
            ax.Update();
            Assert.Throws<FilterException>(() => Expression.Create(new ArchiveX(ax.GetBytes())));
        }

        [Fact]
        public void StylesReadGroupedAndFlatValuesAndCssLengths()
        {
            StyleCollection styles = StyleCollection.FromXml("<Styles><Style><Name>Header</Name><Font><Weight>bold</Weight></Font>"
                + "<TextAlign>center</TextAlign><Margin><Top>12.9px</Top><Left>1.5em</Left></Margin></Style><Style /></Styles>");

            // The unnamed second Style becomes the collection's default and is written back as
            // Style IsDefault="True".
            Style header = styles["Header"];
            // Lower-case bold and center parse into enum values and are written back as Bold and
            // Center, with TextAlign moved under Text/Align.
            Assert.Equal(FontWeight.Bold, header.FontWeight);
            Assert.Equal(TextAlign.Center, header.TextAlign);
            // Pixels are whole; other lengths keep their fraction.
            Assert.Equal("12px", header.Margin.Top.ToString());
            Assert.Equal(1.5, header.Margin.Left.Value);
            Assert.True(styles.DefaultStyle.IsDefault);
            Assert.Equal(
                "<Styles><Style><Name>Header</Name><Font><Weight>Bold</Weight></Font><Text><Align>Center</Align></Text><Margin><Top>12px</Top><Left>1.5em</Left></Margin></Style><Style IsDefault=\"True\"/></Styles>",
                styles.ToXml());

            // vw is not a unit the length reader accepts, so loading the collection throws
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => StyleCollection.FromXml("<Styles><Style><Padding><Default>3vw</Default></Padding></Style></Styles>"));
        }

        [Fact]
        public void TenStylesWithTheDefaultOneAndShorthandRadiiRead()
        {
            // From ten styles on, names are looked up through an index, which must take the unnamed
            // default style and still ignore case.
            StyleCollection styles = StyleCollection.FromXml("<Styles><Style />"
                + string.Concat(Enumerable.Range(1, 9).Select(i => "<Style><Name>S" + i + "</Name></Style>")) + "</Styles>");
            // One unnamed style plus S1 to S9 makes exactly ten, and the lookup by s9 must still
            // find S9.
            Assert.Equal("S9", styles["s9"].Name);

            // Two values give the top-left and bottom-right, then the top-right and bottom-left corners.
            Assert.Equal("5px 10px 5px 10px", BorderRadius.Parse("5px 10px").ToString());
        }
    }
}
