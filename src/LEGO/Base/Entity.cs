/*
 * Base class for loadable items: status flags, a scheduling priority and a completion callback.
 * The Is* helpers test single bits of EntityStatus, except IsComplete and IsInit, which need exact
 * equality. For example, Init|Progress fails IsInit but passes IsInProgress. Subclasses supply
 * Progress, Process and UnloadResources.
 */
using System;
using System.Collections;

namespace LEGO.Base
{
    public abstract class Entity
    {
        public OnEntityResult FinishedCallback { get; set; }

        /// <summary>
        /// New entities start as Init; CompoundEntity resets to this value on unload.
        /// </summary>
        public EntityStatus EntityStatus { get; set; } = EntityStatus.Init;

        public int Priority { get; set; }

        /// <summary>
        /// Exact match, so Complete combined with any other flag does not count.
        /// </summary>
        public virtual bool IsComplete()
        {
            return EntityStatus == EntityStatus.Complete;
        }

        /// <summary>
        /// Exact match, so a retained Init bit with a failure flag, as CompoundEntity leaves it,
        /// returns false here.
        /// </summary>
        public virtual bool IsInit()
        {
            return EntityStatus == EntityStatus.Init;
        }

        public virtual bool IsPartial()
        {
            return (EntityStatus & EntityStatus.Partial) == EntityStatus.Partial;
        }

        /// <summary>
        /// True if either failure bit is set, whatever other bits are present.
        /// </summary>
        public virtual bool IsFailed()
        {
            return IsFailedNetwork() || IsFailedData();
        }

        public virtual bool IsFailedData()
        {
            return (EntityStatus & EntityStatus.FailedData) == EntityStatus.FailedData;
        }

        public virtual bool IsFailedNetwork()
        {
            return (EntityStatus & EntityStatus.FailedNetwork) == EntityStatus.FailedNetwork;
        }

        public virtual bool IsScheduled()
        {
            return (EntityStatus & EntityStatus.Scheduled) == EntityStatus.Scheduled;
        }

        public virtual bool IsInProgress()
        {
            return (EntityStatus & EntityStatus.Progress) == EntityStatus.Progress;
        }

        public virtual bool IsCancelled()
        {
            return (EntityStatus & EntityStatus.Cancelled) == EntityStatus.Cancelled;
        }

        /// <summary>
        /// True while waiting in the queue or running, that is, with either the Scheduled or the
        /// Progress bit set.
        /// </summary>
        public virtual bool IsDownloading()
        {
            return IsScheduled() || IsInProgress();
        }

        public abstract float Progress();
        public abstract IEnumerator Process(OnEntityResult resultCallback);
        public abstract void UnloadResources();
    }
}
