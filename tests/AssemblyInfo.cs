// The scripts and the engine stand-in keep static singletons, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
