// Stand-in for GoKit (tweening): tweens, chains and flows really run over frames, driven by a hidden behaviour's Update with Time.deltaTime.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// There are fewer ease types than in GoKit, which also has QuadIn, ElasticIn and others.
/// </summary>
public enum GoEaseType { Linear, SineIn, SineOut, SineInOut, QuadOut, CubicIn, CubicOut, CubicInOut, CubeInOut, QuartOut, ExpoInOut, BackIn, BackOut, BackInOut, BounceInOut, Spring }
public enum GoLoopType { RestartFromBeginning, PingPong }
[Flags] public enum GoShakeType { Position = 1, Eulers = 4, LocalPosition = 8 }

/// <summary>The running tweens. Each frame advances every running top-level tween by Time.deltaTime.</summary>
public static class Go
{
    static readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();
    static GoRunner runner;

    /// <summary>A tween of target that starts running on the next frame.</summary>
    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        var tween = new GoTween(target, duration, config);
        addTween(tween);
        return tween;
    }

    public static void addTween(AbstractGoTween tween)
    {
        if (runner == null)
        {
            var go = new GameObject("GoKit");
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<GoRunner>();
        }
        if (!tweens.Contains(tween)) tweens.Add(tween);
    }

    internal static void removeTween(AbstractGoTween tween) { tweens.Remove(tween); }

    /// <summary>Destroys every tween of target, also those inside chains and flows.</summary>
    public static void killAllTweensWithTarget(object target)
    {
        foreach (AbstractGoTween tween in tweens.ToArray()) tween.KillTarget(target);
    }

    internal static void Update(float deltaTime)
    {
        foreach (AbstractGoTween tween in tweens.ToArray())
        {
            if (tween.state != AbstractGoTween.State.Running) continue;
            try { tween.SetTime(Math.Min(tween.elapsed + deltaTime, tween.TotalDuration), true); }
            catch (Exception e) { Debug.LogException(e); }
            if (tween.state == AbstractGoTween.State.Destroyed || tween.state == AbstractGoTween.State.Complete && tween.autoRemoveOnComplete) tweens.Remove(tween);
        }
    }
}

internal class GoRunner : MonoBehaviour
{
    /// <summary>
    /// Tweens advance only here, in Update with scaled Time.deltaTime; GoKit can also drive them in
    /// LateUpdate, in FixedUpdate or with the time scale ignored.
    /// </summary>
    void Update() { Go.Update(Time.deltaTime); }
}

/// <summary>
/// Time, iterations and handlers shared by tweens and collections. onComplete fires in the frame
/// the tween reaches its end (after the final values are set); a destroyed tween fires nothing more.
/// </summary>
public abstract class AbstractGoTween
{
    internal enum State { Paused, Running, Complete, Destroyed }
    internal State state = State.Running;
    internal AbstractGoTween parent;
    internal float elapsed;
    internal bool didInit;
    public bool autoRemoveOnComplete = true;
    protected float delay, duration;
    protected int iterations = 1;
    protected GoLoopType loopType;
    protected Action<AbstractGoTween> onInitHandler, onBeginHandler, onIterationStartHandler, onCompleteHandler;
    int iteration = -1;
    bool completeFired;

    internal float TotalDuration { get { return iterations < 0 ? float.PositiveInfinity : delay + duration * iterations; } }

    public void setOnCompleteHandler(Action<AbstractGoTween> handler) { onCompleteHandler = handler; }
    public void setOnStartHandler(Action<AbstractGoTween> handler) { onBeginHandler = handler; }
    public void setonIterationStartHandler(Action<AbstractGoTween> handler) { onIterationStartHandler = handler; }

    public void play()
    {
        if (state == State.Destroyed || state == State.Complete) return;
        state = State.Running;
        if (parent == null) Go.addTween(this);
    }
    public void pause() { if (state == State.Running) state = State.Paused; }

    /// <summary>Jumps to the end values; the completion handler fires on the next frame unless the tween is destroyed first.</summary>
    public void complete()
    {
        if (iterations >= 0 && state != State.Destroyed) SetTime(TotalDuration, false);
    }

    public virtual void destroy()
    {
        state = State.Destroyed;
        Go.removeTween(this);
    }

    internal virtual void KillTarget(object target) { }
    protected virtual bool TargetAlive { get { return true; } }
    protected virtual void Init() { }
    /// <summary>Sets everything to local time t within one iteration (0..duration).</summary>
    protected abstract void Apply(float t);

