/*
 * A test entity whose Process only marks it in progress, records it in the shared Started list and
 * keeps the result callback. It stays running until the test calls Finish. Finish sets the status
 * and then calls that callback followed by FinishedCallback, as one combined delegate. Runs counts
 * how often the scheduler started it.
 */
using System.Collections;
using System.Collections.Generic;
using LEGO.Base;

namespace AssemblyCSharp.Tests.Base
{
    /// <summary>An entity that finishes when the test says so, and records the order entities start in.</summary>
    public class ManualEntity : Entity
    {
        public static readonly List<ManualEntity> Started = new List<ManualEntity>();

        public readonly string Name;
        public int Runs;
        private OnEntityResult _result;

        public ManualEntity(string name)
        {
            Name = name;
        }

        public override float Progress() => EntityStatus == EntityStatus.Complete ? 1f : 0f;

        public override IEnumerator Process(OnEntityResult resultCallback)
        {
            Runs++;
            Started.Add(this);
            _result = resultCallback;
            EntityStatus = EntityStatus.Progress;
            yield break;
        }

        public void Finish(EntityStatus status)
        {
            EntityStatus = status;
            (_result + FinishedCallback)(status, this);
        }

        public override void UnloadResources() { }
    }
}
