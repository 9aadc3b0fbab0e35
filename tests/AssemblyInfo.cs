using Xunit;

// MainThread, ServiceAdapter and the agent's Global are static and shared inside the test process
[assembly: CollectionBehavior(DisableTestParallelization = true)]
