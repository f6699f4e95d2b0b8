// Stand-in for the Unity engine's MonoBehaviour, coroutines, yield instructions and AsyncOperation (UnityEngine): only the members this project calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        // Lifecycle state: Awake called, OnEnable called (and no OnDisable since), Start called,
        // messages held back until the scene builder returns, being destroyed.
        internal bool awoken, onEnabled, started, deferred, dying;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            EngineHost.coroutines.Add(c);
            EngineHost.Step(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine is not null) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineHost.coroutines)
            {
                if (ReferenceEquals(c.owner, this)) c.done = true;
            }
        }

        public void Invoke(string methodName, float time)
            => EngineHost.invokes.Add((this, methodName, Time.now + time, Time.frameCount));

        internal override void ResetClone(GameObject owner)
        {
            base.ResetClone(owner);
            awoken = onEnabled = started = dying = false;
            deferred = true;
        }
    }

    public partial class YieldInstruction
    {
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double until;
        internal int frame;
        internal bool done;

        internal Coroutine() { }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Runs as a nested routine: it waits a frame at a time while keepWaiting holds.
    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    // The host polls every live operation once a frame (after the frame it was made in): Tick, then
    // `completed` fires once when isDone turns true.
    public partial class AsyncOperation : YieldInstruction
    {
        bool done, fired;
        internal float progressValue;
        internal readonly int startFrame;
        Action<AsyncOperation> completedHandlers;

        public AsyncOperation()
        {
            startFrame = Time.frameCount;
            EngineHost.operations.Add(this);
        }

        public virtual bool isDone => done;
        public virtual float progress => done ? 1f : progressValue;
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (fired) value(this);
                else completedHandlers += value;
            }
            remove { completedHandlers -= value; }
        }

        internal void SetDone() => done = true;

        internal virtual void Tick() { }

        internal void Fire()
        {
            fired = true;
            Action<AsyncOperation> handlers = completedHandlers;
            completedHandlers = null;
            try
            {
                handlers?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
