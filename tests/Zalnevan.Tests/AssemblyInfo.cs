using Xunit;

// The app keeps its state in statics (App, AccountManager, caches, stored values), as a phone app does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
