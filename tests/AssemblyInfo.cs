// The scripts keep static state (the Get singletons, LangCtrl.TEXT), so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
