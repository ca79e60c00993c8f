// One started app is shared by every test, as one phone runs one app: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
