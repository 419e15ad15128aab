using Xunit;

// Several jobs set process-wide state (the root logger's level, the register write delay, the data
// folder), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
