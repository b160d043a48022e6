using Xunit;

// Xamarin.Forms keeps global state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
