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
        }

        public virtual void Dispose()
        {
            EngineHost.Reset();
        }
    }
}
