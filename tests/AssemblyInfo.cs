using Xunit;

// The add-ins keep their configuration in static state, as each runs alone in its host.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
