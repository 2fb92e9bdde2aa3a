// The tests share UserConfig's statics, program_set.ini and Mono's Windows Forms, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