    internal void SetTime(float t, bool fireComplete)
    {
        if (state == State.Destroyed) return;
        if (!TargetAlive) { destroy(); return; }
        elapsed = t;
        if (t < delay) return;
        if (!didInit)
        {
            didInit = true;
            Fire(onInitHandler);
            Init();
            Fire(onBeginHandler);
        }
        float run = t - delay;
        bool done = iterations >= 0 && (t >= TotalDuration || run >= duration * iterations);
        int it = done ? Math.Max(iterations - 1, 0) : duration > 0 ? (int)(run / duration) : 0;
        float local = done ? duration : run - it * duration;
        if (it != iteration)
        {
            iteration = it;
            Fire(onIterationStartHandler);
        }
        Apply(loopType == GoLoopType.PingPong && it % 2 == 1 ? duration - local : local);
        if (!done) { completeFired = false; return; }
        if (completeFired || !fireComplete || state == State.Destroyed) return;
        completeFired = true;
        state = State.Complete;
        Fire(onCompleteHandler);
    }

    void Fire(Action<AbstractGoTween> handler)
    {
        if (handler != null && state != State.Destroyed) handler(this);
    }
}

/// <summary>Tweens properties of one target.</summary>
public class GoTween : AbstractGoTween
{
    readonly object target;
    readonly GoEaseType easeType;
    readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();

    public GoTween(object target, float duration, GoTweenConfig config)
    {
        this.target = target;
        this.duration = duration;
        delay = config.delay;
        iterations = config.iterations;
        loopType = config.loopType;
        easeType = config.easeType;
        foreach (GoTweenProperty p in config.properties) properties.Add(p.Copy());
        onInitHandler = config.onInitHandler;
        onBeginHandler = config.onBeginHandler + config.onStartHandler;
        onIterationStartHandler = config.onIterationStartHandler;
        onCompleteHandler = config.onCompleteHandler;
    }

    protected override bool TargetAlive { get { return !(target is UnityEngine.Object) || (UnityEngine.Object)target != null; } }
    protected override void Init() { foreach (GoTweenProperty p in properties) p.Init(target); }
    protected override void Apply(float t)
    {
        float progress = duration > 0 ? t / duration : 1f;
        float eased = Ease(easeType, progress);
        foreach (GoTweenProperty p in properties) p.Apply(eased, progress);
    }
    internal override void KillTarget(object t) { if (ReferenceEquals(t, target)) destroy(); }

    static float Ease(GoEaseType ease, float t)
    {
        const float c1 = 1.70158f, c2 = c1 * 1.525f, c3 = c1 + 1f;
        switch (ease)
        {
            case GoEaseType.SineIn: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case GoEaseType.SineOut: return Mathf.Sin(t * Mathf.PI / 2f);
            case GoEaseType.SineInOut: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
            case GoEaseType.QuadOut: return 1f - (1f - t) * (1f - t);
            case GoEaseType.CubicIn: return t * t * t;
            case GoEaseType.CubicOut: return 1f - Mathf.Pow(1f - t, 3f);
            case GoEaseType.CubicInOut:
            case GoEaseType.CubeInOut: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
            case GoEaseType.QuartOut: return 1f - Mathf.Pow(1f - t, 4f);
            case GoEaseType.ExpoInOut: return t <= 0f ? 0f : t >= 1f ? 1f : t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
            case GoEaseType.BackIn: return c3 * t * t * t - c1 * t * t;
            case GoEaseType.BackOut: return 1f + c3 * Mathf.Pow(t - 1f, 3f) + c1 * Mathf.Pow(t - 1f, 2f);
            case GoEaseType.BackInOut:
                return t < 0.5f ? Mathf.Pow(2f * t, 2f) * ((c2 + 1f) * 2f * t - c2) / 2f : (Mathf.Pow(2f * t - 2f, 2f) * ((c2 + 1f) * (t * 2f - 2f) + c2) + 2f) / 2f;
            case GoEaseType.BounceInOut: return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) / 2f : (1f + BounceOut(2f * t - 1f)) / 2f;
            case GoEaseType.Spring: return (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
            default: return t;
        }
    }

    static float BounceOut(float t)
    {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1f / d) return n * t * t;
        if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
        if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }
}

/// <summary>One tweened value: a transform's position, local position, scale or rotation, a shake, or a named property or field.</summary>
internal class GoTweenProperty
{
    internal enum Kind { Member, Position, LocalPosition, Scale, LocalEulers, Shake }
    readonly Kind kind;
    readonly string name;
    readonly object value;
    readonly bool relative;
    readonly GoShakeType shakeType;
    Transform transform;
    object target, start, end;
    MemberInfo member;
    Vector3 originalPosition, originalLocalPosition, originalEulers;

    internal GoTweenProperty(Kind kind, string name, object value, bool relative, GoShakeType shakeType = 0)
    {
        this.kind = kind; this.name = name; this.value = value; this.relative = relative; this.shakeType = shakeType;
    }
    internal GoTweenProperty Copy() { return new GoTweenProperty(kind, name, value, relative, shakeType); }

