/*
 * Tests the validation manager on a two-item model against a cached target context holding an
 * abstract Object type and an Approve type. Comparing records, by item id, whether an item with
 * the same name exists in the target; when the function passed last to the manager returns false,
 * nothing is recorded. Validating without comparison reports each reference an item holds that the
 * target cannot resolve.
 */
using System.Linq;
using SourceCode.ComponentModel;
using Xunit;

namespace SourceCode.Deployment.Tests
{
    /// <summary>
    /// The generic comparison and validation a session falls back on for an item no runtime service
    /// compares or validates: the validation manager compares the item with the target, through
    /// the session's query context, and checks the references the item holds.
    /// </summary>
    public class ComparisonTests
    {
        private const string Workflows = "urn:SourceCode/Workflows";

        [Fact]
        public void AnItemIsComparedWithTheTargetOnlyWhileTheComparisonRunsAndOnlyItsOwnReferencesAreValidated()
        {
            var model = Model.Create("Package");
            var approve = new ComplexType("Approve", Workflows, new TypeRef("Object", "urn:Tests"));
            var draft = new ComplexType("Draft", Workflows, new TypeRef("Object", "urn:Tests"));
            draft.References.Add(new TypeRef("Missing", "urn:Tests"));
            model.Members.Add(approve);
            model.Members.Add(draft);

            // The target holds the Object base that both items reference, so only Draft's extra
            // Missing reference cannot be resolved.
            var target = new CachedQueryContext("target", CacheOptions.EnableCaching);
            target.Add(new ComplexType("Object", "urn:Tests") { Flags = ComplexTypeFlags.Abstract });
            target.Add(new ComplexType("Approve", Workflows, new TypeRef("Object", "urn:Tests")));
            var container = new ExternalReferencesModel.ExternalModelContainer(model);

            var compared = new ComparisonResults(container);
            // CompareOnly looks each item up in the target and records the outcome in compared,
            // keyed by item id; the last argument returns true, so comparison runs.
            using (var manager = new ValidationManager(container, target, ValidationOptions.CompareOnly, null, compared, () => true))
            {
                manager.Validate(approve);
                manager.Validate(draft);
            }
            Assert.Equal(ValidationResultType.Exists, compared[approve.Id].Type);
            Assert.Equal("Approve", compared[approve.Id].Target.Name);
            // No Draft exists in the target, so Draft is recorded as DoesNotExist.
            Assert.Equal(ValidationResultType.DoesNotExist, compared[draft.Id].Type);

            // This function returns false, so Validate records nothing in the new results.
            using (var cancelled = new ValidationManager(container, target, ValidationOptions.CompareOnly, null, new ComparisonResults(container), () => false))
            {
                cancelled.Validate(approve);
                Assert.Empty(cancelled.ComparisonResults);
            }

            using (var manager = new ValidationManager(container, target, ValidationOptions.DoNotCompare, null))
            {
                // Approve's only reference, its Object base, resolves, so no results come back;
                // Draft yields a single error, for the Missing reference.
                Assert.Empty(manager.Validate(approve));
                var error = Assert.Single(manager.Validate(draft));
                Assert.Equal("Missing", error.Source.Name);
                Assert.Equal(ValidationResultType.Error, error.Type);
            }
        }
    }
}
