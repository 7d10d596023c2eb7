using Xunit;

// The engine stand-in and the native library are one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
