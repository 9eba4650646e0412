using Xunit;

// The printer's native library keeps its state for the whole process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
