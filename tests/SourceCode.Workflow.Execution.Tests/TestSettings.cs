// The workflow server's state is static and the tests share one started server: they run one at
// a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
