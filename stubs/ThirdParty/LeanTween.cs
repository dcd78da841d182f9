// Stand-in for LeanTween (tween library): a tween makes no in-between motion. Once its delay and time have passed (scaled
// time, or real time with setUseEstimatedTime) it sets its end state, calls its update callback with the end value, then its
// completion callback. Tweens that loop forever never end (until cancelled). A hidden "~LeanTween" object runs them each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    linear, clamp, pingPong, easeOutQuad, easeInQuad, easeInCubic, easeOutCubic, easeInSine, easeOutSine,
    easeOutExpo, easeInCirc, easeOutBack, easeInBounce, easeOutBounce, easeInOutBounce
}

public class LTDescr
{
    static int lastId;

    internal GameObject target;
    internal bool hasTarget;
    internal Action apply;
    internal float time, delay, elapsed;
    internal int loopCount;            // 0: once; n: n times; < 0: forever
    internal bool pingPong, useEstimatedTime, destroyOnComplete;
    internal float endFloat = 1f;
    internal Vector3 endVector;
    internal Action<float> onUpdateFloat;
    internal Action<Vector3> onUpdateVector;
    internal Action<object> onCompleteObject;
    internal object onCompleteParam;
    readonly int uniqueId = ++lastId;

    public Action onComplete;

    public int id { get { return uniqueId; } }

