/*
 * Drives RequestOperator with ManualEntity so that each test decides when entities finish. Covers
 * the cap on running entities, priority order, group reports, interruption and cancelling.
 * Scheduling starts entities at once, without an engine run, so Started and Runs can be read right
 * after each call.
 */
using System.Linq;
using LEGO.Base;
using Xunit;

namespace AssemblyCSharp.Tests.Base
{
    public class RequestOperatorTests : EngineTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so clearing the shared Started list here
        /// gives each test a fresh record.
        /// </summary>
        public RequestOperatorTests()
        {
            ManualEntity.Started.Clear();
        }

        [Fact]
        public void HigherPrioritiesStartFirstAndACompleteEntityIsNotRunAgain()
        {
            var entities = Enumerable.Range(0, 6).Select(i => new ManualEntity("e" + i)).ToArray();
            for (int i = 0; i < 4; i++)
                RequestOperator.Instance.ScheduleSingle(entities[i], null, 0);
            RequestOperator.Instance.ScheduleSingle(entities[4], null, 0);
            // e4 waits at priority 0 and e5 at priority 2. When e0 finishes, the freed slot goes
            // to e5 even though e4 was queued first.
            RequestOperator.Instance.ScheduleSingle(entities[5], null, 2);
            Assert.True(entities[5].IsScheduled());

            // Four run at once; the rest wait, the higher priority first.
            Assert.Equal(RequestOperator.MaxConcurrentEntities, ManualEntity.Started.Count);
            entities[0].Finish(EntityStatus.Complete);
            Assert.Same(entities[5], ManualEntity.Started.Last());

            var answered = EntityStatus.None;
            // A complete entity scheduled again answers Complete right away and does not run
            // Process a second time.
            RequestOperator.Instance.ScheduleSingle(entities[0], (status, caller) => answered = status);
            Assert.Equal(EntityStatus.Complete, answered);
            Assert.Equal(1, entities[0].Runs);
        }

        [Fact]
        public void ManyReportsCompleteOnceAllAreDoneOrTheFailures()
        {
            var a = new ManualEntity("a");
            var b = new ManualEntity("b");
            var reports = new System.Collections.Generic.List<EntityStatus>();
            // There is no per-entity callback, only one group report. It waits until both entities
            // have finished and then carries the failure rather than Complete.
            RequestOperator.Instance.ScheduleMany(new Entity[] { a, b }, null, 0, reports.Add);

            a.Finish(EntityStatus.FailedData);
            Assert.Empty(reports);
            b.Finish(EntityStatus.Complete);
            Assert.Equal(new[] { EntityStatus.FailedData }, reports);

            var c = new ManualEntity("c");
            var d = new ManualEntity("d");
            // With the last argument true, the first failure is reported at once and the rest of
            // the group is cancelled.
            RequestOperator.Instance.ScheduleMany(new Entity[] { c, d }, null, 0, reports.Add, true);
            c.Finish(EntityStatus.FailedNetwork);
            // Interrupting stops the other entity.
            Assert.Equal(EntityStatus.FailedNetwork, reports.Last());
            Assert.True(d.IsCancelled());
        }

        [Fact]
        public void StopDownloadsCancelsWaitingAndRunningEntities()
        {
            var entities = Enumerable.Range(0, 5).Select(i => new ManualEntity("e" + i)).ToArray();
            var reports = new System.Collections.Generic.List<EntityStatus>();
            foreach (var entity in entities)
                RequestOperator.Instance.ScheduleSingle(entity, (status, caller) => reports.Add(status));

            // Four of the five were running and one was waiting. All of them are cancelled, and
            // every callback gets Cancelled.
            RequestOperator.Instance.StopDownloads();

            Assert.Equal(Enumerable.Repeat(EntityStatus.Cancelled, 5), reports);
            Assert.All(entities, e => Assert.False(e.IsDownloading()));
            // A cancelled entity can be scheduled again; this one had been waiting and never ran.
            RequestOperator.Instance.ScheduleSingle(entities[4], null);
            Assert.Equal(1, entities[4].Runs);
        }
    }
}
