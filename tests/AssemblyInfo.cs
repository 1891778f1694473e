// The program keeps its settings and database at fixed device paths, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
