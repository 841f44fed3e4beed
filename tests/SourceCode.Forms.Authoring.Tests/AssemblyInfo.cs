using Xunit;

// Cloning keeps its context in one static field of SourceCode.Framework, so tests that clone must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
