/*
 * Locates the repository's Assets folder from wherever the tests' binaries run, and builds paths
 * into the shipped files of SKU 10001. The assembly attribute makes every test in this assembly
 * run one at a time.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AssemblyCSharp.Tests
{
    /// <summary>Finds the repository's shipped data (the Assets folder) from the test's bin folder.</summary>
    public static class TestPaths
    {
        public static string Assets
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                // Walks up one parent at a time until a folder holding Assets is found; with none
                // up to the root, dir ends null and reading FullName throws.
                while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "Assets")))
                    dir = dir.Parent;
                return Path.Combine(dir.FullName, "Assets");
            }
        }

        /// <summary>
        /// Every file is taken from the SKU 10001 folder under OfflineFiles.
        /// </summary>
        public static string Sku(string file) => Path.Combine(Assets, "OfflineFiles", "SKUs", "10001", file);
    }
}
