using Xunit;

// The engine stand-in's frame loop and the app's statics are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