    /// <summary>Reads the start value when the tween begins.</summary>
    internal void Init(object target)
    {
        this.target = target;
        transform = target as Transform ?? (target as Component)?.transform ?? (target as GameObject)?.transform;
        if (kind == Kind.Shake)
        {
            originalPosition = transform.position;
            originalLocalPosition = transform.localPosition;
            originalEulers = transform.localEulerAngles;
            return;
        }
        if (kind == Kind.Member)
        {
            for (Type t = target.GetType(); t != null && member == null; t = t.BaseType)
                member = (MemberInfo)t.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    ?? t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (member == null) throw new MissingMemberException(target.GetType().Name, name);
        }
        start = Get();
        end = relative ? Add(start, value) : value;
    }

    internal void Apply(float eased, float progress)
    {
        if (kind != Kind.Shake) { Set(Lerp(start, end, eased)); return; }
        bool over = progress >= 1f;
        Vector3 v = (Vector3)value * (1f - progress);
        Func<Vector3> shake = () => over ? Vector3.zero : new Vector3(UnityEngine.Random.Range(-v.x, v.x), UnityEngine.Random.Range(-v.y, v.y), UnityEngine.Random.Range(-v.z, v.z));
        if ((shakeType & GoShakeType.Position) != 0) transform.position = originalPosition + shake();
        if ((shakeType & GoShakeType.LocalPosition) != 0) transform.localPosition = originalLocalPosition + shake();
        if ((shakeType & GoShakeType.Eulers) != 0) transform.localEulerAngles = originalEulers + shake();
    }

    object Get()
    {
        switch (kind)
        {
            case Kind.Position: return transform.position;
            case Kind.LocalPosition: return transform.localPosition;
            case Kind.Scale: return transform.localScale;
            case Kind.LocalEulers: return transform.localEulerAngles;
        }
        object v = member is PropertyInfo ? ((PropertyInfo)member).GetValue(target) : ((FieldInfo)member).GetValue(target);
        return value is float && !(v is float) ? Convert.ToSingle(v) : v;
    }

    void Set(object v)
    {
        switch (kind)
        {
            case Kind.Position: transform.position = (Vector3)v; return;
            case Kind.LocalPosition: transform.localPosition = (Vector3)v; return;
            case Kind.Scale: transform.localScale = (Vector3)v; return;
            case Kind.LocalEulers: transform.localEulerAngles = (Vector3)v; return;
        }
        Type type = member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType;
        if (v is float && type != typeof(float)) v = Convert.ChangeType(v, type);
        if (member is PropertyInfo) ((PropertyInfo)member).SetValue(target, v);
        else ((FieldInfo)member).SetValue(target, v);
    }

    static object Add(object a, object b)
    {
        if (a is float) return (float)a + (float)b;
        if (a is Vector2) return (Vector2)a + (Vector2)b;
        if (a is Vector3) return (Vector3)a + (Vector3)b;
        return (Color)a + (Color)b;
    }

    static object Lerp(object a, object b, float k)
    {
        if (a is float) return Mathf.LerpUnclamped((float)a, (float)b, k);
        if (a is Vector2) return (Vector2)a + ((Vector2)b - (Vector2)a) * k;
        if (a is Vector3) return Vector3.LerpUnclamped((Vector3)a, (Vector3)b, k);
        Color c = (Color)a, d = (Color)b;
        return c + (d - c) * k;
    }
}

/// <summary>What a GoTween animates and how: properties, delay, ease, iterations and handlers.</summary>
public class GoTweenConfig
{
    internal readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();
    internal float delay;
    internal int iterations = 1;
    internal GoLoopType loopType;
    internal GoEaseType easeType = GoEaseType.Linear;
    internal Action<AbstractGoTween> onInitHandler, onBeginHandler, onStartHandler, onIterationStartHandler, onCompleteHandler;

