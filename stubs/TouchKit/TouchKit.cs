// Stand-in for the TouchKit gesture library (global namespace, the project's customised copy): only the members this
// project calls. No touch screen here: the host delivers finished gestures through TouchKit.Host*.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public struct TKRect
{
    public float x;
    public float y;
    public float width;
    public float height;

    public TKRect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }

    public TKRect(float width, float height, Vector2 center) : this(center.x - width * 0.5f, center.y - height * 0.5f, width, height)
    {
    }

    internal bool contains(Vector2 point)
    {
        return point.x >= x && point.x <= x + width && point.y >= y && point.y <= y + height;
    }
}

public abstract class TKAbstractGestureRecognizer
{
    // Where the gesture starts must lie in this frame (screen pixels); null means anywhere.
    public TKRect? boundaryFrame;
    internal Vector2 location;

    public Vector2 touchLocation()
    {
        return location;
    }

    internal bool Accepts(Vector2 point)
    {
        return boundaryFrame == null || boundaryFrame.Value.contains(point);
    }
}

public class TKPanRecognizer : TKAbstractGestureRecognizer
{
    public int minimumNumberOfTouches = 1;
    public int maximumNumberOfTouches = 2;
    public Vector2 deltaTranslation;
    public event Action<TKPanRecognizer> gestureRecognizedEvent;
    public event Action<TKPanRecognizer> gestureCompleteEvent;

    // The host's pans are taken as past the minimum distance.
    public TKPanRecognizer(float minPanDistance)
    {
    }

    internal void Recognized() { gestureRecognizedEvent?.Invoke(this); }
    internal void Complete() { gestureCompleteEvent?.Invoke(this); }
}

public class TKPinchRecognizer : TKAbstractGestureRecognizer
{
    public float minimumScaleDistanceToRecognize;
    public float deltaScale;
    public event Action<TKPinchRecognizer> gestureRecognizedEvent;
    public event Action<TKPinchRecognizer> gestureCompleteEvent;

    internal void Recognized() { gestureRecognizedEvent?.Invoke(this); }
    internal void Complete() { gestureCompleteEvent?.Invoke(this); }
}

public class TKTapRecognizer : TKAbstractGestureRecognizer
{
    public int numberOfTapsRequired = 1;
    public int numberOfTouchesRequired = 1;
    public event Action<TKTapRecognizer> gestureRecognizedEvent;

    public TKTapRecognizer()
    {
    }

    // The host's taps are instant and do not move, so they meet any duration and movement limits.
    public TKTapRecognizer(float maxDurationForTapConsideration, float maxDeltaMovementForTapConsideration)
    {
    }

    internal void Recognized() { gestureRecognizedEvent?.Invoke(this); }
}

public class TKLongPressRecognizer : TKAbstractGestureRecognizer
{
    public float minimumPressDuration = 0.5f;
    public int requiredTouchesCount = 1;
    public event Action<TKLongPressRecognizer> gestureRecognizedEvent;
}

public class TKAnyTouchRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKAnyTouchRecognizer> onEnteredEvent;
    public event Action<TKAnyTouchRecognizer> onExitedEvent;

    // Where the last touch lifted.
    public Vector2 EndPoint { get; internal set; }

    public TKAnyTouchRecognizer(TKRect frame)
    {
        boundaryFrame = frame;
    }

    internal void Entered() { onEnteredEvent?.Invoke(this); }
    internal void Exited() { onExitedEvent?.Invoke(this); }
}

public static class TouchKit
{
    private static readonly List<TKAbstractGestureRecognizer> recognizers = new List<TKAbstractGestureRecognizer>();

