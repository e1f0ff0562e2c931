using System;
using System.IO;
using Xunit;

namespace AspectAlarmNotifier.Tests
{
    /// <summary>
    /// Points the stores at a new temporary folder before any of them is touched (under Mono,
    /// ApplicationData is $XDG_CONFIG_HOME). The stores are static singletons, so the tests that
    /// use them share this collection and don't run in parallel.
    /// </summary>
    public class StoreFolder
    {
        public StoreFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "AspectAlarmNotifier.Tests." + Guid.NewGuid());
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path);
        }

        public string Path { get; }

        public string File(string name) => System.IO.Path.Combine(Path, "AspectAlarmNotifier", name);
    }

    [CollectionDefinition("Stores", DisableParallelization = true)]
    public class StoresCollection : ICollectionFixture<StoreFolder>
    {
    }
}
