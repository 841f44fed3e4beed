// The tests start socket services and host engines on loopback ports and share log files:
// they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