    /// <summary>
    /// The ease type is ignored here because nothing moves in between, while LeanTween uses it to
    /// shape the tween's progress.
    /// </summary>
    public LTDescr setEase(LeanTweenType easeType) { return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setUseEstimatedTime(bool useEstimatedTime) { this.useEstimatedTime = useEstimatedTime; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setOnComplete(Action<object> onComplete) { onCompleteObject = onComplete; return this; }
    public LTDescr setOnCompleteParam(object onCompleteParam) { this.onCompleteParam = onCompleteParam; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { onUpdateFloat = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Vector3> onUpdate) { onUpdateVector = onUpdate; return this; }
    public LTDescr setDestroyOnComplete(bool doesDestroy) { destroyOnComplete = doesDestroy; return this; }
    /// <summary>
    /// The flag is ignored, while LeanTween turns the object to face along its path as it moves.
    /// </summary>
    public LTDescr setOrientToPath(bool doesOrient) { return this; }
    public LTDescr setRepeat(int repeat) { loopCount = repeat; return this; }
    public LTDescr setLoopCount(int loopCount) { this.loopCount = loopCount; return this; }
    public LTDescr setLoopClamp() { return setLoopType(LeanTweenType.clamp); }
    public LTDescr setLoopPingPong() { return setLoopType(LeanTweenType.pingPong); }

    public LTDescr setLoopType(LeanTweenType loopType)
    {
        pingPong = loopType == LeanTweenType.pingPong;
        if ((pingPong || loopType == LeanTweenType.clamp) && loopCount == 0) loopCount = -1;
        return this;
    }

    public void cancel() { LeanTween.tweens.Remove(this); }

    // Advances the tween by one frame; true when it has ended.
    internal bool Step()
    {
        elapsed += useEstimatedTime ? Time.unscaledDeltaTime : Time.deltaTime;
        return loopCount >= 0 && elapsed >= delay + time * Math.Max(1, loopCount);
    }

    internal void Finish()
    {
        LeanTween.tweens.Remove(this);
        if (hasTarget && target == null) return;   // its object is gone: nothing to set, nothing to call
        if (!pingPong && apply != null) apply();   // a ping-pong ends where it began
        if (onUpdateFloat != null) onUpdateFloat(endFloat);
        if (onUpdateVector != null) onUpdateVector(endVector);
        if (onComplete != null) onComplete();
        if (onCompleteObject != null) onCompleteObject(onCompleteParam);
        if (destroyOnComplete && target != null) UnityEngine.Object.Destroy(target);
    }
}

public class LeanTween : MonoBehaviour
{
    internal static readonly List<LTDescr> tweens = new List<LTDescr>();
    static LeanTween runner;

    static LTDescr Add(GameObject target, float time, Action apply)
    {
        if (runner == null)
        {
            GameObject go = new GameObject("~LeanTween");
            runner = go.AddComponent<LeanTween>();
            DontDestroyOnLoad(go);
        }
        LTDescr tween = new LTDescr { target = target, hasTarget = target != null, time = time, apply = apply };
        tweens.Add(tween);
        return tween;
    }

    void Update()
    {
        foreach (LTDescr tween in tweens.ToArray())
            if (tweens.Contains(tween) && tween.Step()) tween.Finish();
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Add(gameObject, time, () => gameObject.transform.localScale = to);
    }

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time)
    {
        return Add(rectTrans.gameObject, time, () => rectTrans.localScale = to);
    }

    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
    {
        return Add(rectTrans.gameObject, time, () => rectTrans.anchoredPosition3D = to);
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        return Add(gameObject, time, () => gameObject.transform.localPosition = to);
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3[] to, float time)
    {
        // The path is not followed: when the tween ends, the object is set straight onto the last
        // point. LeanTween's path also ends there, but LeanTween moves the object along the curve
        // on the way.
        return moveLocal(gameObject, to[to.Length - 1], time);
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        return Add(gameObject, time, () => { Vector3 p = gameObject.transform.localPosition; p.x = to; gameObject.transform.localPosition = p; });
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        return Add(gameObject, time, () => { Vector3 p = gameObject.transform.localPosition; p.y = to; gameObject.transform.localPosition = p; });
    }

    public static LTDescr rotate(RectTransform rectTrans, float to, float time)
    {
        return Add(rectTrans.gameObject, time, () => rectTrans.Rotate(Vector3.forward, to));
    }

    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        return Add(gameObject, time, () => gameObject.transform.Rotate(axis, add));
    }

    public static LTDescr color(RectTransform rectTrans, Color to, float time)
    {
        return Add(rectTrans.gameObject, time, () =>
        {
            UnityEngine.UI.Graphic graphic = rectTrans.GetComponent<UnityEngine.UI.Graphic>();
            if (graphic != null) graphic.color = to;
        });
    }

    /// <summary>
    /// The `from` value is ignored, and `callOnUpdate` is called once, with `to`, when the tween
    /// ends. LeanTween calls it every frame with values running from `from` to `to`.
    /// </summary>
    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        LTDescr tween = Add(gameObject, time, null);
        tween.onUpdateFloat = callOnUpdate;
        tween.endFloat = to;
        return tween;
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr tween = Add(gameObject, time, null);
        tween.endFloat = to;
        return tween;
    }

    /// <summary>
    /// As with the float overload, `from` is never used, and any update callback gets only `to`
    /// when the tween ends.
    /// </summary>
    public static LTDescr value(GameObject gameObject, Vector3 from, Vector3 to, float time)
    {
        LTDescr tween = Add(gameObject, time, null);
        tween.endVector = to;
        return tween;
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return Add(null, delayTime, null).setOnComplete(callback);
    }

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        return Add(gameObject, delayTime, null).setOnComplete(callback);
    }

    public static void cancel(GameObject gameObject)
    {
        tweens.RemoveAll(t => ReferenceEquals(t.target, gameObject));
    }

    public static void cancel(GameObject gameObject, int uniqueId)
    {
        tweens.RemoveAll(t => ReferenceEquals(t.target, gameObject) && t.id == uniqueId);
    }

    public static void cancelAll(bool callComplete)
    {
        LTDescr[] all = tweens.ToArray();
        tweens.Clear();
        if (callComplete) foreach (LTDescr tween in all) tween.Finish();
    }

    public static bool isTweening(GameObject gameObject)
    {
        return tweens.Exists(t => t.hasTarget && ReferenceEquals(t.target, gameObject));
    }
}