    public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer)
    {
        recognizers.Add(recognizer);
    }

    public static void removeAllGestureRecognizers()
    {
        recognizers.Clear();
    }

    // Host input. Each gesture is a whole touch: any-touch recognizers see it go down at its start and lift at its end;
    // the gesture's recognizers fire in between if the start lies in their frame and the touch count fits.
    // `at` defaults to the middle of the screen.

    // Touches move as on a screen, in Moves even steps: a recognizer fires once a step with that step's delta and
    // where the touch is then.
    public const int Moves = 10;

    public static void HostPan(Vector2 delta, int touches = 1, Vector2? at = null)
    {
        Vector2 start = at ?? ScreenCenter();
        Vector2 end = start + delta;
        List<TKAnyTouchRecognizer> down = Down(start);
        List<TKPanRecognizer> pans = Live<TKPanRecognizer>(start)
            .Where(r => touches >= r.minimumNumberOfTouches && touches <= r.maximumNumberOfTouches).ToList();
        for (int i = 1; i <= Moves; i++)
        {
            foreach (TKPanRecognizer r in pans.Where(Registered))
            {
                r.location = start + delta * i / Moves;
                r.deltaTranslation = delta / Moves;
                r.Recognized();
            }
        }
        foreach (TKPanRecognizer r in pans.Where(Registered))
        {
            r.Complete();
        }
        Up(down, end);
    }

    // A two-finger pinch to SCALE times the starting finger distance; each step's deltaScale is its change of the
    // finger distance over the starting one, so they add up to SCALE - 1.
    public static void HostPinch(float scale)
    {
        Vector2 point = ScreenCenter();
        List<TKAnyTouchRecognizer> down = Down(point);
        List<TKPinchRecognizer> pinches = Live<TKPinchRecognizer>(point)
            .Where(r => Mathf.Abs(scale - 1f) >= r.minimumScaleDistanceToRecognize).ToList();
        for (int i = 1; i <= Moves; i++)
        {
            foreach (TKPinchRecognizer r in pinches.Where(Registered))
            {
                r.location = point;
                r.deltaScale = (scale - 1f) / Moves;
                r.Recognized();
            }
        }
        foreach (TKPinchRecognizer r in pinches.Where(Registered))
        {
            r.Complete();
        }
        Up(down, point);
    }

    // TAPS quick taps in a row; the i-th tap fires the recognizers that need i taps.
    public static void HostTap(Vector2 position, int taps = 1)
    {
        for (int i = 1; i <= taps; i++)
        {
            List<TKAnyTouchRecognizer> down = Down(position);
            foreach (TKTapRecognizer r in Live<TKTapRecognizer>(position))
            {
                if (r.numberOfTapsRequired == i && r.numberOfTouchesRequired == 1)
                {
                    r.location = position;
                    r.Recognized();
                }
            }
            Up(down, position);
        }
    }

    private static Vector2 ScreenCenter()
    {
        return new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
    }

    private static bool Registered(TKAbstractGestureRecognizer r)
    {
        return recognizers.Contains(r);
    }

    // A snapshot, so handlers may add or remove recognizers; ones removed meanwhile are skipped.
    private static IEnumerable<T> Live<T>(Vector2 start) where T : TKAbstractGestureRecognizer
    {
        return recognizers.OfType<T>().ToList().Where(r => Registered(r) && r.Accepts(start));
    }

    private static List<TKAnyTouchRecognizer> Down(Vector2 point)
    {
        UnityEngine.EventSystems.UIInput.TouchDown(point);
        List<TKAnyTouchRecognizer> entered = new List<TKAnyTouchRecognizer>();
        foreach (TKAnyTouchRecognizer r in Live<TKAnyTouchRecognizer>(point))
        {
            r.location = point;
            r.Entered();
            entered.Add(r);
        }
        return entered;
    }

    private static void Up(List<TKAnyTouchRecognizer> entered, Vector2 point)
    {
        foreach (TKAnyTouchRecognizer r in entered.Where(Registered))
        {
            r.location = point;
            r.EndPoint = point;
            r.Exited();
        }
        UnityEngine.EventSystems.UIInput.TouchUp(point);
    }
}
