/*
 * Loads an entity in two phases through RequestOperator.ScheduleMany. First the base entities are
 * filled in and scheduled. When they all complete, the recipe is read, the data entities are
 * filled in, and those are scheduled in turn. EntityStatus records the phase: Init|Progress during
 * the base phase, Partial between phases, Progress|Partial while data loads, and Complete at the
 * end. On failure the phase bit is kept together with the returned status, so the next Process
 * call resumes from the failed phase. Subclasses must fill the arrays in PopulateBaseEntities and
 * PopulateDataEntities and read the recipe between them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LEGO.Base.Assets;

namespace LEGO.Base
{
    public abstract class CompoundEntity : Entity
    {
        /// <summary>
        /// Filled by PopulateBaseEntities at the start of Process; null until then.
        /// </summary>
        protected Entity[] _baseEntities;
        /// <summary>
        /// Filled by PopulateDataEntities only after every base entity completes, so it stays null
        /// until the first base phase succeeds.
        /// </summary>
        protected Entity[] _dataEntities;

         /// <summary>
         /// Passed to every ScheduleMany call, for both the base and the data phase.
         /// </summary>
         private readonly bool _interruptOnFail;

        protected CompoundEntity(bool interruptOnFail = true)
        {
            _interruptOnFail = interruptOnFail;
        }

        /// <summary>
        /// Linear scan that returns the first BundleAsset whose Args.ID equals ID, or null if none
        /// matches. It needs _dataEntities to be set, because foreach over a null array throws.
        /// </summary>
        public BundleAsset GetBundleAssetWithID(string ID)
        {
            foreach (Entity dataEntity in _dataEntities)
            {
                if (dataEntity is BundleAsset)
                {
                    BundleAsset ba = dataEntity as BundleAsset;
                    if (ba.Args.ID.Equals(ID))
                        return ba;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns all of the CompoundEntity's Base and Data Entities.
        /// </summary>
        public List<Entity> GetAllSubEntities()
        {
            List<Entity> allEntities = new List<Entity>();

            if(_baseEntities != null)
                allEntities.AddRange(_baseEntities);

            if(_dataEntities != null)
                allEntities.AddRange(_dataEntities);

            return allEntities;
        }

        /// <summary>
        /// Returns the field itself, not a copy, and may return null before the data phase.
        /// </summary>
        public Entity[] GetDataEntities()
        {
            return _dataEntities;
        }

        /// <summary>
        /// The coroutine yields nothing; the work continues in ScheduleMany callbacks. If a base
        /// failure left the status at Init|failure, the Init bit sends the next call back through
        /// the base phase. A data failure leaves Partial|failure, which skips straight to
        /// DownloadResources.
        /// </summary>
        public override IEnumerator Process(OnEntityResult resultCb)
        {
            if ((EntityStatus & EntityStatus.Init) == EntityStatus.Init)
            {
                PopulateBaseEntities();
                EntityStatus = EntityStatus.Init | EntityStatus.Progress;
                RequestOperator.Instance.ScheduleMany(_baseEntities, null, Priority, status =>
                {
                    if (status == EntityStatus.Complete)
                    {
                        // Partial is set before ReadRecipe and PopulateDataEntities, so a retry
                        // after this point goes to the data phase only.
                        EntityStatus = EntityStatus.Partial;
                        ReadRecipe();
                        PopulateDataEntities();
                        DownloadResources(resultCb);
                    }
                    else
                    {
                        // Keeps the Init bit next to the failure status so that a later Process
                        // call repeats the base phase.
                        EntityStatus = EntityStatus.Init | status;
                        (resultCb + FinishedCallback)(this.EntityStatus, this);
                    }
                }, _interruptOnFail);
            }
            else if (IsPartial())
            {
                DownloadResources(resultCb);
            }

            yield break;
        }

        private void DownloadResources(OnEntityResult resultCb)
        {
            // Marks the data phase as running while keeping Partial, so that IsPartial stays true
            // if the download fails.
            EntityStatus = EntityStatus.Progress | EntityStatus.Partial;
            RequestOperator.Instance.ScheduleMany(_dataEntities, null, Priority, status =>
            {
                if (status == EntityStatus.Complete)
                {
                    EntityStatus = EntityStatus.Complete;
                }
                else
                {
                    // On failure, Partial is kept so that Process can retry only the data
                    // download.
                    EntityStatus = EntityStatus.Partial | status;
                }

                (resultCb + FinishedCallback)(this.EntityStatus, this);
            }, _interruptOnFail);
        }

        /// <summary>
        /// Unloads every child in both arrays, skipping null arrays, and resets the status to Init
        /// so the next Process runs both phases again.
        /// </summary>
        public override void UnloadResources()
        {
            if (_baseEntities != null)
            {
                foreach (Entity baseEntity in _baseEntities)
                {
                    baseEntity.UnloadResources();
                }
            }

            if (_dataEntities != null)
            {
                foreach (Entity dataEntity in _dataEntities)
                {
                    dataEntity.UnloadResources();
                }
            }

            EntityStatus = EntityStatus.Init;
        }

        protected abstract void PopulateBaseEntities();
        protected abstract void ReadRecipe();
        protected abstract void PopulateDataEntities();

        public abstract override float Progress();
    }
}
