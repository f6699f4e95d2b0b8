// Stand-in for DOTween (DG.Tweening): only the members this project calls. Tweens advance on the engine's frame
// clock (Time.deltaTime), driven by a hidden component made with the first tween.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float elapsed;
        internal bool started;

        // Reads the start value on the tween's first frame.
        internal abstract void Begin();

        // Sets the value for the current elapsed time.
        internal abstract void Apply();
    }

    public abstract class Tweener : Tween
    {
    }

    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static TweenDriver driver;

        public static TweenerCore<T1, T2, TPlugOptions> To<T1, T2, TPlugOptions>(ABSTweenPlugin<T1, T2, TPlugOptions> plugin, Func<T1> getter, Action<T1> setter, T2 endValue, float duration) where TPlugOptions : struct
        {
            if (driver == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<TweenDriver>();
            }
            var tween = new TweenerCore<T1, T2, TPlugOptions>(plugin, getter, setter, endValue, duration);
            tweens.Add(tween);
            return tween;
        }

        // One frame for every live tween; finished ones and those whose target was destroyed are dropped.
        internal static void Step(float deltaTime)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.target is UnityEngine.Object o && o == null)
                {
                    tweens.Remove(t);
                    continue;
                }
                if (!t.started)
                {
                    t.started = true;
                    t.Begin();
                }
                t.elapsed = Math.Min(t.elapsed + deltaTime, t.duration);
                t.Apply();
                if (t.elapsed >= t.duration)
                {
                    tweens.Remove(t);
                }
            }
        }
    }

    internal sealed class TweenDriver : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Step(Time.deltaTime);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetTarget<T>(this T tween, object target) where T : Tween
        {
            tween.target = target;
            return tween;
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            Action<float> setAlpha = a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            };
            return DOTween.To(FloatPlugin.Instance, () => target.color.a, setAlpha, endValue, duration).SetTarget(target);
        }
    }
}

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public TPlugOptions plugOptions;
        private readonly ABSTweenPlugin<T1, T2, TPlugOptions> plugin;
        private readonly Func<T1> getter;
        private readonly Action<T1> setter;
        private readonly T2 endValue;
        private T1 startValue;

        internal TweenerCore(ABSTweenPlugin<T1, T2, TPlugOptions> plugin, Func<T1> getter, Action<T1> setter, T2 endValue, float duration)
        {
            this.plugin = plugin;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
        }

        internal override void Begin()
        {
            startValue = getter();
        }

        internal override void Apply()
        {
            setter(plugin.Evaluate(plugOptions, startValue, endValue, elapsed, duration));
        }
    }
}

namespace DG.Tweening.Plugins.Core
{
    public abstract class ABSTweenPlugin<T1, T2, TPlugOptions> where TPlugOptions : struct
    {
        // The value at ELAPSED seconds of DURATION, going from START toward END.
        internal abstract T1 Evaluate(TPlugOptions options, T1 start, T2 end, float elapsed, float duration);
    }

    internal struct NoOptions
    {
    }

    // A float with the default ease (out-quad); nothing in src picks another.
    internal sealed class FloatPlugin : ABSTweenPlugin<float, float, NoOptions>
    {
        internal static readonly FloatPlugin Instance = new FloatPlugin();

        /// <summary>
        /// Options are ignored and the out-quad curve t·(2−t) is fixed, whereas DOTween eases by
        /// the tween's own ease setting; at half the duration, t = 0.5 gives 0.75 of the way from
        /// start to end.
        /// </summary>
        internal override float Evaluate(NoOptions options, float start, float end, float elapsed, float duration)
        {
            float t = duration > 0f ? Math.Clamp(elapsed / duration, 0f, 1f) : 1f;
            return start + (end - start) * t * (2f - t);
        }
    }
}
