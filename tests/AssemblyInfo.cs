using Xunit;

// Mono loads the test config lazily and not thread-safely: test classes that first touch it at the
// same time can find it empty (no connection strings, no settings). They run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
