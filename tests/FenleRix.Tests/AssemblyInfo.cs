using Xunit;

// The tests share static settings (SpecialFolder paths, the DeskMetrics events folder), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
