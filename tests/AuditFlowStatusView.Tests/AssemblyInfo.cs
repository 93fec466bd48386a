using Xunit;

// LoginInfo and SqlDB hold one shared login and connection string, as in the portal: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
