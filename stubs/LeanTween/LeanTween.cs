// Stand-in for the LeanTween tween library, written for this project: each call makes a tween with an id that runs on
// the engine stand-in's simulated clock (after its delay, with its ease, loop count and ping-pong) until it is done or
// cancelled; a finished tween leaves its end value on its target. A ping-pong with no loop count runs until cancelled.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType { linear, easeInQuad, easeInOutQuad, easeInBack, easeOutBack, easeInBounce, easeOutBounce }

public partial class LTDescr
{
    public int id { get; internal set; }
    internal GameObject target;
    internal Func<float[]> get;
    internal Action<float[]> set;
    internal float[] from, to;
    internal float time, delay;
    internal double start;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal int loops;          // 0: once; n: n runs (ping-pong: n there-and-back trips); -1: until cancelled
    internal bool pingPong, back, done;

    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }
    public LTDescr setLoopCount(int loopCount) { loops = loopCount; return this; }
    public LTDescr setLoopPingPong() { pingPong = true; if (loops == 0) loops = -1; return this; }

    internal void Tick(double now)
    {
        if (!target) { done = true; return; }
        double t = now - start - delay;
        if (t < 0) return;
        if (from == null) from = get();
        double leg = time <= 0 ? 1 : t / time;
        while (leg >= 1 && !done)
        {
            if (loops == 0 || (loops > 0 && !pingPong && --loops == 0) || (loops > 0 && pingPong && back && --loops == 0))
            {
                set(pingPong ? from : to);
                done = true;
                return;
            }
            if (pingPong) back = !back;
            start += time; leg -= 1;
            if (time <= 0) { set(back ? to : from); return; }
        }
        float k = Ease(ease, (float)leg);
        float[] a = back ? to : from, b = back ? from : to;
        set(a.Select((v, i) => v + (b[i] - v) * k).ToArray());
    }

    static float Ease(LeanTweenType e, float t)
    {
        const float s = 1.70158f;
        switch (e)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
            case LeanTweenType.easeInBack: return t * t * ((s + 1) * t - s);
            case LeanTweenType.easeOutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
            case LeanTweenType.easeInBounce: return 1 - Bounce(1 - t);
            case LeanTweenType.easeOutBounce: return Bounce(t);
            default: return t;
        }
    }

    static float Bounce(float t)
    {
        if (t < 1 / 2.75f) return 7.5625f * t * t;
        if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
        if (t < 2.5 / 2.75) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
        t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
    }
}

public static partial class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static int nextId;

    static LTDescr Add(GameObject target, Func<float[]> get, Action<float[]> set, float[] to, float time)
    {
        var d = new LTDescr { id = ++nextId, target = target, get = get, set = set, to = to, time = time, start = Engine.now };
        tweens.Add(d);
        return d;
    }

    /// <summary>Runs every tween for the frame that just began (the engine stand-in calls it once a frame).</summary>
    internal static void Tick()
    {
        foreach (var d in tweens.ToList()) if (!d.done) d.Tick(Engine.now);
        tweens.RemoveAll(d => d.done);
    }

    internal static void Reset() => tweens.Clear();

    public static void cancel(int uniqueId) { foreach (var d in tweens) if (d.id == uniqueId) d.done = true; }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time) =>
        Add(canvasGroup.gameObject, () => new[] { canvasGroup.alpha }, v => canvasGroup.alpha = v[0], new[] { to }, time);

    /// <summary>The object's graphic, whose colour alpha and color tween (an Image when it has none).</summary>
    static Graphic GraphicOf(GameObject go) => go.GetComponent<Graphic>() ?? go.GetComponent<Image>();

    public static LTDescr alpha(RectTransform rectTrans, float to, float time) => alpha(rectTrans.gameObject, to, time);

    public static LTDescr alpha(GameObject go, float to, float time)
    {
        Graphic g = GraphicOf(go);
        return Add(go, () => new[] { g.color.a }, v => g.color = new Color(g.color.r, g.color.g, g.color.b, v[0]), new[] { to }, time);
    }

    public static LTDescr color(RectTransform rectTrans, Color to, float time)
    {
        Graphic g = GraphicOf(rectTrans.gameObject);
        return Add(rectTrans.gameObject, () => new[] { g.color.r, g.color.g, g.color.b, g.color.a },
            v => g.color = new Color(v[0], v[1], v[2], v[3]), new[] { to.r, to.g, to.b, to.a }, time);
    }

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) => scale(rectTrans.gameObject, to, time);

    public static LTDescr scale(GameObject go, Vector3 to, float time)
    {
        var t = go.transform;
        return Add(go, () => new[] { t.localScale.x, t.localScale.y, t.localScale.z },
            v => t.localScale = new Vector3(v[0], v[1], v[2]), new[] { to.x, to.y, to.z }, time);
    }

    /// <summary>moveX/moveY on a RectTransform move its anchoredPosition.</summary>
    public static LTDescr moveX(RectTransform rectTrans, float to, float time) =>
        Add(rectTrans.gameObject, () => new[] { rectTrans.anchoredPosition.x },
            v => rectTrans.anchoredPosition = new Vector2(v[0], rectTrans.anchoredPosition.y), new[] { to }, time);

    public static LTDescr moveY(RectTransform rectTrans, float to, float time) =>
        Add(rectTrans.gameObject, () => new[] { rectTrans.anchoredPosition.y },
            v => rectTrans.anchoredPosition = new Vector2(rectTrans.anchoredPosition.x, v[0]), new[] { to }, time);

    public static LTDescr moveLocalX(GameObject go, float to, float time)
    {
        var t = go.transform;
        return Add(go, () => new[] { t.localPosition.x }, v => t.localPosition = new Vector3(v[0], t.localPosition.y, t.localPosition.z), new[] { to }, time);
    }

    public static LTDescr moveLocalY(GameObject go, float to, float time)
    {
        var t = go.transform;
        return Add(go, () => new[] { t.localPosition.y }, v => t.localPosition = new Vector3(t.localPosition.x, v[0], t.localPosition.z), new[] { to }, time);
    }
}
