using Xunit;

// Console output, configuration-wide caches and the shared central database are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
