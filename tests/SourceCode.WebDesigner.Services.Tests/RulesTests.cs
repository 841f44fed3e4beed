/*
 * Checks rules of the web designer's management and designer services. Filter expressions refuse
 * wrong operand types and round-trip through XML, and process version strings are reduced to major
 * and minor. The management client refuses an unknown host environment, solutions apply queued
 * instructions and return their items, and the logger has a default when no logger is configured.
 * Note and AddNote give the solution test an item type and an instruction that adds one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ComponentModel.Design;
using SourceCode.Designer.Client;
using SourceCode.Designer.ComponentModel;
using SourceCode.Designer.ComponentModel.Serialization;
using SourceCode.Designer.Runtime;
using SourceCode.Logging;
using SourceCode.WebDesigner.Management;
using SourceCode.WebDesigner.Management.Filters;
using Xunit;

namespace SourceCode.WebDesigner.Services.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Marked Serializable, with the container kept out of serialization through NonSerialized;
        /// that attribute needs a field, which is why the property is backed by _container.
        /// </summary>
        [Serializable]
        public class Note : IModelItem
        {
            public string ItemId { get; set; }
            [NonSerialized] private IModelItemContainer _container;
            public IModelItemContainer Container { get { return _container; } set { _container = value; } }
            public string Text;
        }

        private class AddNote : IInstruction
        {
            public string Id;
            /// <summary>
            /// Adds a Note with the text hello under the given Id, which the solution test then
            /// reads back.
            /// </summary>
            public void Execute(ISolution solution) { solution.AddItem(Id, new Note { Text = "hello" }); }
        }

        [Fact]
        public void FiltersRefuseOperandsOfTheWrongTypeWithTheirMessage()
        {
            var contains = new Contains();
            // The Text setter refuses a number at once and names the expected text type in its
            // message.
            var refused = Assert.Throws<FilterException>(() => { contains.Text = new ValueExpression(5); });
            Assert.Equal("Argument of the expression should be a text.", refused.Message);
        }

        [Fact]
        public void ProcessVersionsAreReadAsMajorAndMinor()
        {
            var info = new ProcessInfoBase { Name = "Leave" };
            // The comma-separated form keeps only its first two parts: 2,5,7 reads back as 2.5, a
            // lone 7 gets minor 0, and "2." with an empty minor part throws.
            info.Version = "2,5,7";
            Assert.Equal("2.5", info.Version);
            info.Version = "7";
            Assert.Equal("7.0", info.Version);
            Assert.Throws<ArgumentException>(() => { info.Version = "2."; });
        }

        [Fact]
        public void ProcessRowsWithoutAVersionKeepTheirMajorAndMinorNumbers()
        {
            var rows = new DataTable();
            rows.Columns.Add("Name");
            rows.Columns.Add("MajorNo", typeof(int));
            rows.Columns.Add("MinorNo", typeof(int));
            rows.Rows.Add("Leave", 2, 5);

            // The rows have no version column, so both readers build the version from MajorNo and
            // MinorNo: 2 and 5 give 2.5. CreateDataReader is called once per reader because a data
            // reader can be read only once.
            Assert.Equal("2.5", Management.ProcessInfo.PopulateVersionList(rows.CreateDataReader()).Single().Version);
            Assert.Equal("2.5", Management.ProcessHistoryInfo.Create(rows.CreateDataReader()).Single().Version);
        }

        [Fact]
        public void AFilterListOfTwoExpressionsReadsBackFromItsXml()
        {
            var filters = new ExpressionCollection { new ValueExpression("Open"), new ValueExpression(5) };

            var read = ExpressionCollection.FromXml(filters.ToXml());

            // The number 5 reads back as the string "5", so the XML keeps values as text and does
            // not restore their type.
            Assert.Equal(new object[] { "Open", "5" }, read.Cast<ValueExpression>().Select(i => i.Value));
        }

        [Fact]
        public void TheDesignerClientRefusesAnUnknownHostBeforeCallingTheServer()
        {
            var client = new BeltaTiaManagementClient();
            // "Nowhere" is not a HostEnvironment value, so the call throws before any request is
            // sent.
            var refused = Assert.Throws<InvalidOperationException>(() => client.ExecuteFrameworkMethod("Nowhere", "Process", "Processdataservice", "GetProcessId", "en-US"));
            Assert.Equal("Expect to send Host param as one of HostEnvironment enumerator value.", refused.Message);
        }

        [Fact]
        public void SolutionsKeepTheItemsTheirInstructionsAddAndReadThemBackOnDemand()
        {
            var services = new ServiceContainer();
            // The hosted server and Solution.Open both take their stream provider and serializer
            // from this one service container.
            services.AddService(typeof(IStreamProvider), new StreamProvider());
            services.AddService(typeof(ISerializer), new LocalFileSerializer());
            using (var server = new SolutionHostedServer(services))
            {
                string id = server.CreateSolution("Leave requests");
                string noteId = Guid.NewGuid().ToString();
                // Instructions are queued against the solution id, and the note they add is there
                // when the solution is opened.
                server.QueueInstructions(id, new IInstruction[] { new AddNote { Id = noteId } });

                using (ISolution solution = Solution.Open(services, id))
                {
                    Assert.Equal("Leave requests", solution.DisplayName);
                    var note = Assert.IsType<Note>(solution.GetItem(noteId));
                    Assert.Equal("hello", note.Text);
                    // Reading the same id twice returns the same object, so an item is kept once
                    // read rather than rebuilt on every read.
                    Assert.Same(note, solution.GetItem(noteId));
                }
                // An id that was never created opens to null rather than throwing.
                Assert.Null(Solution.Open(services, Guid.NewGuid().ToString()));
            }
        }

        [Fact]
        public void WithoutConfigurationTheWebDesignerLoggerLetsOnlyErrorsThrough()
        {
            // With a null ILogger, logging is reported as off, yet errors are still allowed
            // through while warnings are not.
            var logger = new SourceCode.WebDesigner.Logging.Logger((ILogger)null);
            Assert.False(logger.IsEnabled());
            Assert.True(logger.AllowSeverity(Severity.Error));
            Assert.False(logger.AllowSeverity(Severity.Warning));
        }
    }
}
