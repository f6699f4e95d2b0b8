using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LEGO.Base
{
    /// <summary>
    /// Runs entities' Process coroutines, a few at a time, the highest priority first. An entity that
    /// is already complete is not run again: its callback is answered at once.
    /// </summary>
    public class RequestOperator : MonoBehaviour
    {
        /// <summary>
        /// How many entities are processed at the same time; the rest wait in the queue.
        /// </summary>
        public const int MaxConcurrentEntities = 4;

        private static RequestOperator _instance;

        private readonly List<Entity> _queue = new List<Entity>();
        private readonly Dictionary<Entity, Coroutine> _running = new Dictionary<Entity, Coroutine>();

        /// <summary>
        /// Created on first use, on an object that outlives scene loads.
        /// </summary>
        public static RequestOperator Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("RequestOperator");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<RequestOperator>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The average progress of the entities, from 0 to 1; none to load counts as done.
        /// </summary>
        public static float GetNormalizedEntityProgress(Entity[] entities)
        {
            if (entities == null)
                return 0f;
            if (entities.Length == 0)
                return 1f;
            return entities.Average(e => e.Progress());
        }

        public void ScheduleSingle(Entity entity, OnEntityResult callback, int priority = 0)
        {
            if (entity.IsComplete())
            {
                callback?.Invoke(entity.EntityStatus, entity);
                return;
            }

            entity.FinishedCallback += callback;
            // An entity already waiting or running only gains the new callback.
            if (_queue.Contains(entity) || _running.ContainsKey(entity))
                return;

            entity.Priority = priority;
            entity.EntityStatus |= EntityStatus.Scheduled;
            // Stays behind queued entities of the same priority.
            int index = _queue.FindIndex(e => e.Priority < priority);
            _queue.Insert(index < 0 ? _queue.Count : index, entity);
            Pump();
        }

        /// <summary>
        /// Reports Complete once all entities are complete; otherwise the failure flags they ended with.
        /// With interruptOnFail the first failure stops the others and is reported at once.
        /// </summary>
        public void ScheduleMany(Entity[] entities, Action<float> onProgress, int priority, Action<EntityStatus> callback, bool interruptOnFail = false)
        {
            int left = entities.Length;
            var failures = EntityStatus.None;
            bool reported = false;

            if (left == 0)
            {
                callback?.Invoke(EntityStatus.Complete);
                return;
            }

            foreach (var entity in entities)
            {
                ScheduleSingle(entity, (status, caller) =>
                {
                    if (reported)
                        return;
                    left--;
                    onProgress?.Invoke(GetNormalizedEntityProgress(entities));
                    if (status != EntityStatus.Complete)
                    {
                        failures |= status;
                        if (interruptOnFail)
                        {
                            reported = true;
                            Cancel(entities.Where(e => e != caller));
                            callback?.Invoke(status);
                            return;
                        }
                    }
                    if (left == 0)
                    {
                        reported = true;
                        callback?.Invoke(failures == EntityStatus.None ? EntityStatus.Complete : failures);
                    }
                }, priority);
            }
        }

        /// <summary>
        /// Where a finished entity reports back, just before its own callbacks run: it leaves the
        /// operator and the next waiting entities start.
        /// </summary>
        public void OnEntityComplete(EntityStatus status, Entity caller = null)
        {
            if (caller != null)
            {
                _running.Remove(caller);
                _queue.Remove(caller);
                caller.FinishedCallback = null;
            }
            Pump();
        }

        /// <summary>
        /// Cancels every waiting and running entity; their callbacks are answered with Cancelled.
        /// </summary>
        public void StopDownloads()
        {
            Cancel(_queue.Concat(_running.Keys));
        }

        private void Cancel(IEnumerable<Entity> entities)
        {
            foreach (var entity in entities.ToList())
            {
                if (!_queue.Remove(entity) && !_running.ContainsKey(entity))
                    continue;
                Coroutine routine;
                if (_running.TryGetValue(entity, out routine))
                {
                    if (routine != null)
                        StopCoroutine(routine);
                    _running.Remove(entity);
                }
                (entity as Assets.Asset)?.DisposeRequest(true);
                entity.EntityStatus = EntityStatus.Cancelled;
                var callback = entity.FinishedCallback;
                entity.FinishedCallback = null;
                callback?.Invoke(EntityStatus.Cancelled, entity);
            }
        }

        private void Pump()
        {
            while (_running.Count < MaxConcurrentEntities && _queue.Count > 0)
            {
                var entity = _queue[0];
                _queue.RemoveAt(0);
                entity.EntityStatus &= ~EntityStatus.Scheduled;
                _running[entity] = null;
                // Process may finish before its first yield, and then it has already left _running.
                var routine = StartCoroutine(entity.Process(OnEntityComplete));
                if (_running.ContainsKey(entity))
                    _running[entity] = routine;
            }
        }
    }
}
