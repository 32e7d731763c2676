using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fendenia.Tests
{
    /// <summary>
    /// Points the app's data folder (preferences and database) at a fresh temporary folder.
    /// </summary>
    public static class TestSetup
    {
        public static readonly string DataDir = Path.Combine(Path.GetTempPath(), "fendenia-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        public static void Init()
        {
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("FENDENIA_DATA_DIR", DataDir);
        }
    }
}
