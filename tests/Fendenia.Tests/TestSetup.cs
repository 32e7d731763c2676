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
            // The protocol settings the app reads once (the server address is set when it starts).
            Environment.SetEnvironmentVariable("FENDENIA_API_PROTO_TYPE", "application/x-protobuf");
            Environment.SetEnvironmentVariable("FENDENIA_API_JSON_TYPE", "application/json");
            Environment.SetEnvironmentVariable("FENDENIA_API_GZIP", "gzip");
            Environment.SetEnvironmentVariable("FENDENIA_API_DEFLATE", "deflate");
            Environment.SetEnvironmentVariable("FENDENIA_API_HEADER_NAME", "X-Fendenia-App");
            Environment.SetEnvironmentVariable("FENDENIA_API_HEADER_VALUE", "fendenia-local");
        }
    }
}
