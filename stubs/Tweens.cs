// Stand-ins for two tweening libraries, LeanTween and DOTween (DG.Tweening): a small working replacement
// with only the calls that the game makes. Tweens advance by Time.deltaTime on each Engine.Step, land
// exactly on their end value, then call their completion. Nothing pauses a tween here.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LTDescr
{
    internal GameObject target;
    internal float time, elapsed;
    internal Action<float> apply; // with the share of the time gone, 0 to 1
    internal Action onComplete;

    public LTDescr setOnComplete (Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    internal static LTDescr Add (GameObject target, float time, Action<float> apply)
    {
        LTDescr tween = new LTDescr { target = target, time = time, apply = apply };
        tweens.Add(tween);
        return tween;
    }

    static Vector3 Lerp (Vector3 a, Vector3 b, float t) =>
        t >= 1 ? b : new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);

    public static LTDescr move (GameObject target, Vector3 to, float time)
    {
        Vector3 from = target.transform.position;
        return Add(target, time, t => target.transform.position = Lerp(from, to, t));
    }

    public static LTDescr scale (GameObject target, Vector3 to, float time)
    {
        Vector3 from = target.transform.localScale;
        return Add(target, time, t => target.transform.localScale = Lerp(from, to, t));
    }

    public static LTDescr delayedCall (float delay, Action callback) => Add(null, delay, t => { }).setOnComplete(callback);

    public static void cancel (GameObject target) => tweens.RemoveAll(tween => tween.target == target);

    public static void resumeAll () { }

    internal static void Step ()
    {
        foreach (LTDescr tween in tweens.ToList()) {
            // A completion before this one may have cancelled it, or destroyed what it moves.
            if (!tweens.Contains(tween)) continue;
            if (tween.target is { destroyed: true }) {
                tweens.Remove(tween);
                continue;
            }
            tween.elapsed += Time.deltaTime;
            float t = tween.time > 0 ? Math.Min(1, tween.elapsed / tween.time) : 1;
            tween.apply(t);
            if (t < 1) continue;
            tweens.Remove(tween);
            tween.onComplete?.Invoke();
        }
    }

    internal static void Clear () => tweens.Clear();
}

namespace DG.Tweening
{
    public enum Ease { Linear, InOutElastic }

    public class Tweener
    {
        internal Ease ease;

        public Tweener SetEase (Ease ease)
        {
            this.ease = ease;
            return this;
        }

        // The eased share of the way, for the share of the time t.
        internal float Evaluate (float t)
        {
            if (ease == Ease.Linear || t <= 0 || t >= 1) return t;
            double wave = Math.Sin((20 * t - 11.125) * 2 * Math.PI / 4.5);
            return (float)(t < 0.5 ? -Math.Pow(2, 20 * t - 10) * wave / 2 : Math.Pow(2, 10 - 20 * t) * wave / 2 + 1);
        }
    }

    public static class DOTween
    {
        public static Tweener To (Action<float> setter, float startValue, float endValue, float duration)
        {
            Tweener tweener = new Tweener();
            LeanTween.Add(null, duration, t => setter(t >= 1 ? endValue : startValue + (endValue - startValue) * tweener.Evaluate(t)));
            return tweener;
        }
    }
}
