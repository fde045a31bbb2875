// The libraries keep process-wide state (the current project, the registry, the drawing to save complete):
// test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