    GoTweenConfig Add(GoTweenProperty.Kind kind, string name, object value, bool isRelative)
    {
        properties.Add(new GoTweenProperty(kind, name, value, isRelative));
        return this;
    }
    /// <summary>
    /// Only float and Vector2 members can be named here; GoKit also offers int, Vector3, Color and
    /// other member tweens.
    /// </summary>
    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false) { return Add(GoTweenProperty.Kind.Member, propertyName, endValue, isRelative); }
    public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false) { return Add(GoTweenProperty.Kind.Member, propertyName, endValue, isRelative); }
    public GoTweenConfig position(Vector3 endValue, bool isRelative = false) { return Add(GoTweenProperty.Kind.Position, null, endValue, isRelative); }
    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) { return Add(GoTweenProperty.Kind.LocalPosition, null, endValue, isRelative); }
    public GoTweenConfig scale(float endValue, bool isRelative = false) { return scale(new Vector3(endValue, endValue, endValue), isRelative); }
    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) { return Add(GoTweenProperty.Kind.Scale, null, endValue, isRelative); }
    public GoTweenConfig localRotation(Vector3 endValue, bool isRelative = false) { return Add(GoTweenProperty.Kind.LocalEulers, null, endValue, isRelative); }
    public GoTweenConfig localEulerAngles(Vector3 endValue, bool isRelative = false) { return Add(GoTweenProperty.Kind.LocalEulers, null, endValue, isRelative); }
    public GoTweenConfig shake(Vector3 shakeMagnitude, GoShakeType shakeType)
    {
        properties.Add(new GoTweenProperty(GoTweenProperty.Kind.Shake, null, shakeMagnitude, false, shakeType));
        return this;
    }

    public GoTweenConfig setDelay(float seconds) { delay = seconds; return this; }
    public GoTweenConfig setEaseType(GoEaseType ease) { easeType = ease; return this; }
    /// <summary>-1 repeats forever.</summary>
    public GoTweenConfig setIterations(int count, GoLoopType loop) { iterations = count; loopType = loop; return this; }

    public GoTweenConfig onInit(Action<AbstractGoTween> handler) { onInitHandler = handler; return this; }
    public GoTweenConfig onBegin(Action<AbstractGoTween> handler) { onBeginHandler = handler; return this; }
    public GoTweenConfig onStart(Action<AbstractGoTween> handler) { onStartHandler = handler; return this; }
    public GoTweenConfig onIterationStart(Action<AbstractGoTween> handler) { onIterationStartHandler = handler; return this; }
    public GoTweenConfig onComplete(Action<AbstractGoTween> handler) { onCompleteHandler = handler; return this; }
}

public class GoTweenCollectionConfig
{
    internal int iterations = 1;
    internal GoLoopType loopType;
    internal Action<AbstractGoTween> onBeginHandler, onCompleteHandler;

    public GoTweenCollectionConfig setIterations(int count, GoLoopType loop) { iterations = count; loopType = loop; return this; }
    public GoTweenCollectionConfig onBegin(Action<AbstractGoTween> handler) { onBeginHandler = handler; return this; }
    public GoTweenCollectionConfig onComplete(Action<AbstractGoTween> handler) { onCompleteHandler = handler; return this; }
}

/// <summary>Tweens (and waits) placed on one timeline; it starts paused until play().</summary>
public abstract class AbstractGoTweenCollection : AbstractGoTween
{
    class Item { public float start, length; public AbstractGoTween tween; }
    readonly List<Item> items = new List<Item>();

    protected AbstractGoTweenCollection(GoTweenCollectionConfig config)
    {
        state = State.Paused;
        iterations = config.iterations;
        loopType = config.loopType;
        onBeginHandler = config.onBeginHandler;
        onCompleteHandler = config.onCompleteHandler;
    }

    /// <summary>Places tween (or a wait of length when tween is null) at start; the tween leaves Go's list and is driven from here.</summary>
    protected void Add(float start, AbstractGoTween tween, float length)
    {
        if (tween != null)
        {
            Go.removeTween(tween);
            tween.parent = this;
            length = tween.TotalDuration;
        }
        items.Add(new Item { start = start, length = length, tween = tween });
        duration = Math.Max(duration, start + length);
    }

    protected override void Apply(float t)
    {
        // Tweens not reached yet (when playing backwards) go back to their start, the latest first;
        // then the reached ones are set in order, so the latest of them sets a shared target last.
        Item[] now = items.ToArray();
        for (int i = now.Length - 1; i >= 0; i--)
            if (now[i].tween != null && t < now[i].start && now[i].tween.didInit) now[i].tween.SetTime(0f, true);
        foreach (Item item in now)
            if (item.tween != null && t >= item.start) item.tween.SetTime(Math.Min(t - item.start, item.length), true);
    }

    public override void destroy()
    {
        base.destroy();
        foreach (Item item in items) if (item.tween != null) item.tween.destroy();
    }

    internal override void KillTarget(object target)
    {
        foreach (Item item in items) if (item.tween != null) item.tween.KillTarget(target);
    }
}

/// <summary>Plays its tweens one after another.</summary>
public class GoTweenChain : AbstractGoTweenCollection
{
    public GoTweenChain() : this(new GoTweenCollectionConfig()) { }
    public GoTweenChain(GoTweenCollectionConfig config) : base(config) { }
    public GoTweenChain append(AbstractGoTween tween) { Add(duration, tween, 0f); return this; }
    public GoTweenChain appendDelay(float seconds) { Add(duration, null, seconds); return this; }
}

/// <summary>Plays its tweens each from its own start time.</summary>
public class GoTweenFlow : AbstractGoTweenCollection
{
    public GoTweenFlow() : base(new GoTweenCollectionConfig()) { }
    public GoTweenFlow insert(float startTime, AbstractGoTween tween) { Add(startTime, tween, 0f); return this; }
}
