// Stand-in for LeanTween: tweens of scale and local y, and delayed calls, advanced once a frame by the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    internal float duration, passed;
    internal Action<float> apply;
    bool cubic;

    public LTDescr setEaseInOutCubic()
    {
        cubic = true;
        return this;
    }

    internal void Step(float deltaTime)
    {
        passed += deltaTime;
        float r = duration <= 0 ? 1 : Math.Min(passed / duration, 1);
        if (r >= 1)
            LeanTween.tweens.Remove(this);
        apply(cubic ? (r < 0.5f ? 4 * r * r * r : 1 - (float)Math.Pow(2 - 2 * r, 3) / 2) : r);
    }
}

public static class LeanTween
{
    internal static readonly List<LTDescr> tweens = new List<LTDescr>();

    public static LTDescr scale(GameObject target, Vector3 to, float time)
    {
        Vector3 from = target.transform.localScale;
        return Add(time, r => target.transform.localScale = from + r * (to - from));
    }

    public static LTDescr moveLocalY(GameObject target, float to, float time)
    {
        float from = target.transform.localPosition.y;
        return Add(time, r => target.transform.localPosition.y = from + r * (to - from));
    }

    public static LTDescr delayedCall(float delay, Action call) => Add(delay, r =>
    {
        if (r >= 1)
            call();
    });

    static LTDescr Add(float duration, Action<float> apply)
    {
        LTDescr tween = new LTDescr { duration = duration, apply = apply };
        tweens.Add(tween);
        return tween;
    }

    /// <summary>
    /// Tweens advance only when the player loop calls this after Update. Real LeanTween runs its
    /// tweens from the Update of a hidden GameObject of its own.
    /// </summary>
    internal static void Update()
    {
        foreach (LTDescr tween in tweens.ToArray())
            PlayerLoop.Guard(() => tween.Step(Time.deltaTime));
    }
}
