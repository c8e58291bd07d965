using Xunit;

// The dialog tests answer whatever modal form is open in the process, and several parts share
// process-wide state (the HTTP engine's settings, the data access manager, appSettings), so the
// test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
