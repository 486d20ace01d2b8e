using Xunit;

// The engine stand-in and the loaders keep static state: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
