using Xunit;

// Cloning and the authoring schema keep state in static fields, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
