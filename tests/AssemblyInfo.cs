using Xunit;

// The tests share the process's registry, working folder, environment and loopback ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
