using Xunit;

// The engine stand-in keeps its state in statics (one player loop, one scene), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
