using System;
using System.IO;
using UnityEngine;

namespace AssemblyCSharp.Tests
{
    /// <summary>Starts each test on an empty engine with its own saved-data folder.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string PersistentPath = Path.Combine(Path.GetTempPath(), "dbix-tests", Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            EngineHost.Reset();
            Application.persistentDataPath = PersistentPath;
            Application.platform = RuntimePlatform.LinuxPlayer;
        }

        /// <summary>
        /// Points the application's data at this test's own copy of the shipped Assets, which the test
        /// may change, and returns the copy's folder.
        /// </summary>
        protected string UseAssetsCopy()
        {
            string data = Path.Combine(PersistentPath, "Assets");
            foreach (string file in Directory.GetFiles(TestPaths.Assets, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(data, Path.GetRelativePath(TestPaths.Assets, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Application.dataPath = data;
            return data;
        }

        public virtual void Dispose()
        {
            EngineHost.Reset();
        }
    }
}
